/*
 * Builds the item reference for this item, pairing the icon set for id 4 with its rarity and
 * keywords and listing Item_04_Behavior in extraComponents.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_04_NyxDivergence
    {
        public const int Id = 4;
        public const string ItemName = "GalvoNix_04_NyxDivergence";

        public static CustomItems.CustomItemReference Create()
        {
            // Loads the sprites first so the icon, thumbnail and mini icon fields all come from
            // the same set.
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "닉시 다이버전스",
                itemDescription = "현재 장착한 스컬의 모든 스킬이 쿨타임 중이 아닐 때, 다음 사용하는 스킬의 데미지가 30% 증폭됩니다.",
                itemLore = "이거 시계 맞아?",

                rarity = Rarity.Rare,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Arch,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Octopus,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_04_Behavior) }
            };

            return itemRef;
        }
    }
}
