/*
 * Amplifies the owner's outgoing damage by 5% per thousand gold held, counting up to 5,000 gold,
 * and lowers the shop reroll cost while any instance is equipped. The damage handler reads the
 * gold balance on every hit, so the amplification needs no cached state; the gold earn and consume
 * events only refresh the HUD buff. A static instance count shared by all instances is the only
 * link to the Harmony postfix, which rescales the result of the reroll cost getter.
 */
using System;
using System.Collections.Generic;
using Characters;
using Characters.Gear.Items;
using Characters.Player;
using CallaDex.Core;
using Data.GameData;
using Level.BlackMarket;
using Services;
using UnityEngine;
using HarmonyLib;

namespace CallaDex.Items.Category8
{
    public class Item_71_Behavior : ItemBehaviorBase
    {
        private const int MaxGold = 5000;
        private const int GoldUnit = 1000;
        private const double AmpPerUnit = 0.05;

        /// <summary>
        /// Incremented on equip and decremented on unequip; the patch checks only whether it is
        /// positive, so several copies still give a single 30% discount.
        /// </summary>
        public static int ActiveInstanceCount { get; private set; } = 0;

        /// <summary>
        /// Units last shown on the HUD; -1 forces the first UpdateHud call to show or hide the
        /// buff.
        /// </summary>
        private int _lastUnits = -1;

        protected override void OnEquipped()
        {
            ActiveInstanceCount++;
            _lastUnits = -1;

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            if (Currency.gold != null)
            {
                Currency.gold.onEarn += HandleGoldEarn;
                Currency.gold.onConsume += HandleGoldConsume;
            }

            // Sets the HUD for the balance held at equip time, before any gold event fires.
            UpdateHud();
        }

        protected override void OnUnequipped()
        {
            // The clamp keeps an extra unequip from driving the count below zero.
            ActiveInstanceCount = Math.Max(0, ActiveInstanceCount - 1);

            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "BongiDoll_Buff");
            }

            if (Currency.gold != null)
            {
                Currency.gold.onEarn -= HandleGoldEarn;
                Currency.gold.onConsume -= HandleGoldConsume;
            }

            _lastUnits = -1;
        }

        private void HandleGoldEarn(int amount)
        {
            UpdateHud();
        }

        private void HandleGoldConsume(int amount)
        {
            UpdateHud();
        }

        private void UpdateHud()
        {
            if (Owner == null) return;

            int currentGold = Currency.gold != null ? Currency.gold.balance : 0;
            // Integer division floors the result: 3,750 gold gives 3 units, 12,000 is clamped to
            // 5,000 and gives 5, and a negative balance gives 0.
            int currentUnits = System.Math.Min(MaxGold, Math.Max(0, currentGold)) / GoldUnit;

            if (currentUnits != _lastUnits)
            {
                _lastUnits = currentUnits;
                if (_lastUnits > 0)
                {
                    IconSpriteSet sprites = IconLoader.GetSprites(Item_71_BongiDoll.Id, false);
                    CustomBuffHud.ShowBuff(Owner, "BongiDoll_Buff", sprites.miniIcon, 0f, _lastUnits);
                }
                else
                {
                    CustomBuffHud.HideBuff(Owner, "BongiDoll_Buff");
                }
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            int currentGold = Currency.gold != null ? Currency.gold.balance : 0;
            int currentUnits = Math.Min(MaxGold, Math.Max(0, currentGold)) / GoldUnit;

            if (currentUnits > 0)
            {
                // Multiplies rather than adds, so it compounds with other multipliers; 3 units
                // scale the factor by 1.15.
                damage.percentMultiplier *= 1.0 + (currentUnits * AmpPerUnit);
            }
            return false;
        }
    }

    /// <summary>
    /// 상점 새로고침(리롤) 비용 30% 할인 Harmony 패치
    /// </summary>
    [HarmonyPatch(typeof(CollectorReroll), "cost", MethodType.Getter)]
    public static class CollectorReroll_Cost_Discount_Patch
    {
        [HarmonyPostfix]
        public static void Postfix(ref int __result)
        {
            if (Item_71_Behavior.ActiveInstanceCount > 0)
            {
                // Example: a cost of 150 becomes 105. Math.Round rounds halves to even, so 125 ×
                // 0.7 = 87.5 becomes 88.
                __result = (int)Math.Round(__result * 0.7);
            }
        }
    }
}
