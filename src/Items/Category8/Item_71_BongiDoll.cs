/*
 * Builds the definition of the legendary doll item with icons for id 71, two inscription keywords
 * and no base stats. Item_71_Behavior is attached as the component that applies the gold-based
 * damage amplification and the reroll discount. A new GUID is generated on every call.
 */
using GameResources;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using System;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_71_BongiDoll
    {
        public const int Id = 71;
        public const string ItemName = "GalvoNix_71_BongiDoll";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "봉이 인형";
            // The numbers in this text match the constants in Item_71_Behavior and the 0.7 factor
            // in the reroll patch, so they must be changed together.
            item.itemDescription = 
                "현재 보유한 금화 1,000당 적에게 입히는 모든 피해가 5% 증폭됩니다. (최대 5,000 금화, 25% 증폭)\n" +
                "상점 새로고침 비용이 30% 감소합니다.";
            item.itemLore = "나는 아직 못먹어 봤다";
            item.rarity = Rarity.Legendary;
            item.prefabKeyword1 = Inscription.Key.Gold;
            item.prefabKeyword2 = Inscription.Key.수족관;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // Left empty because the effect lives entirely in the behavior and the patch.
            item.stats = new Stat.Values();
            item.extraComponents = new[]
            {
                typeof(Item_71_Behavior)
            };

            return item;
        }
    }
}
