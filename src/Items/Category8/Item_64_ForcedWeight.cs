/*
 * Builds the reference for common item 64, tagged with the fighter and first inscription keywords.
 * The reference has an empty stat block and lists Item_64_Behavior as its extra component.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Player;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    /// <summary>
    /// 64. 강요된 무게: 맵을 체력 손실 없이 클리어하면 60 금화를 획득하고, 다음 맵 입장 시 15초간 물리 및 마법공격력 35% 증가.
    /// </summary>
    public static class Item_64_ForcedWeight
    {
        public const int Id = 64;
        public const string ItemName = "GalvoNix_64_ForcedWeight";

        /// <summary>
        /// Unlike items 80 and 81, only one form exists; the false flag selects the non-upgraded
        /// icon set, and a fresh GUID is made on every call.
        /// </summary>
        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var reference = new CustomItems.CustomItemReference();
            reference.name = ItemName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "강요된 무게";
            reference.itemDescription = "맵을 체력 손실 없이 클리어하면 60 금화를 획득하고, 다음 맵 입장 시 15초간 물리 및 마법공격력이 35% 증가합니다.";
            reference.itemLore = "1인클 고트 에깊";

            reference.rarity = Rarity.Common;
            reference.prefabKeyword1 = Inscription.Key.fighter;
            reference.prefabKeyword2 = Inscription.Key.first;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Characters.Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_64_Behavior) };

            return reference;
        }
    }
}
