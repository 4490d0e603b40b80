/*
 * Defines an item that adds one air jump through its ability list and, through its behavior
 * component, scales down damage taken while the owner is not grounded. Create builds the item
 * reference with empty stats, a fresh GUID on every call and Item_32_Behavior as an extra
 * component. The behavior hooks the owner's health damage event on equip and polls the grounded
 * state each frame to show or hide a HUD icon.
 */
using System;
using System.Collections.Generic;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using UnityEngine;
using CallaDex.Core;
using CustomItems;

namespace CallaDex.Items.Category4
{
    public static class Item_32_ScarletMoths
    {
        public const int Id = 32;
        public const string ItemName = "GalvoNix_32_ScarletMoths";

        public static CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id);

            CustomItemReference item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "주홍 나방떼",
                itemDescription = "공중 점프 횟수가 1회 추가됩니다.\n공중에 있을 때 받는 피해가 25% 감소합니다.",
                itemLore = "잠시 쉬어가는거 어때?",
                rarity = Rarity.Rare, // 수동 지정
                prefabKeyword1 = (Inscription.Key)13,
                prefabKeyword2 = (Inscription.Key)15,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new global::Characters.Stat.Values(),
                abilities = new global::Characters.Abilities.Ability[]
                {
                    new global::Characters.Abilities.AddAirJumpCount(1)
                },
                extraComponents = new Type[] { typeof(Item_32_Behavior) }
            };

            return item;
        }
    }

    public class Item_32_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Records whether the icon is shown, so ShowBuff and HideBuff are called only on the frame
        /// the grounded state changes, not on every frame.
        /// </summary>
        private bool _hudVisible = false;

        protected override void OnEquipped()
        {
            _hudVisible = false;
            // If health is null when the item is equipped, the reduction is not registered for
            // that equip.
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTakeDamage.Add(0, HandleOnTakeDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                if (Owner.health != null)
                {
                    Owner.health.onTakeDamage.Remove(HandleOnTakeDamage);
                }
                CustomBuffHud.HideBuff(Owner, "ScarletMoths_AirDefense");
            }
            // Reset after hiding, so a later equip starts from the hidden state and shows the icon
            // on its first airborne frame.
            _hudVisible = false;
        }

        protected override void OnUpdate()
        {
            if (Owner == null || Owner.movement == null)
            {
                return;
            }

            // Read every frame, so the icon follows the grounded state with at most one frame of
            // delay.
            bool isAirborne = !Owner.movement.isGrounded;

            if (isAirborne && !_hudVisible)
            {
                _hudVisible = true;
                IconSpriteSet sprites = IconLoader.GetSprites(Item_32_ScarletMoths.Id);
                // 공중에 떠있는 동안 지속적으로 아이콘 표시
                CustomBuffHud.ShowBuff(Owner, "ScarletMoths_AirDefense", sprites.miniIcon, 0f, 25);
            }
            else if (!isAirborne && _hudVisible)
            {
                _hudVisible = false;
                CustomBuffHud.HideBuff(Owner, "ScarletMoths_AirDefense");
            }
        }

        private bool HandleOnTakeDamage(ref Damage damage)
        {
            if (Owner != null && Owner.movement != null && !Owner.movement.isGrounded)
            {
                // Example: an airborne hit with multiplier 1.0 becomes 0.75, and one already at
                // 1.2 becomes 0.9. Grounded hits are left unchanged.
                damage.percentMultiplier *= 0.75;
            }
            return false;
        }
    }
}
