/*
 * Defines a rare item that raises magic attack damage by 10 percentage points for each full ten
 * seconds of base cooldown on the essence in slot 0, capped at 90. The behavior recalculates on
 * equip and whenever the essence inventory reports a change. It replaces the attached stat package
 * only when the value actually moves. _currentBonus and _currentBonusValue hold the package and
 * its amount, so the next update can compare against them and detach the package.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Characters.Stat;
using Characters.Player;
using Characters.Gear.Quintessences;
using GameResources;
using Level;
using Services;
using Singletons;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public static class Item_41_ToTheBoundKing
    {
        public const int Id = 41;
        public const string ItemName = "GalvoNix_41_ToTheBoundKing";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "묶인 왕의 앞으로",
                itemDescription = "장착한 정수의 기본 쿨타임 10초당 마법공격력이 10% 증가합니다.\n(최대 90% 증가)",
                itemLore = "나는 이 왕좌에 묶여 홀로 통치하는 자일지니…",
                rarity = Rarity.Rare,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Soul,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Throne,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(new Value[] { }),
                extraComponents = new System.Type[] { typeof(Item_41_Behavior) }
            };
            return item;
        }
    }

    public class Item_41_Behavior : ItemBehaviorBase
    {
        private Values _currentBonus;
        /// <summary>
        /// Amount of the attached bonus, or 0 when there is none; used for the change check in
        /// UpdateEssenceBonus.
        /// </summary>
        private double _currentBonusValue = 0d;

        protected override void OnEquipped()
        {
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null)
            {
                inv.onChanged += HandleQuintessenceChanged;
            }
            UpdateEssenceBonus();
        }

        protected override void OnUnequipped()
        {
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null)
            {
                inv.onChanged -= HandleQuintessenceChanged;
            }
            RemoveCurrentBonus();
        }

        private void HandleQuintessenceChanged()
        {
            UpdateEssenceBonus();
        }

        private void UpdateEssenceBonus()
        {
            // An empty slot, or an essence without a cooldown timer, leaves cooldown at 0, which
            // yields no bonus.
            float cooldown = 0f;
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null && inv.items != null && inv.items.Count > 0 && inv.items[0] != null)
            {
                Quintessence essence = inv.items[0];
                if (essence.cooldown != null && essence.cooldown.time != null)
                {
                    cooldown = essence.cooldown.time.cooldownTime;
                }
            }

            // The cast truncates, so partial tens are dropped. For example, 35 seconds gives 3
            // stacks and 0.3, 9 seconds gives 0 stacks, and 100 seconds gives 10 stacks capped to
            // 0.9.
            int stacks = (int)(cooldown / 10f);
            double bonusValue = Math.Min(0.9, stacks * 0.1);

            // The comparison uses a tolerance because stacks * 0.1 is a double product that need
            // not exactly equal an earlier value. An unchanged value keeps the current package and
            // HUD entry.
            if (Math.Abs(_currentBonusValue - bonusValue) < 0.001) return;

            RemoveCurrentBonus();

            if (bonusValue > 0d && Owner != null && Owner.stat != null)
            {
                _currentBonusValue = bonusValue;
                // A new Values is built for each amount, which is why RemoveCurrentBonus must
                // detach the old one first.
                _currentBonus = new Values(
                    new Value(Category.PercentPoint, Kind.MagicAttackDamage, bonusValue)
                );
                AttachStatBonus(_currentBonus);

                IconSpriteSet sprites = IconLoader.GetSprites(Item_41_ToTheBoundKing.Id);
                // The HUD is passed the bonus as a whole percent, for example 30 for a 0.3 bonus.
                CustomBuffHud.ShowBuff(Owner, "ToTheBoundKing_Buff", sprites.miniIcon, 0f, (int)(bonusValue * 100));
            }
        }

        private void RemoveCurrentBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            _currentBonusValue = 0d;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ToTheBoundKing_Buff");
            }
        }
    }
}
