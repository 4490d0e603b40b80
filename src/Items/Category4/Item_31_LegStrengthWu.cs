/*
 * Defines a rare dash item with a 25% dash distance bonus and a damage boost on the first hit
 * after a dash, as stated in its description. The reference itself carries no stats, so its
 * effects come from Item_31_Behavior through extraComponents.
 */
using HarmonyLib;
using UnityEngine;
using Characters;
using Characters.Actions;
using Characters.Stat;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    /// <summary>
    /// The same factory pattern as the other items: sprites are looked up by Id, and a fresh guid
    /// is drawn on each Create call.
    /// </summary>
    public static class Item_31_LegStrengthWu
    {
        public const int Id = 31;
        public const string ItemName = "GalvoNix_31_LegStrengthWu";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "각력【오】",
                itemDescription = "대시 거리가 25% 증가합니다.\n" +
                                  "대시 직후 1.5초 안에 적중시키는 첫 공격의 데미지가 30% 증폭됩니다. (쿨타임: 3초)",
                itemLore = "한때 오 필두가 사용하였다",
                
                rarity = Rarity.Rare,
                prefabKeyword1 = Inscription.Key.Dash,
                prefabKeyword2 = Inscription.Key.Arms,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                extraComponents = new[] { typeof(Item_31_Behavior) }
            };

            return item;
        }
    }
}
