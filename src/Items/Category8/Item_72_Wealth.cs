/*
 * Builds the definition of the legendary wealth item with icons for id 72, two inscription
 * keywords and no base stats. Item_72_Behavior is attached to supply the gold gain, the damage
 * amplification and the shop tax. Each call yields a new object with a newly generated GUID.
 */
using GameResources;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using System;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_72_Wealth
    {
        public const int Id = 72;
        public const string ItemName = "GalvoNix_72_Wealth";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "부";
            // The percentages here mirror the constants and the rarity table in Item_72_Behavior;
            // keep them in step.
            item.itemDescription = 
                "금화 획득량이 30% 증가합니다.\n" +
                "보유 중인 다른 아이템의 등급에 따라 모든 피해가 증폭됩니다.\n" +
                "(일반 1% / 레어 2% / 유니크 3% / 레전더리 5%, 최대 30% 증폭)\n" +
                "단, 상점에 진입할 때마다 보유 금화의 10%를 잃습니다.";
            item.itemLore = "선택지를 30개 볼동안 먹지 못했다";
            item.rarity = Rarity.Legendary;
            item.prefabKeyword1 = Inscription.Key.Gold;
            item.prefabKeyword2 = Inscription.Key.보랏빛결정;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // Empty because the behavior applies every effect at runtime.
            item.stats = new Stat.Values();
            item.extraComponents = new[]
            {
                typeof(Item_72_Behavior)
            };

            return item;
        }
    }
}
