/*
 * Keeps a pair of stat bonuses that feed each attack type from the other: physical attack gains
 * 25% of the owner's magic attack, and magic attack gains 25% of physical. Every quarter second it
 * reads both final stats and removes its own previous contribution to get base values. It swaps in
 * a fresh bonus when either amount has moved by more than 0.005. A HUD marker is shown with a zero
 * duration argument while the item is equipped.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_05_Behavior : ItemBehaviorBase
    {
        private Characters.Stat.Values _appliedBonus = null;
        /// <summary>
        /// These hold the amounts last added to physical and to magic. Subtracting them before
        /// converting keeps the bonuses from feeding back into each other.
        /// </summary>
        private double _lastAddedPhys = 0.0;
        private double _lastAddedMag = 0.0;
        private bool _isUpdating = false;
        private float _checkIntervalTimer = 0f;

        protected override void OnEquipped()
        {
            _lastAddedPhys = 0.0;
            _lastAddedMag = 0.0;
            _checkIntervalTimer = 0f;
            RecalculateConversion();

            var sprites = IconLoader.GetSprites(Item_05_Bipolarity.Id);
            CustomBuffHud.ShowBuff(Owner, "Bipolarity_Active", sprites.miniIcon, 0f);
        }

        protected override void OnUnequipped()
        {
            if (_appliedBonus != null)
            {
                DetachStatBonus(_appliedBonus);
                _appliedBonus = null;
            }
            _lastAddedPhys = 0.0;
            _lastAddedMag = 0.0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Bipolarity_Active");
            }
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
            _checkIntervalTimer += dt;

            if (_checkIntervalTimer >= 0.25f)
            {
                _checkIntervalTimer = 0f;
                RecalculateConversion();
            }
        }

        private void RecalculateConversion()
        {
            // The flag makes a nested call return at once while a recalculation is under way.
            if (_isUpdating || Owner == null || Owner.stat == null) return;
            _isUpdating = true;

            try
            {
                // 현재 합계 스탯 가독 (가감 순수 원천치 분리를 위해 기여도 차감)
                double currentPhys = Owner.stat.GetFinal(Kind.PhysicalAttackDamage);
                double currentMag = Owner.stat.GetFinal(Kind.MagicAttackDamage);

                double basePhys = System.Math.Max(0.0, currentPhys - _lastAddedPhys);
                // The amount added to physical: 25% of magic without its own bonus. Example: final
                // physical 2.0 and magic 1.6 with nothing added yet give physical +0.4 and magic
                // +0.5.
                double newAddedPhys = System.Math.Max(0.0, currentMag - _lastAddedMag) * 0.25;
                double newAddedMag = basePhys * 0.25;

                if (System.Math.Abs(newAddedPhys - _lastAddedPhys) > 0.005 || System.Math.Abs(newAddedMag - _lastAddedMag) > 0.005)
                {
                    if (_appliedBonus != null)
                    {
                        // The old bonus is detached before the new one is built, so the two
                        // contributions do not pile up.
                        DetachStatBonus(_appliedBonus);
                    }

                    _lastAddedPhys = newAddedPhys;
                    _lastAddedMag = newAddedMag;

                    _appliedBonus = new Characters.Stat.Values(
                        new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, _lastAddedPhys),
                        new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, _lastAddedMag)
                    );

                    AttachStatBonus(_appliedBonus);
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }
}
