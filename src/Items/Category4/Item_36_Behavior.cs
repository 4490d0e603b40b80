/*
 * Grants an airborne damage bonus and rewards kills made in the air. Every frame the behaviour
 * polls whether the owner's movement is grounded, then attaches or detaches a physical and magic
 * attack bonus and its HUD entry through two flag-guarded helpers. A kill while airborne arrives
 * through the owner's onKilled event. It clears the air-jump counter and refills the cooldown of
 * each Dash-type action that has a cooldown timer.
 */
using Characters.Stat;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    public class Item_36_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Built once in Awake and reused, so the same Values instance that was attached is the one
        /// later detached.
        /// </summary>
        private Values _airBonus;
        /// <summary>
        /// Tracks whether _airBonus is currently applied, so per-frame polling does not attach or
        /// detach it more than once.
        /// </summary>
        private bool _airBonusAttached;

        protected override void Awake()
        {
            base.Awake();
            _airBonus = new Values(
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.7),
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.7)
            );
        }

        protected override void OnEquipped()
        {
            // Cleared before the first poll, so UpdateAirState attaches the bonus at once if the
            // owner is already in the air.
            _airBonusAttached = false;
            if (Owner != null)
            {
                Owner.onKilled += HandleOnKilled;
            }
            UpdateAirState();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onKilled -= HandleOnKilled;
                CustomBuffHud.HideBuff(Owner, "DarkClouds_AirPower");
            }
            DetachAirBonus();
        }

        protected override void OnUpdate()
        {
            UpdateAirState();
        }

        private void UpdateAirState()
        {
            // Without an owner or movement component the grounded state cannot be read, so the
            // bonus is removed rather than left attached.
            if (Owner == null || Owner.movement == null)
            {
                DetachAirBonus();
                return;
            }

            if (!Owner.movement.isGrounded)
            {
                AttachAirBonus();
            }
            else
            {
                DetachAirBonus();
            }
        }

        private void AttachAirBonus()
        {
            if (_airBonusAttached) return;
            AttachStatBonus(_airBonus);
            _airBonusAttached = true;

            IconSpriteSet icons = IconLoader.GetSprites(Item_36_DarkClouds.Id);
            CustomBuffHud.ShowBuff(Owner, "DarkClouds_AirPower", icons.miniIcon, 0f, 70);
        }

        private void DetachAirBonus()
        {
            if (!_airBonusAttached) return;
            DetachStatBonus(_airBonus);
            _airBonusAttached = false;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "DarkClouds_AirPower");
            }
        }

        private void HandleOnKilled(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (Owner == null || Owner.movement == null) return;
            // 공중에서 처치 시 추가 점프 횟수와 대시 쿨타임 초기화
            if (!Owner.movement.isGrounded)
            {
                Owner.movement.currentAirJumpCount = 0;
                ResetDashCooldown();
            }
        }

        private void ResetDashCooldown()
        {
            if (Owner == null || Owner.actions == null) return;
            
            foreach (Characters.Actions.Action action in Owner.actions)
            {
                // Every Dash-type action is refilled, not just the first one found; null actions,
                // cooldowns or timers are skipped.
                if (action != null && action.type == Characters.Actions.Action.Type.Dash)
                {
                    if (action.cooldown != null && action.cooldown.time != null)
                    {
                        // Reducing by 100% clears the running timer, and setting stacks to
                        // maxStack also refills dashes that hold several charges.
                        action.cooldown.time.ReduceCooldownPercent(1.0f);
                        action.cooldown.time.stacks = action.cooldown.time.maxStack;
                    }
                }
            }
        }
    }
}
