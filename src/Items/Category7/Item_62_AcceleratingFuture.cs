/*
 * Declares a legendary item; Create builds its reference with this item's sprites, a fresh guid
 * and empty stats, and attaches Item_62_Behavior as its extra component.
 */
using CustomItems;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;
using Characters.Stat;
using UnityEngine;
using System;
namespace CallaDex.Items.Category7
{
    public static class Item_62_AcceleratingFuture
    {
        /// <summary>
        /// Used by Create to load this item's icon, thumbnail and mini icon.
        /// </summary>
        public const int Id = 62;
        public const string ItemName = "GalvoNix_62_AcceleratingFuture";

        /// <summary>
        /// Each call returns a new reference with a new random guid, so repeated calls never share
        /// a guid.
        /// </summary>
        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "\uac00\uc18d\ud558\ub294 \ubbf8\ub798",
                itemDescription = "스킬을 4회 사용할 때마다 5초간 스킬 쿨다운 속도가 120%, 스킬 시전 속도가 60% 증가합니다. (쿨타임: 12초)",
                itemLore = "합을 더 오래, 더 많이 맞댈수록 팔레르모는 가속한다",

                rarity = Rarity.Legendary,
                prefabKeyword1 = Inscription.Key.Cyclops,
                prefabKeyword2 = Inscription.Key.Epilogue,
                obtainable = true,
                needUnlock = false,

                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                stats = new Values(),

                extraComponents = new Type[] { typeof(Item_62_Behavior) }
            };
        }
    }
}
