/*
 * Builds the definition for the item that rewards alternating between basic attacks and skills:
 * texts, unique rarity, two inscription keywords, icons by Id and empty stats.
 */
using System;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_09_PerpetualServomotor
    {
        public const int Id = 9;
        public const string ItemName = Naming.ItemPrefix + "09_PerpetualServomotor";

        public static CustomItems.CustomItemReference Create()
        {
            var icons = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();

            item.name = ItemName;
            // A fresh random GUID is created on each call.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "영구동력 서보모터";
            item.itemDescription = "기본공격과 스킬을 번갈아 적중시킬 때마다 5초간 모든 피해가 6% 증폭됩니다.\n(최대 4중첩, 24% 증폭 / 같은 공격 유형을 2회 연속 적중시키면 중첩이 초기화됩니다.)";
            item.itemLore = "영구동력을 모터에만 사용하다니....";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.crystal_carry_over; // 계승
            item.prefabKeyword2 = Inscription.Key.physical_adapt;     // 물리에 적응
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Characters.Stat.Values();
            // The stacking and the damage boost live entirely in Item_09_Behavior.
            item.extraComponents = new System.Type[] { typeof(Item_09_Behavior) };

            return item;
        }
    }
}
