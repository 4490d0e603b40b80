/*
 * Adds a fixed 0.50 magic attack bonus while equipped. It also amplifies skill-motion damage by
 * half of the owner's combined skill attack speed and charging speed gains, capped at 40%. The
 * amplification is recomputed from current stats on every skill hit. The HUD value is refreshed
 * separately, at equip and every half second, so it can trail the real figure briefly.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_08_Behavior : ItemBehaviorBase
    {
        private Characters.Stat.Values _baseMagicBonus = null;
        private float _hudUpdateTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            _baseMagicBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.50)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_baseMagicBonus);
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
            UpdateHudDisplay();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "Superluminal_Amp");
            }
            DetachStatBonus(_baseMagicBonus);
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
            _hudUpdateTimer += dt;
            if (_hudUpdateTimer >= 0.5f)
            {
                _hudUpdateTimer = 0f;
                UpdateHudDisplay();
            }
        }

        private double CalculateAmplification()
        {
            if (Owner == null || Owner.stat == null) return 0.0;

            // For each speed, the larger of the flat PercentPoint bonus and the final value above
            // 1.0 is used, both floored at zero.
            double skillSpeedBonus = System.Math.Max(0.0, Owner.stat.Get(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.SkillAttackSpeed));
            double currentSkillSpeed = System.Math.Max(0.0, Owner.stat.GetFinal(Characters.Stat.Kind.SkillAttackSpeed) - 1.0);
            double skillVal = System.Math.Max(skillSpeedBonus, currentSkillSpeed);

            double chargingBonus = System.Math.Max(0.0, Owner.stat.Get(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.ChargingSpeed));
            double currentCharging = System.Math.Max(0.0, Owner.stat.GetFinal(Characters.Stat.Kind.ChargingSpeed) - 1.0);
            double chargingVal = System.Math.Max(chargingBonus, currentCharging);

            double totalBonus = skillVal + chargingVal;
            // Example: skill speed 0.3 and charging 0.2 give 0.5 × 0.5 = 0.25, and any total of
            // 0.8 or more reaches the 0.40 cap.
            double amplification = totalBonus * 0.50; // 50% 비율
            return System.Math.Min(0.40, amplification); // 최대 40%
        }

        private void UpdateHudDisplay()
        {
            if (Owner == null) return;
            double amp = CalculateAmplification();
            int percent = (int)System.Math.Round(amp * 100.0);

            var sprites = IconLoader.GetSprites(Item_08_SuperluminalCapacitor.Id);
            // The marker is shown with a zero duration argument and the percent, even when the
            // percent rounds to 0.
            CustomBuffHud.ShowBuff(Owner, "Superluminal_Amp", sprites.miniIcon, 0f, percent);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Damage damage)
        {
            if (damage.motionType == Damage.MotionType.skill)
            {
                double amp = CalculateAmplification();
                // The multiply is skipped when there is no speed gain; an amplification of 0.25
                // turns a multiplier of 1.0 into 1.25.
                if (amp > 0.0)
                {
                    damage.percentMultiplier *= (1.0 + amp);
                }
            }
            return false;
        }
    }
}
