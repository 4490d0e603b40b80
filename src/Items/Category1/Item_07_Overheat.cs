/*
 * Builds the definition for the critical chance item: texts, unique rarity, critical and
 * critical-damage inscription keywords, icons by Id and empty stats.
 */
using System;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_07_Overheat
    {
        public const int Id = 7;
        public const string ItemName = Naming.ItemPrefix + "07_Overheat";

        public static CustomItems.CustomItemReference Create()
        {
            var icons = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();

            item.name = ItemName;
            // A new random GUID is created on every call.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "오버히트";
            item.itemDescription = "치명타 확률이 10% 증가합니다.\n100%를 초과하는 치명타 확률 1%당 치명타 데미지가 2% 증가합니다.";
            item.itemLore = "에헤이~요만치 밖에 못 하냐";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.critical; // 치명타에 적응
            item.prefabKeyword2 = Inscription.Key.critical_damage; // 치명피해에 적응
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Characters.Stat.Values();
            // Both the flat crit chance bonus and the scaling crit damage are applied by
            // Item_07_Behavior.
            item.extraComponents = new System.Type[] { typeof(Item_07_Behavior) };

            return item;
        }
    }
}
