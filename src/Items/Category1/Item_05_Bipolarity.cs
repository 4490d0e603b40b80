/*
 * Builds the definition for the physical-magic conversion item: display texts, unique rarity, two
 * inscription keywords, icons loaded by its Id, and no fixed stats.
 */
using System;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_05_Bipolarity
    {
        public const int Id = 5;
        public const string ItemName = Naming.ItemPrefix + "05_Bipolarity";

        public static CustomItems.CustomItemReference Create()
        {
            var icons = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();

            item.name = ItemName;
            // A new random GUID is made on each call, so repeated calls give distinct guids.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "양극성";
            item.itemDescription = "물리공격력의 25%만큼 마법공격력이 증가하고, 마법공격력의 25%만큼 물리공격력이 증가합니다.\n(이 효과로 증가한 수치는 서로 재반영되지 않습니다.)";
            item.itemLore = "양쪽을 전부 지정할수 있다고?";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.physical_singular_adapt; // 물리에 적응
            item.prefabKeyword2 = Inscription.Key.magical_adapt;  // 마법에 적응
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Characters.Stat.Values();
            // The whole effect comes from Item_05_Behavior, which is why stats stay empty.
            item.extraComponents = new System.Type[] { typeof(Item_05_Behavior) };

            return item;
        }
    }
}
