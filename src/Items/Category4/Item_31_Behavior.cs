/*
 * Adds a dash-triggered damage window. While equipped, the owner keeps a dash-distance bonus of
 * 0.25, and starting a dash opens a 1.5-second window in which the next hit dealt is multiplied by
 * 1.3. The dash hook and the give-damage hook registered on equip share _windowActive,
 * _cooldownTimer and _windowCoroutine. A hit inside the window consumes it and starts a 3-second
 * cooldown, while the coroutine closes an unused window with no cooldown. OnUnequipped removes
 * both hooks, the bonus and the HUD icon.
 */
using System;
using System.Collections;
using Characters;
using Characters.Actions;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    public class Item_31_Behavior : ItemBehaviorBase
    {
        private const float DashWindowDuration = 1.5f;
        private const float CooldownDuration = 3.0f;

        private Stat.Values _passiveDistanceBonus;
        private bool _windowActive = false;
        /// <summary>
        /// Counted down in OnUpdate, and while it is above zero, dashes open no window. It is set
        /// only when a hit uses the window, so a window that expires unused leaves it at zero.
        /// </summary>
        private float _cooldownTimer = 0f;
        private Coroutine _windowCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // Built once and reused, so the same Stat.Values instance is attached in OnEquipped
            // and detached in OnUnequipped.
            _passiveDistanceBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.DashDistance, 0.25));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveDistanceBonus);
            _windowActive = false;
            _cooldownTimer = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveDistanceBonus);

            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "LegWu_Amp");
            }

            if (_windowCoroutine != null)
            {
                StopCoroutine(_windowCoroutine);
                _windowCoroutine = null;
            }
            _windowActive = false;
        }

        protected override void OnUpdate()
        {
            if (_cooldownTimer > 0f)
            {
                // Uses the global chronometer's delta when one exists and Unity's frame delta
                // otherwise. The timer can go slightly negative, which the > 0 checks treat as
                // ready.
                _cooldownTimer -= (Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime);
            }
        }

        private void HandleStartAction(global::Characters.Actions.Action action)
        {
            if (action == null || action.type != global::Characters.Actions.Action.Type.Dash)
            {
                return;
            }

            if (_cooldownTimer > 0f)
            {
                return;
            }

            // Stopping the old timer first keeps it from closing the new window early when a
            // second dash starts inside the first window.
            if (_windowCoroutine != null)
            {
                StopCoroutine(_windowCoroutine);
            }
            _windowActive = true;
            _windowCoroutine = StartCoroutine(CWindowTimer(DashWindowDuration));

            // 대시 시작 시 전용 버프 아이콘 표시
            IconSpriteSet sprites = IconLoader.GetSprites(Item_31_LegStrengthWu.Id);
            CustomBuffHud.ShowBuff(Owner, "LegWu_Amp", sprites.miniIcon, DashWindowDuration, 30);
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_windowActive)
            {
                // Example: a hit 0.8 s after the dash with multiplier 1.0 leaves at 1.3. Only this
                // first hit is boosted, because the window closes on the next line.
                damage.percentMultiplier *= 1.3;
                _windowActive = false;
                _cooldownTimer = CooldownDuration;

                // A stopped coroutine never reaches its own cleanup, so the icon is hidden here
                // instead.
                if (_windowCoroutine != null)
                {
                    StopCoroutine(_windowCoroutine);
                    _windowCoroutine = null;
                }

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "LegWu_Amp");
                }
            }
            return false;
        }

        private IEnumerator CWindowTimer(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            _windowActive = false;
            _windowCoroutine = null;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "LegWu_Amp");
            }
        }
    }
}
