/*
 * Defines a legendary item that disables skull swapping in exchange for a 40% skill cooldown speed
 * bonus and a flat 1.25 damage multiplier. Equipped behaviors register themselves in a static set
 * shared across all instances. A Harmony prefix on WeaponInventory.NextWeapon reads that set and
 * skips the swap whenever it is not forced. The behavior also pushes the inventory's swap cooldown
 * to 9999 on equip and again on any frame where the swap becomes ready. It resets the cooldown
 * only when the last registered instance is unequipped.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Characters;
using Characters.Stat;
using Characters.Player;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public static class Item_45_TheSeventhMagicBullet
    {
        public const int Id = 45;
        public const string ItemName = "GalvoNix_45_TheSeventhMagicBullet";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "일곱 번째 마탄",
                itemDescription = "스컬 교대가 불가능해집니다.\n" +
                                  "대신 현재 스컬이 입히는 모든 피해가 25% 증폭되고, 스킬 쿨다운 속도가 40% 증가합니다.",
                itemLore = "쏘면 죽는데 마탄이 맞는거야?",
                
                rarity = Rarity.Legendary,
                prefabKeyword1 = Inscription.Key.MagicMastery,
                prefabKeyword2 = Inscription.Key.EssenceMastery,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                extraComponents = new[] { typeof(Item_45_Behavior) }
            };

            return item;
        }
    }

    public class Item_45_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Static, so it is shared by every behavior instance. The Harmony prefix sees the lock
        /// only through IsSwapLocked.
        /// </summary>
        private static readonly HashSet<Item_45_Behavior> _activeInstances = new HashSet<Item_45_Behavior>();
        private Values _passiveBonus;

        public static bool IsSwapLocked()
        {
            return _activeInstances.Count > 0;
        }

        protected override void Awake()
        {
            base.Awake();
            _passiveBonus = new Values(
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, 0.4)
            );
        }

        protected override void OnEquipped()
        {
            // Registers before LockSwap, so the prefix blocks swaps from this point on.
            _activeInstances.Add(this);
            AttachStatBonus(_passiveBonus);

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
            
            LockSwap();

            var sprites = IconLoader.GetSprites(Item_45_TheSeventhMagicBullet.Id);
            CustomBuffHud.ShowBuff(
                Owner,
                id: "TheSeventhMagicBullet_Locked",
                icon: sprites.miniIcon,
                duration: 0f,
                priority: 0
            );
        }

        protected override void OnUnequipped()
        {
            _activeInstances.Remove(this);
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "TheSeventhMagicBullet_Locked");
            }
            
            DetachStatBonus(_passiveBonus);

            // With two instances equipped, unequipping one leaves the count at 1, so the lock
            // stays in place.
            if (_activeInstances.Count == 0)
            {
                UnlockSwap();
            }
        }

        private void LockSwap()
        {
            var weaponInventory = (Owner != null && Owner.playerComponents != null)
                ? Owner.playerComponents.inventory.weapon
                : null;
            if (weaponInventory != null)
            {
                // A 9999-second cooldown keeps swapReady false for the rest of any normal run.
                weaponInventory.SetSwapCooldown(9999f);
            }
        }

        private void UnlockSwap()
        {
            var weaponInventory = (Owner != null && Owner.playerComponents != null)
                ? Owner.playerComponents.inventory.weapon
                : null;
            if (weaponInventory != null)
            {
                weaponInventory.ResetSwapCooldown();
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // Applies to every hit without conditions and multiplies any existing factor; for
            // example, 1.0 becomes 1.25.
            damage.percentMultiplier *= 1.25;
            return false;
        }

        protected override void OnUpdate()
        {
            var weaponInventory = (Owner != null && Owner.playerComponents != null)
                ? Owner.playerComponents.inventory.weapon
                : null;
            // Re-applies the long cooldown whenever something makes the swap ready again.
            if (weaponInventory != null && weaponInventory.swapReady)
            {
                weaponInventory.SetSwapCooldown(9999f);
            }
        }
    }

    [HarmonyPatch(typeof(WeaponInventory), "NextWeapon")]
    public static class WeaponInventory_NextWeapon_Patch
    {
        [HarmonyPrefix]
        public static bool Prefix(bool force)
        {
            // Calls with force set to true pass through, so forced swaps still run.
            if (!force && Item_45_Behavior.IsSwapLocked())
            {
                // A Harmony prefix that returns false skips the original NextWeapon.
                return false;
            }
            return true;
        }
    }
}
