/*
 * Turns an evade made during a dash into a reward: the owner's dash cooldowns are reset and a
 * critical-chance bonus of 0.35 is attached for 4 seconds, limited by a 4-second internal
 * cooldown. Create only builds the item reference. The behavior subscribes to the owner's evade
 * event on equip, and HandleOnEvade checks the internal cooldown and whether a dash action is
 * running. TriggerShadowEvade then starts the cooldown, refills the dash and restarts the buff
 * timer. _buffActive keeps the stat bonus attached at most once, and either the timer or
 * unequipping removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Characters;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using UnityEngine;
using CallaDex.Core;
using CustomItems;

namespace CallaDex.Items.Category4
{
    public static class Item_33_ShadowGat
    {
        public const int Id = 33;
        public const string ItemName = "GalvoNix_33_ShadowGat";

        public static CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id);

            CustomItemReference item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "그림자 삿갓",
                itemDescription = "대시 무적 시간 중에 적의 공격을 회피하면 대시 쿨타임이 즉시 초기화되고, 4초간 치명타 확률이 35% 증가합니다. (쿨타임: 4초)",
                itemLore = "그림자 속으로 가라앉길",
                rarity = Rarity.Unique, // 수동 지정
                prefabKeyword1 = (Inscription.Key)17,
                prefabKeyword2 = (Inscription.Key)30,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new global::Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_33_Behavior) }
            };

            return item;
        }
    }

    public class Item_33_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 4.0f;
        /// <summary>
        /// Equal to BuffDuration, so a new trigger becomes possible at about the time the previous
        /// buff runs out.
        /// </summary>
        private const float CooldownDuration = 4.0f;

        private Stat.Values _buffCritBonus;
        private bool _buffActive = false;
        private float _cooldownTimer = 0f;
        private Coroutine _buffCoroutine;

        protected override void Awake()
        {
            base.Awake();
            _buffCritBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.CriticalChance, 0.35));
        }

        protected override void OnEquipped()
        {
            _buffActive = false;
            // Starting at zero lets the first qualifying evade after equipping trigger at once.
            // The cooldown is cleared only here, not on unequip.
            _cooldownTimer = 0f;

            if (Owner != null)
            {
                Owner.onEvade += HandleOnEvade;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onEvade -= HandleOnEvade;
            }

            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
                _buffCoroutine = null;
            }
            DeactivateBuff();
        }

        protected override void OnUpdate()
        {
            if (_cooldownTimer > 0f)
            {
                _cooldownTimer -= (Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime);
            }
        }

        private void HandleOnEvade(ref Damage damage)
        {
            // 조건 1: 아이템 자체 쿨타임이 돌고 있지 않아야 함
            if (_cooldownTimer > 0f)
            {
                return;
            }

            // 조건 2: 현재 플레이어가 대시 액션(Action.Type.Dash) 중인지 확인
            if (Owner == null)
            {
                return;
            }

            // An evade counts only if at least one Dash-type action reports running at that
            // moment. Evades outside a dash leave the cooldown untouched.
            bool isDashing = false;
            if (Owner.actions != null)
            {
                foreach (global::Characters.Actions.Action action in Owner.actions)
                {
                    if (action != null && action.type == global::Characters.Actions.Action.Type.Dash && action.running)
                    {
                        isDashing = true;
                        break;
                    }
                }
            }

            if (isDashing)
            {
                TriggerShadowEvade();
            }
        }

        private void TriggerShadowEvade()
        {
            // 스킬 및 버프 발동
            _cooldownTimer = CooldownDuration;

            // 대시 쿨타임 즉시 초기화
            ResetDashCooldown();

            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
            }
            // The old timer is stopped before the new one starts, so a retrigger gives a full 4 s
            // from now instead of letting the earlier timer remove the bonus early.
            ActivateBuff();
            _buffCoroutine = StartCoroutine(CBuffTimer(BuffDuration));
        }

        private void ResetDashCooldown()
        {
            if (Owner == null || Owner.actions == null)
            {
                return;
            }

            foreach (global::Characters.Actions.Action action in Owner.actions)
            {
                if (action == null || action.type != global::Characters.Actions.Action.Type.Dash)
                {
                    continue;
                }

                // Dash actions without a cooldown or cooldown time object are skipped instead of
                // throwing.
                if (action.cooldown != null && action.cooldown.time != null)
                {
                    // 쿨다운 즉시 초기화 및 스택 충전
                    action.cooldown.time.ReduceCooldownPercent(1f);
                    // Setting stacks to maxStack makes every charge of a multi-charge dash
                    // available again, not only the one just used.
                    action.cooldown.time.stacks = action.cooldown.time.maxStack;
                }
            }
        }

        private void ActivateBuff()
        {
            // This guard keeps repeated triggers from attaching the 0.35 bonus more than once. The
            // icon call below still runs on every trigger and passes the full BuffDuration again.
            if (!_buffActive)
            {
                AttachStatBonus(_buffCritBonus);
                _buffActive = true;
            }

            // 전용 버프 아이콘 UI 표시
            IconSpriteSet sprites = IconLoader.GetSprites(Item_33_ShadowGat.Id);
            CustomBuffHud.ShowBuff(Owner, "ShadowGat_Crit", sprites.miniIcon, BuffDuration, 35);
        }

        private void DeactivateBuff()
        {
            // Leaves stats alone when the bonus is not attached, so both the timer and
            // OnUnequipped can call this without detaching twice.
            if (_buffActive)
            {
                DetachStatBonus(_buffCritBonus);
                _buffActive = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ShadowGat_Crit");
            }
        }

        private IEnumerator CBuffTimer(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            // Reached only when the wait completes. A stopped timer skips this, which is why
            // TriggerShadowEvade and OnUnequipped deal with the old coroutine themselves.
            DeactivateBuff();
            _buffCoroutine = null;
        }
    }
}
