/*
 * Defines a unique item that rewards using two different skills within three seconds of each
 * other. The behavior watches action starts and remembers the last skill slot and its time. When a
 * different slot follows inside the window and the five-second internal cooldown has passed, it
 * refunds 30% of that skill's full cooldown, opens a three-second damage window and shows a HUD
 * buff. A damage hook registered alongside reads the shared amplified fields and multiplies skill
 * hits while the window lasts. Equip and unequip reset the combo state.
 */
using Characters;
using Characters.Actions;
using Characters.Gear.Weapons;
using UnityEngine;
using CallaDex.Core;
using CustomItems;
using Characters.Gear.Synergy.Inscriptions;
using System;
namespace CallaDex.Items.Category7
{
    public static class Item_59_DuelManual3
    {
        public const int Id = 59;
        public const string ItemName = "GalvoNix_59_DuelManual3";

        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "\ub4c0\uc5d8\uad50\ubcf8 3\uad8c",
                // 스킬 2개를 연속으로 쓸 경우 2번째 스킬에 뎀지 증폭 30% (3초 유지), 2번째 스킬 쿨타임 -30% (쿨타임 짧음, 5초 재사용)
                itemDescription = "3초 이내에 서로 다른 스킬을 연속으로 사용하면, 두 번째 스킬의 데미지가 30% 증폭되고 해당 스킬의 쿨타임 30%를 즉시 반환받습니다. (쿨타임: 5초)",
                itemLore = "회피 인격 고트 에깊",

                rarity = Rarity.Unique,
                prefabKeyword1 = Inscription.Key.Cyclops,
                prefabKeyword2 = Inscription.Key.Epilogue,
                obtainable = true,
                needUnlock = false,

                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                stats = new Characters.Stat.Values(),

                // 행동 컴포넌트 연결
                extraComponents = new Type[] { typeof(Item_59_Behavior) }
            };
        }
    }

    public class Item_59_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Time.time after which a combo may fire again; a combo sets it five seconds ahead.
        /// </summary>
        private float _nextAvailableTime = 0f;

        /// <summary>
        /// A start far in the past, so no stale time can fall inside the window.
        /// </summary>
        private float _lastSkillTime = -100f;
        /// <summary>
        /// -1 means no first skill is waiting; the combo check requires a real index.
        /// </summary>
        private int _lastSkillIndex = -1;

        private const float ComboWindow = 3.0f;
        private const float InternalCooldown = 5.0f;
        private const double DamageAmp = 1.30;
        private const float CooldownRefundPercent = 0.3f;

        // 효과 적용 중인 스킬 정보
        private Characters.Actions.Action _amplifiedAction = null;
        /// <summary>
        /// The damage hook amplifies skill hits until Time.time passes this value, which is
        /// activation time plus ComboWindow.
        /// </summary>
        private float _amplifiedExpire = 0f;

        /// <summary>
        /// Clears every field so a combo or window from an earlier equip cannot carry over.
        /// </summary>
        protected override void OnEquipped()
        {
            _lastSkillIndex = -1;
            _lastSkillTime = -100f;
            _nextAvailableTime = 0f;
            _amplifiedAction = null;
            _amplifiedExpire = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;

                // 데미지 후킹 계산기에 추가
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;

                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "DuelManual3_Buff");
            }

            _lastSkillIndex = -1;
            _amplifiedAction = null;
        }

        /// <summary>
        /// Each skill start either completes a pending combo or becomes the first half of a new
        /// one.
        /// </summary>
        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;

            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon == null || weapon.currentSkills == null) return;

            int currentIndex = -1;
            // Scans every skill slot, not only two, so any pair of different slots can combo.
            for (int i = 0; i < weapon.currentSkills.Count; i++)
            {
                // SkillInfo에서 실제 Action이 매칭되는지 확인
                if (weapon.currentSkills[i] != null && weapon.currentSkills[i].action == action)
                {
                    currentIndex = i;
                    break;
                }
            }
            if (currentIndex == -1) return;

            // Example: slot 0 at t=10 and slot 1 at t=12.5 gives different indices and 2.5 <= 3,
            // so it fires if t >= the gate, and the gate moves to 17.5. Slot 0 used again at t=12
            // only restarts the pair from t=12.
            float now = Time.time;

            // 연속 발동 체크
            if (_lastSkillIndex != -1 &&
                currentIndex != _lastSkillIndex &&
                (now - _lastSkillTime <= ComboWindow) &&
                now >= _nextAvailableTime) // ICD 체크 추가
            {
                // 발동
                _nextAvailableTime = now + InternalCooldown;

                // 쿨타임 30% 즉시 반환
                if (action.cooldown?.time != null)
                {
                    // The refund is taken from cooldownTime, the full cooldown, not the time
                    // remaining: a 10 s skill gets 3 s back.
                    action.cooldown.time.ReduceCooldown(action.cooldown.time.cooldownTime * CooldownRefundPercent);
                }

                // The damage hook checks only that this field is set and the window is open, so
                // any skill hit in those three seconds is multiplied, not just this skill's.
                _amplifiedAction = action;
                _amplifiedExpire = now + ComboWindow;

                var sprite = IconLoader.GetSprites(Item_59_DuelManual3.Id);
                CustomBuffHud.ShowBuff(Owner, "DuelManual3_Buff", sprite.miniIcon, ComboWindow);

                // Clears the pending skill so the second skill cannot also serve as the first half
                // of the next combo.
                _lastSkillIndex = -1;
                _lastSkillTime = -100f;
            }
            else
            {
                // A skill that doesn't complete a combo, including one blocked only by the
                // internal cooldown, becomes the new first half.
                _lastSkillIndex = currentIndex;
                _lastSkillTime = now;
            }
        }

        /// <summary>
        /// Skill hits get ×1.30 while the window is open; for example 1.0 becomes 1.3. It returns
        /// false in every case.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (damage.motionType == Damage.MotionType.Skill)
            {
                if (_amplifiedAction != null && Time.time <= _amplifiedExpire)
                {
                    damage.percentMultiplier *= DamageAmp;
                }
            }
            return false;
        }
    }
}
