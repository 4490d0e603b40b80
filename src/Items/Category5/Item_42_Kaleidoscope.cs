/*
 * Defines a unique item that adds the same bonus to physical and magic attack damage. The bonus is
 * summed from the rarity of every weapon in the inventory and capped at 1.2. Create builds the
 * item record with Item_42_Behavior attached. The behavior recalculates on equip and on each
 * weapon swap or change. It keeps the attached package and its amount, and only detaches and
 * rebuilds the package when the total moves.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Characters.Stat;
using Characters.Player;
using Characters.Gear.Weapons;
using GameResources;
using Level;
using Services;
using Singletons;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public static class Item_42_Kaleidoscope
    {
        public const int Id = 42;
        public const string ItemName = "GalvoNix_42_Kaleidoscope";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "만화경",
                itemDescription = "보유 중인 두 스컬의 등급에 따라 물리 및 마법공격력이 합산 증가합니다.\n(일반 15% / 레어 25% / 유니크 40% / 레전더리 60%, 최대 120%)",
                itemLore = "시작 에깊 고트",
                rarity = Rarity.Unique,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Prism,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Diversity,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(new Value[] { }),
                extraComponents = new System.Type[] { typeof(Item_42_Behavior) }
            };
            return item;
        }
    }

    public class Item_42_Behavior : ItemBehaviorBase
    {
        private Values _currentBonus;
        private double _currentBonusValue = 0d;

        protected override void OnEquipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap += HandleSkullsChanged;
                weaponInv.onChanged += HandleSkullsChanged;
            }
            UpdateRarityBonus();
        }

        protected override void OnUnequipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap -= HandleSkullsChanged;
                weaponInv.onChanged -= HandleSkullsChanged;
            }
            RemoveCurrentBonus();
        }

        private void HandleSkullsChanged()
        {
            UpdateRarityBonus();
        }

        /// <summary>
        /// This overload matches the two-weapon event signature; both overloads simply trigger the
        /// recalculation.
        /// </summary>
        private void HandleSkullsChanged(Weapon oldWeapon, Weapon newWeapon)
        {
            UpdateRarityBonus();
        }

        /// <summary>
        /// Maps a weapon rarity to its share of the bonus; any rarity outside the four listed adds
        /// nothing.
        /// </summary>
        private double GetRarityRate(Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Common: return 0.15;
                case Rarity.Rare: return 0.25;
                case Rarity.Unique: return 0.40;
                case Rarity.Legendary: return 0.60;
                default: return 0.0;
            }
        }

        private void UpdateRarityBonus()
        {
            double totalBonus = 0d;
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null && weaponInv.weapons != null)
            {
                // Every slot of the weapons array is counted and empty slots are skipped, so a
                // single weapon still contributes its own rate.
                for (int i = 0; i < weaponInv.weapons.Length; i++)
                {
                    Weapon w = weaponInv.weapons[i];
                    if (w != null)
                    {
                        totalBonus += GetRarityRate(w.rarity);
                    }
                }
            }

            // Example: Rare plus Legendary gives 0.25 + 0.60 = 0.85, Legendary plus Legendary
            // reaches the 1.2 cap exactly, and Common plus Common gives 0.30.
            totalBonus = Math.Min(1.2, totalBonus);

            // Swapping between the same two weapons leaves the sum unchanged, so this early return
            // skips detaching and reattaching. The tolerance absorbs rounding in the summed
            // doubles.
            if (Math.Abs(_currentBonusValue - totalBonus) < 0.001) return;

            RemoveCurrentBonus();

            // A total of zero, such as with an empty inventory, leaves no bonus attached and the
            // HUD entry hidden by RemoveCurrentBonus.
            if (totalBonus > 0d && Owner != null && Owner.stat != null)
            {
                _currentBonusValue = totalBonus;
                _currentBonus = new Values(
                    new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, totalBonus),
                    new Value(Category.PercentPoint, Kind.MagicAttackDamage, totalBonus)
                );
                // Both stats receive the full total rather than half each.
                AttachStatBonus(_currentBonus);

                IconSpriteSet sprites = IconLoader.GetSprites(Item_42_Kaleidoscope.Id);
                CustomBuffHud.ShowBuff(Owner, "Kaleidoscope_Buff", sprites.miniIcon, 0f, (int)(totalBonus * 100));
            }
        }

        private void RemoveCurrentBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            // This is reset even when nothing was detached, so the next update compares against
            // zero.
            _currentBonusValue = 0d;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Kaleidoscope_Buff");
            }
        }
    }
}
