/*
 * Grants a short skill-speed buff after a run of skill uses, then stops counting for a while. The
 * owner's onStartAction event counts skill starts, and the fourth one attaches a stat bonus to
 * skill cooldown speed and skill attack speed, starts a buff timer and blocks counting for 12
 * seconds. OnUpdate drains the timer each frame and calls RemoveBuff at zero, which detaches the
 * bonus and hides both HUD entries. Equipping resets every counter and subscribes; unequipping
 * unsubscribes and removes the buff.
 */
using System;
using BepInEx;
using Characters;
using Characters.Actions;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CustomItems;
using GameResources;
using Services;
using Singletons;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    public class Item_62_Behavior : ItemBehaviorBase
    {
        private const int RequiredSkillUses = 4;
        private const float BuffDuration = 5f;
        private const float Cooldown = 12f;
        private const double CooldownSpeedBonus = 1.20;
        private const double CastSpeedBonus = 0.60;

        /// <summary>
        /// Built once in Awake and reused, so the instance that gets attached is the same one that
        /// is later detached.
        /// </summary>
        private Values _buffStats;
        private int _skillUseCount = 0;
        private float _buffTimer = 0f;
        private float _nextAvailableTime = 0f;
        /// <summary>
        /// Prevents _buffStats from being attached twice: ApplyBuff attaches only while this is
        /// false, and RemoveBuff detaches only while it is true.
        /// </summary>
        private bool _buffAttached = false;

        protected override void Awake()
        {
            base.Awake();
            _buffStats = new Values(
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, CooldownSpeedBonus),
                new Value(Category.PercentPoint, Kind.SkillAttackSpeed, CastSpeedBonus)
            );
        }

        protected override void OnEquipped()
        {
            _skillUseCount = 0;
            _buffTimer = 0f;
            _nextAvailableTime = 0f;
            _buffAttached = false;
            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
            }
            RemoveBuff();
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;

            float currentTime = UnityEngine.Time.time;
            // Skill uses during the lockout are dropped and do not count toward the next trigger.
            // Example: a trigger at t=30 sets the lockout to end at t=42, so a skill used at t=40
            // is ignored.
            if (currentTime < _nextAvailableTime) return;

            _skillUseCount++;
            if (_skillUseCount >= RequiredSkillUses)
            {
                _skillUseCount = 0;
                _nextAvailableTime = currentTime + Cooldown;
                ApplyBuff();
            }
            else
            {
                var sprite = IconLoader.GetSprites(Item_62_AcceleratingFuture.Id).miniIcon;
                // Shown with zero duration and the current count, which is 1 to 3 here, as the
                // stack display.
                CustomBuffHud.ShowBuff(Owner, "AcceleratingFuture_Stack", sprite, 0f, _skillUseCount);
            }
        }

        private void ApplyBuff()
        {
            // The timer is set before the attach check, so the duration restarts at 5 seconds even
            // when the bonus is already attached.
            _buffTimer = BuffDuration;
            if (!_buffAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_buffStats);
                _buffAttached = true;
            }

            var sprite = IconLoader.GetSprites(Item_62_AcceleratingFuture.Id).miniIcon;
            CustomBuffHud.ShowBuff(Owner, "AcceleratingFuture_Buff", sprite, BuffDuration, 0);
            CustomBuffHud.HideBuff(Owner, "AcceleratingFuture_Stack");
        }

        private void RemoveBuff()
        {
            _buffTimer = 0f;
            if (_buffAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_buffStats);
                _buffAttached = false;
            }
            _skillUseCount = 0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "AcceleratingFuture_Buff");
                CustomBuffHud.HideBuff(Owner, "AcceleratingFuture_Stack");
            }
        }

        protected override void OnUpdate()
        {
            if (_buffAttached)
            {
                // Uses the global chronometer's delta when one exists and falls back to Unity's
                // frame delta.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= dt;
                if (_buffTimer <= 0f)
                {
                    RemoveBuff();
                }
            }
        }
    }
}
