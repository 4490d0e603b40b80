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
            var g = new CustomItems.CustomItemReference();

            g.name = ItemName;
            // A new random GUID is made on each call, so repeated calls give distinct guids.
            g.guid = Guid.NewGuid().ToString();
            g.itemName = "양극성";
            g.itemDescription = "물리공격력의 25%만큼 마법공격력이 증가하고, 마법공격력의 25%만큼 물리공격력이 증가합니다.\n(이 효과로 증가한 수치는 서로 재반영되지 않습니다.)";
            g.itemLore = "양쪽을 전부 지정할수 있다고?";
            g.rarity = Rarity.Unique;
            g.prefabKeyword1 = Inscription.Key.physical_singular_adapt; // 물리에 적응
            g.prefabKeyword2 = Inscription.Key.magical_adapt;  // 마법에 적응
            g.obtainable = true;
            g.needUnlock = false;
            g.icon = icons.icon;
            g.thumbnail = icons.thumbnail;
            g.miniIcon = icons.miniIcon;
            g.stats = new Characters.Stat.Values();
            // The whole effect comes from Item_05_Behavior, which is why stats stay empty.
            g.extraComponents = new System.Type[] { typeof(Item_05_Behavior) };

            return g;
        }
    }
}
