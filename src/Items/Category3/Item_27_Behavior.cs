/*
 * Trades half of the owner's maximum health for a shield of the same size, and raises outgoing
 * damage while a shield is up. On equip, the code first attaches a negative health stat and
 * records the deducted amount. The shield grant reads that amount, so the two calls must stay in
 * this order. The shield is granted again under the same key each time a map finishes loading, a
 * damage hook multiplies each hit, and a polling loop keeps the HUD icon in step with the shield.
 * Unequipping undoes the steps in reverse: handlers and icon, then the shield, then the stat.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public class Item_27_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Kept so that the exact same stat instance can be detached later; it is null when no
        /// reduction was applied.
        /// </summary>
        private Characters.Stat.Values _healthReductionBonus;
        /// <summary>
        /// Zero means nothing was deducted, and that also blocks the shield grant.
        /// </summary>
        private double _deductedHealthAmount = 0f;
        private float _hudUpdateTimer = 0f;

        protected override void OnEquipped()
        {
            ApplyHealthReduction();
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapEntered;
            }

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
            
            GrantPermanentShield();
            UpdateHud();
        }

        protected override void OnUnequipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapEntered;
            }

            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "FragileArtillery_Amp");
            }
            
            RemoveShield();
            RevertHealthReduction();
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
            _hudUpdateTimer += dt;
            // Polled every 0.3 seconds because this class hooks no event for shield loss from
            // incoming hits.
            if (_hudUpdateTimer >= 0.3f)
            {
                _hudUpdateTimer = 0f;
                UpdateHud();
            }
        }

        private void ApplyHealthReduction()
        {
            if (Owner == null || Owner.health == null) return;
            double maxHp = Owner.health.maximumHealth;
            // Example: 100 max HP gives a reduction of 50 and a shield of 50; 7 max HP gives
            // floor(3.5) = 3.
            double reduceAmount = Math.Floor(maxHp * 0.50);
            // Keeps at least 1 HP and never goes negative: 0.5 max HP floors to 0, 0.5 - 0 < 1, so
            // the reduction becomes Max(0, -0.5) = 0 and neither a stat nor a shield is added.
            if (maxHp - reduceAmount < 1) reduceAmount = Math.Max(0, maxHp - 1);
            this._deductedHealthAmount = reduceAmount;
            if (_deductedHealthAmount > 0)
            {
                _healthReductionBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
                {
                    new Characters.Stat.Value(Characters.Stat.Category.Constant, Characters.Stat.Kind.Health, -_deductedHealthAmount)
                });
                AttachStatBonus(_healthReductionBonus);
            }
        }

        private void RevertHealthReduction()
        {
            if (_healthReductionBonus != null)
            {
                DetachStatBonus(_healthReductionBonus);
                _healthReductionBonus = null;
            }
            // Zeroed after detaching, so a later GrantPermanentShield does nothing until
            // ApplyHealthReduction runs again.
            _deductedHealthAmount = 0f;
        }

        private void HandleMapEntered()
        {
            GrantPermanentShield();
            UpdateHud();
        }

        private void GrantPermanentShield()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;
            
            if (_deductedHealthAmount <= 0f) return;

            // Uses this component as the key, the same key RemoveShield uses, so each grant on map
            // entry targets one entry.
            Owner.health.shield.AddOrUpdate(this, (float)_deductedHealthAmount);
        }

        private void RemoveShield()
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                Owner.health.shield.Remove(this);
            }
        }

        private void UpdateHud()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            if (Owner.health.shield.hasAny && Owner.health.shield.amount > 0)
            {
                var sprites = IconLoader.GetSprites(Item_27_FragileArtillery.Id);
                CustomBuffHud.ShowBuff(Owner, "FragileArtillery_Amp", sprites.miniIcon, 0f, 28);
            }
            else
            {
                CustomBuffHud.HideBuff(Owner, "FragileArtillery_Amp");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Checks the total shield, not only this item's entry, so any shield source enables
            // the 1.28 factor; it multiplies with other factors, e.g. 1.28 × 1.18 = 1.5104
            // together with the close-range item.
            if (Owner != null && Owner.health != null && Owner.health.shield != null && Owner.health.shield.hasAny && Owner.health.shield.amount > 0)
            {
                damage.percentMultiplier *= 1.28;
            }
            return false;
        }
    }
}
