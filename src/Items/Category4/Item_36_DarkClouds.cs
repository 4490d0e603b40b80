/*
 * Builds the item reference with empty base stats, a new GUID on each Create call and
 * Item_36_Behavior attached as an extra component.
 */
using System;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using UnityEngine;
using CallaDex.Core;
using CustomItems;

namespace CallaDex.Items.Category4
{
    public static class Item_36_DarkClouds
    {
        public const int Id = 36;
        public const string ItemName = "GalvoNix_36_DarkClouds";

        public static CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id);

            // The two prefab keywords are raw numbers cast to Inscription.Key. The item is
            // obtainable and needs no unlock.
            CustomItemReference item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "먹장구름",
                itemDescription = "공중에 있는 동안 물리공격력 및 마법공격력이 70% 증가합니다.\n공중에서 적을 처치하면 공중 점프 횟수와 대시 횟수가 즉시 초기화됩니다.",
                itemLore = "한때 살아났던 침잠덱의 기억이여",
                rarity = Rarity.Legendary, // 수동 지정
                prefabKeyword1 = (Inscription.Key)13,
                prefabKeyword2 = (Inscription.Key)5,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new global::Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_36_Behavior) }
            };

            return item;
        }
    }
}
