/*
 * Defines a rare item that grants a stat package only while the first two weapon slots hold
 * weapons of the same category. Power gives less damage taken, Balance gives faster skill
 * cooldowns, and Speed gives faster basic attacks and movement. Create builds the item record and
 * attaches Item_39_Behavior as an extra component. The behavior listens to the weapon inventory's
 * swap and change events and recomputes the bonus each time. It keeps the attached package in
 * _activeBonus, so it can trade one package for another and show or hide a single HUD entry.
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
    public static class Item_39_ResonantVibration
    {
        public const int Id = 39;
        public const string ItemName = "GalvoNix_39_ResonantVibration";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "연성진동",
                itemDescription = "보유 중인 두 스컬의 타입이 서로 같을 경우 타입 보정이 강화됩니다.\n- 파워: 받는 피해 15% 감소\n- 밸런스: 스킬 쿨다운 속도 45% 증가\n- 스피드: 공격속도·이동속도 25% 증가",
                itemLore = "아르갈리아 무기인가?",
                rarity = Rarity.Rare,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Type,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.BasicAttack,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(new Value[] { }),
                extraComponents = new System.Type[] { typeof(Item_39_Behavior) }
            };
            return item;
        }
    }

    public class Item_39_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// The three packages are built once in Awake and reused, so reference equality against
        /// _activeBonus tells which one is attached.
        /// </summary>
        private Values _powerBonus;
        private Values _balanceBonus;
        private Values _speedBonus;
        private Values _activeBonus;

        protected override void Awake()
        {
            base.Awake();
            _powerBonus = new Values(new Value(Category.PercentPoint, Kind.TakingDamage, -0.15));
            _balanceBonus = new Values(new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, 0.45));
            _speedBonus = new Values(
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.25),
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.25)
            );
        }

        protected override void OnEquipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap += HandleSkullsChanged;
                weaponInv.onChanged += HandleSkullsChanged;
            }
            UpdateTypeBonus();
        }

        protected override void OnUnequipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap -= HandleSkullsChanged;
                weaponInv.onChanged -= HandleSkullsChanged;
            }
            RemoveActiveBonus();
        }

        /// <summary>
        /// Two overloads let the same recalculation hang on events of either delegate shape; the
        /// compiler picks the matching one for onSwap and for onChanged.
        /// </summary>
        private void HandleSkullsChanged()
        {
            UpdateTypeBonus();
        }

        private void HandleSkullsChanged(Weapon oldWeapon, Weapon newWeapon)
        {
            UpdateTypeBonus();
        }

        private void UpdateTypeBonus()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            // Fewer than two slots means there is no pair to compare, so any current bonus is
            // dropped.
            if (weaponInv == null || weaponInv.weapons == null || weaponInv.weapons.Length < 2)
            {
                RemoveActiveBonus();
                return;
            }

            Weapon main = weaponInv.weapons[0];
            Weapon sub = weaponInv.weapons[1];

            // Example: Speed in slot 0 and Speed in slot 1 selects _speedBonus; Speed with Power,
            // or an empty slot, removes the bonus.
            if (main == null || sub == null || main.category != sub.category)
            {
                RemoveActiveBonus();
                return;
            }

            Values newBonus = null;
            // A shared category outside the three listed cases leaves newBonus null, so any
            // previous bonus is removed and none is attached.
            switch (main.category)
            {
                case Weapon.Category.Power:
                    newBonus = _powerBonus;
                    break;
                case Weapon.Category.Balance:
                    newBonus = _balanceBonus;
                    break;
                case Weapon.Category.Speed:
                    newBonus = _speedBonus;
                    break;
            }

            // Returning early when the package is unchanged avoids detaching and reattaching the
            // same stats, and re-showing the HUD, on every swap between two same-category weapons.
            if (_activeBonus == newBonus) return;

            RemoveActiveBonus();

            if (newBonus != null && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(newBonus);
                _activeBonus = newBonus;

                IconSpriteSet sprites = IconLoader.GetSprites(Item_39_ResonantVibration.Id);
                CustomBuffHud.ShowBuff(Owner, "ResonantVibration_Buff", sprites.miniIcon);
            }
        }

        private void RemoveActiveBonus()
        {
            if (_activeBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_activeBonus);
                _activeBonus = null;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ResonantVibration_Buff");
            }
        }
    }
}
