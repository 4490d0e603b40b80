/*
 * Builds the definition for a common-rarity item. It loads sprites by id, sets the names,
 * description, lore and two inscription keywords, adds an empty stat block, and lists
 * Item_38_Behavior as its extra component.
 */
using Characters;
using Characters.Player;
using GameResources;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using System;

namespace CallaDex.Items.Category5
{
    /// <summary>
    /// 엇낀 시간 - Rarity 0 - Category E
    /// </summary>
    public static class Item_38_IntertwinedTime
    {
        public const int Id = 38;
        public const string ItemName = "GalvoNix_38_IntertwinedTime";

        public static CustomItemReference Create()
        {
            // Core resolves to CallaDex.Core through the enclosing CallaDex namespace, since this
            // file has no using directive for it.
            var sprites = Core.IconLoader.GetSprites(Id);

            var reference = new CustomItemReference();
            reference.name = ItemName;
            // A new GUID is generated on each Create call.
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "엇낀 시간";
            reference.itemDescription = "정수 쿨다운 속도가 30% 증가합니다.\n정수를 사용할 때 현재 쿨타임 중인 모든 스킬의 남은 쿨타임이 1.5초 감소합니다.";
            reference.itemLore = "그냥 망가진 시계 부품 아니야?";
            reference.rarity = Rarity.Common;
            reference.prefabKeyword1 = Inscription.Key.ooparts_cooldown;
            reference.prefabKeyword2 = Inscription.Key.ooparts_skill_cooltime_reduction;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_38_Behavior) };

            return reference;
        }
    }
}
