/*
 * Builds the item record for a unique-rarity item whose effect lives entirely in its behavior
 * component. The factory sets names, text, icons and keywords, leaves the stats empty and lists
 * the behavior type for attachment.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_16_FeatherOfProof
    {
        public const int Id = 16;
        public const string ItemName = "GalvoNix_16_FeatherOfProof";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            // A fresh GUID on each Create call; ItemName is the constant identifier.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "증명의 깃털";
            item.itemDescription = "현재 맵에 남아있는 적이 1명일 때, 받는 피해가 25% 감소하고 적에게 입히는 모든 피해가 25% 증폭됩니다.";
            item.itemLore = "남부 생크는 버려졌다";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)7;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)8;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            // Empty stat list, so equipping adds no flat stats by itself.
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_16_Behavior) };
            return item;
        }
    }
}
