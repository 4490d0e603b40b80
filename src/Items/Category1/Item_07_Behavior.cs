/*
 * Grants a flat 0.10 critical chance bonus while equipped and converts critical chance beyond a
 * final value of 2.0 into critical damage. Every quarter second it reads the final critical chance
 * and doubles the excess over 2.0. It replaces its dynamic crit-damage bonus when that amount has
 * changed by more than 0.005. A HUD marker shows the excess as a rounded percent while the bonus
 * is positive.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_07_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Built once in Awake and reused for every equip, so attaching and detaching act on the
        /// same instance.
        /// </summary>
        private Characters.Stat.Values _baseCritBonus = null;
        private Characters.Stat.Values _dynamicCritDamageBonus = null;
        private double _lastAddedCritDamage = 0.0;
        private bool _isUpdating = false;
        private float _checkTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            _baseCritBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.CriticalChance, 0.10)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_baseCritBonus);
            _lastAddedCritDamage = 0.0;
            _checkTimer = 0f;
            // Runs right after the flat bonus is attached, so the dynamic bonus is set at equip
            // time rather than after the first quarter second.
            RecalculateOverheat();
        }

        protected override void OnUnequipped()
        {
            if (_dynamicCritDamageBonus != null)
            {
                DetachStatBonus(_dynamicCritDamageBonus);
                _dynamicCritDamageBonus = null;
            }
            DetachStatBonus(_baseCritBonus);
            _lastAddedCritDamage = 0.0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Overheat_Burst");
            }
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
            _checkTimer += dt;

            if (_checkTimer >= 0.25f)
            {
                _checkTimer = 0f;
                RecalculateOverheat();
            }
        }

        private void RecalculateOverheat()
        {
            // Returns early when a recalculation is already running, or when there is no owner or
            // no stat block.
            if (_isUpdating || Owner == null || Owner.stat == null) return;
            _isUpdating = true;

            try
            {
                double currentCrit = Owner.stat.GetFinal(Kind.CriticalChance);
                
                // 최종값 2.0을 넘는 부분을 초과 치명타 확률로 계산
                double excessCrit = System.Math.Max(0.0, currentCrit - 2.0);
                // Example: final crit 2.3 gives an excess of 0.3, a crit damage bonus of 0.6 and a
                // HUD value of 30.
                double newCritDamage = excessCrit * 2.0; // 1% 초과당 피해 2% 증가

                if (System.Math.Abs(newCritDamage - _lastAddedCritDamage) > 0.005)
                {
                    if (_dynamicCritDamageBonus != null)
                    {
                        DetachStatBonus(_dynamicCritDamageBonus);
                    }

                    _lastAddedCritDamage = newCritDamage;

                    if (_lastAddedCritDamage > 0.0)
                    {
                        _dynamicCritDamageBonus = new Characters.Stat.Values(
                            new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.CriticalDamage, _lastAddedCritDamage)
                        );
                        AttachStatBonus(_dynamicCritDamageBonus);

                        // HUD 버프 표시
                        var sprites = IconLoader.GetSprites(Item_07_Overheat.Id);
                        int percent = (int)System.Math.Round(excessCrit * 100.0);
                        CustomBuffHud.ShowBuff(Owner, "Overheat_Burst", sprites.miniIcon, 0f, percent);
                    }
                    else
                    {
                        // At zero no bonus is attached and the marker is hidden; the previous
                        // bonus was already detached above.
                        _dynamicCritDamageBonus = null;
                        CustomBuffHud.HideBuff(Owner, "Overheat_Burst");
                    }
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }
}
