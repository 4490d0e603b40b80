/*
 * Tracks a streak of hits on a single enemy and amplifies further damage to that enemy. After
 * damage lands, each basic hit on the tracked target counts toward five. Every fifth hit grants a
 * stack, up to two, and refreshes a four-second timer shown on the HUD. Before damage, hits on the
 * tracked target are multiplied by 1 + 0.15 per stack while the timer runs. Hitting a different
 * enemy or letting the timer expire resets everything.
 */
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_06_Behavior : ItemBehaviorBase
    {
        private const int HitsRequired = 5;
        private const int MaxStacks = 2;
        private const float BuffDuration = 4.0f;
        private const double DamagePerStack = 0.15; // 15%

        /// <summary>
        /// Zero stands for no tracked target; the first hit after a reset adopts whichever enemy it
        /// lands on.
        /// </summary>
        private int _currentTargetInstanceId = 0;
        private int _consecutiveBasicHits = 0;
        private int _stacks = 0;
        private float _buffRemainTimer = 0f;

        protected override void OnEquipped()
        {
            ResetCombo();
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "GrudgeLedger_Vengeance");
            }
            ResetCombo();
        }

        protected override void OnUpdate()
        {
            if (_buffRemainTimer > 0f)
            {
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffRemainTimer -= dt;
                // Expiry clears the target, the hit count and the stacks together, so a new streak
                // must start from zero.
                if (_buffRemainTimer <= 0f)
                {
                    // 만료 시 중첩 전체 초기화
                    ResetCombo();
                }
            }
        }

        private void ResetCombo()
        {
            _currentTargetInstanceId = 0;
            _consecutiveBasicHits = 0;
            _stacks = 0;
            _buffRemainTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "GrudgeLedger_Vengeance");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Damage damage)
        {
            // 지정된 적 대상이고 중첩이 있을 때 데미지 15%씩 증폭
            if (_stacks > 0 && target != null && target.character != null && target.character.GetInstanceID() == _currentTargetInstanceId)
            {
                if (_buffRemainTimer > 0f)
                {
                    // Example: two stacks give 1 + 0.15 × 2 = 1.30.
                    damage.percentMultiplier *= 1.0 + (DamagePerStack * _stacks);
                }
            }
            return false;
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            if (target == null || target.character == null) return;

            int targetId = target.character.GetInstanceID();

            // 대상이 바뀌면 기존 버프 초기화 후 새로운 대상의 콤보 시작
            if (_currentTargetInstanceId != 0 && _currentTargetInstanceId != targetId)
            {
                // ResetCombo zeroes the target id, so it is set again right after. If the hit that
                // switched targets is a basic hit, it counts as the first of the new streak.
                ResetCombo();
                _currentTargetInstanceId = targetId;
            }
            else if (_currentTargetInstanceId == 0)
            {
                _currentTargetInstanceId = targetId;
            }

            // 기본공격 적중 판정
            if (gaveDamage.motionType == Damage.MotionType.basic)
            {
                _consecutiveBasicHits++;

                if (_consecutiveBasicHits >= HitsRequired)
                {
                    // Leftover hits are discarded; at max stacks each further fifth hit only
                    // refreshes the timer and the HUD.
                    _consecutiveBasicHits = 0; // 5회 채웠으므로 카운터 리셋
                    if (_stacks < MaxStacks)
                    {
                        _stacks++;
                    }
                    
                    _buffRemainTimer = BuffDuration;

                    var sprites = IconLoader.GetSprites(Item_06_GrudgeLedger.Id);
                    CustomBuffHud.ShowBuff(Owner, "GrudgeLedger_Vengeance", sprites.miniIcon, BuffDuration, _stacks);
                }
            }
        }
    }
}
