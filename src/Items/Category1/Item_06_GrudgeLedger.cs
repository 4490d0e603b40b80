/*
 * Builds the definition for the combo item that amplifies damage against one enemy after streaks
 * of basic hits: texts, unique rarity, two inscription keywords, icons by Id and empty stats.
 */
using System;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_06_GrudgeLedger
    {
        public const int Id = 6;
        public const string ItemName = Naming.ItemPrefix + "06_GrudgeLedger";

        public static CustomItems.CustomItemReference Create()
        {
            var icons = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();

            item.name = ItemName;
            // A fresh random GUID is created on every call.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "앙갚음 장부";
            item.itemDescription = "동일한 적에게 기본공격을 연속으로 5회 적중시킬 때마다 4초간 해당 적에게 입히는 모든 데미지가 15% 증폭됩니다.\n(최대 2중첩, 다른 적 공격 시 초기화)";
            item.itemLore = "네놈들… 즉결 처형이다!";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.crystal_carry_over; // 계승
            item.prefabKeyword2 = Inscription.Key.physical_adapt;     // 물리에 적응
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Characters.Stat.Values();
            // The combo tracking and the damage boost come entirely from Item_06_Behavior.
            item.extraComponents = new System.Type[] { typeof(Item_06_Behavior) };

            return item;
        }
    }
}
