/*
 * Builds the definition for the legendary magic item: texts, two magic inscription keywords, icons
 * by Id and empty stats. Its magic bonus and skill amplification come from Item_08_Behavior.
 */
using System;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_08_SuperluminalCapacitor
    {
        public const int Id = 8;
        public const string ItemName = Naming.ItemPrefix + "08_SuperluminalCapacitor";

        public static CustomItems.CustomItemReference Create()
        {
            var icons = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();

            item.name = ItemName;
            // Each call generates a new random GUID.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "초아광축전";
            item.itemDescription = "마법공격력이 50% 증가합니다.\n스킬 시전 속도 및 정신집중 속도 증가량 합계의 50%만큼 스킬 데미지가 증폭됩니다. (최대 40% 증폭)";
            item.itemLore = "아이언맨이 아니였다고?";
            item.rarity = Rarity.Legendary;
            item.prefabKeyword1 = Inscription.Key.magical_adapt; // 마법에 적응
            item.prefabKeyword2 = Inscription.Key.magical_singular_adapt_2; // 마법의 적응
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new System.Type[] { typeof(Item_08_Behavior) };

            return item;
        }
    }
}
