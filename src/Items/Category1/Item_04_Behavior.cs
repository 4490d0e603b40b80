/*
 * Turns the owner's skills into a timed damage buff. Each frame it checks whether every skill on
 * the current weapon is off cooldown and, when they are, shows a ready marker on the HUD. Starting
 * a skill action while ready enters an empowered state. That state lasts until that same action
 * ends or five seconds pass, whichever comes first. While empowered, the damage hook raises
 * skill-motion damage by 30%. Ready and empowered never overlap: entering empowered clears ready,
 * and ready cannot be set again until empowered has ended.
 */
using System;
using Characters.Actions;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_04_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Set only by CheckAllSkillsCooldown and consumed by HandleStartAction; it mirrors whether
        /// the ready marker is currently shown.
        /// </summary>
        private bool _isSkillReadyState = false;
        private bool _empoweredSkillActive = false;
        /// <summary>
        /// The action that started the empowered state; HandleEndAction compares by reference, so
        /// only the end of this exact action ends the buff early.
        /// </summary>
        private Characters.Actions.Action _activeEmpoweredAction = null;
        private float _empoweredExpireTimer = 0f;

        protected override void OnEquipped()
        {
            // All state is cleared before subscribing, so a re-equip starts neither ready nor
            // empowered.
            _isSkillReadyState = false;
            _empoweredSkillActive = false;
            _activeEmpoweredAction = null;
            _empoweredExpireTimer = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onEndAction += HandleEndAction;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onEndAction -= HandleEndAction;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "NyxDivergence_Ready");
            }
            _isSkillReadyState = false;
            _empoweredSkillActive = false;
            _activeEmpoweredAction = null;
        }

        protected override void OnUpdate()
        {
            // Uses the game's global chronometer delta when one exists and falls back to Unity's
            // frame delta otherwise.
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
            
            if (_empoweredSkillActive)
            {
                _empoweredExpireTimer -= dt;
                if (_empoweredExpireTimer <= 0f)
                {
                    _empoweredSkillActive = false;
                    _activeEmpoweredAction = null;
                }
            }

            // 매 프레임 스킬들의 쿨다운 상태 확인
            CheckAllSkillsCooldown();
        }

        private void CheckAllSkillsCooldown()
        {
            if (Owner == null || Owner.playerComponents == null || Owner.playerComponents.inventory == null) return;

            var weapon = Owner.playerComponents.inventory.weapon?.current;
            // With no weapon or no skills the method returns without changing state, so a marker
            // that is already shown stays up.
            if (weapon == null || weapon.currentSkills == null || weapon.currentSkills.Count == 0) return;

            bool allReady = true;
            for (int i = 0; i < weapon.currentSkills.Count; i++)
            {
                var skillInfo = weapon.currentSkills[i];
                // Skills lacking an action or a cooldown are skipped and count as ready; the first
                // unusable cooldown ends the scan.
                if (skillInfo != null && skillInfo.action != null && skillInfo.action.cooldown != null)
                {
                    if (!skillInfo.action.cooldown.canUse)
                    {
                        allReady = false;
                        break;
                    }
                }
            }

            // Example: both skills usable and not empowered shows the marker once; a later frame
            // with one skill on cooldown hides it again.
            if (allReady && !_isSkillReadyState && !_empoweredSkillActive)
            {
                _isSkillReadyState = true;
                var sprites = IconLoader.GetSprites(Item_04_NyxDivergence.Id);
                CustomBuffHud.ShowBuff(Owner, "NyxDivergence_Ready", sprites.miniIcon, 0f);
            }
            else if (!allReady && _isSkillReadyState)
            {
                _isSkillReadyState = false;
                CustomBuffHud.HideBuff(Owner, "NyxDivergence_Ready");
            }
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null) return;

            if (action.type == Characters.Actions.Action.Type.Skill && _isSkillReadyState)
            {
                // 첫 번째 스킬 시전 시 강화상태 발동
                _isSkillReadyState = false;
                _empoweredSkillActive = true;
                _activeEmpoweredAction = action;
                _empoweredExpireTimer = 5f;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "NyxDivergence_Ready");
                }
            }
        }

        private void HandleEndAction(Characters.Actions.Action action)
        {
            if (_empoweredSkillActive && action == _activeEmpoweredAction)
            {
                _empoweredSkillActive = false;
                _activeEmpoweredAction = null;
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (_empoweredSkillActive && damage.motionType == Characters.Damage.MotionType.skill)
            {
                // Multiplies into whatever multiplier is already there, so 1.5 becomes 1.95.
                damage.percentMultiplier *= 1.30; // 스킬 피해 30% 증가
            }
            return false;
        }
    }
}
