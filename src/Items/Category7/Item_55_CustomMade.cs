/*
 * Builds the definition of the common-rarity made-to-order item with icons for id 55, two
 * inscription keywords and no base stats. Item_55_Behavior is attached to apply the skill cast
 * speed and the post-skill movement speed. Each call creates a new object with a fresh GUID.
 */
using GameResources;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using System;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    public static class Item_55_CustomMade
    {
        public const int Id = 55;
        public const string ItemName = "GalvoNix_55_CustomMade";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "오더메이드";
            // These figures mirror the constants in Item_55_Behavior.
            item.itemDescription = "스킬 시전 속도가 25% 증가합니다.\n스킬을 사용하면 2초간 이동속도가 20% 증가합니다.";
            item.itemLore = "후파우 전용 에깊수준";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Inscription.Key.후파우;
            item.prefabKeyword2 = Inscription.Key.샌드위치맨;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // Empty because both effects are applied by the behavior.
            item.stats = new Stat.Values();
            item.extraComponents = new[]
            {
                typeof(Item_55_Behavior)
            };

            return item;
        }
    }
}
