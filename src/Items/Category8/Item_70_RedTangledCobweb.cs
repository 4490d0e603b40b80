/*
 * Builds the definition of the red tangled cobweb item: a unique-rarity entry with two inscription
 * keywords, icons loaded for id 70, an empty base stat list and Item_70_Behavior attached as the
 * extra component that supplies the whole effect. Each call produces a new object with a freshly
 * generated GUID.
 */
using System;
using GameResources;
using UnityEngine;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_70_RedTangledCobweb
    {
        public const int Id = 70;
        public const string ItemName = "GalvoNix_70_RedTangledCobweb";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "붉게 얽힌 거미집";
            item.itemDescription =
                "비어있는 아이템 슬롯 1칸당 물리 및 마법공격력이 18% 증가하고 최대 체력이 10 증가합니다.\n" +
                "(최대 5칸 적용: 최대 물마공 +90%, 최대 체력 +50)";
            item.itemLore = "그래 차라리 끊어내자";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.붉은무늬;
            item.prefabKeyword2 = Inscription.Key.수족관;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // Left empty because the bonuses are applied at runtime by the behavior.
            item.stats = new Stat.Values();
            item.extraComponents = new[]
            {
                typeof(Item_70_Behavior)
            };

            return item;
        }
    }
}
