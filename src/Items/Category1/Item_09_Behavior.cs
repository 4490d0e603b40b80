/*
 * Rewards alternating basic and skill hits with a stacking boost to all outgoing damage. After
 * each basic or skill hit lands, a hit of the other kind than the last adds a stack, up to four,
 * and refreshes a five-second timer on the HUD. Two hits in a row of the same kind reset
 * everything. Before damage, every hit of any type is multiplied by 1 + 0.06 per stack while the
 * timer runs.
 */
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public class Item_09_Behavior : ItemBehaviorBase
    {
        private const int MaxStacks = 4;
        private const float BuffDuration = 5.0f;
        private const double StackMultiplier = 0.06; // 6%

        /// <summary>
        /// A value of none means there was no previous hit, so the first basic or skill hit after a
        /// reset always differs and grants one stack.
        /// </summary>
        private Damage.MotionType _lastMotionType = Damage.MotionType.none;
        private int _stacks = 0;
        private float _buffTimer = 0f;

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
                CustomBuffHud.HideBuff(Owner, "Servomotor_Buff");
            }
            ResetCombo();
        }

        protected override void OnUpdate()
        {
            if (_buffTimer > 0f)
            {
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= dt;
                if (_buffTimer <= 0f)
                {
                    ResetCombo();
                }
            }
        }

        private void ResetCombo()
        {
            _lastMotionType = Damage.MotionType.none;
            _stacks = 0;
            _buffTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Servomotor_Buff");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Damage damage)
        {
            if (_stacks > 0 && _buffTimer > 0f)
            {
                damage.percentMultiplier *= 1.0 + (StackMultiplier * _stacks);
            }
            return false;
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            bool isBasic = gaveDamage.motionType == Damage.MotionType.basic;
            bool isSkill = gaveDamage.motionType == Damage.MotionType.skill;

            // Damage of other motion types is ignored and leaves the streak intact.
            if (!isBasic && !isSkill) return;

            Damage.MotionType current = isBasic ? Damage.MotionType.basic : Damage.MotionType.skill;

            if (_lastMotionType == current)
            {
                // 같은 종류의 공격을 연타하면 중첩 초기화
                ResetCombo();
                // The hit that caused the reset is not counted, so the next hit of either kind
                // starts again at one stack.
                return;
            }

            // 번갈아 공격 시 중첩 증가
            _lastMotionType = current;
            if (_stacks < MaxStacks)
            {
                // Example: basic, skill, basic gives three stacks and a multiplier of 1.18; a
                // fifth alternating hit stays at four stacks (1.24) and only refreshes the timer.
                _stacks++;
            }

            _buffTimer = BuffDuration;

            var sprites = IconLoader.GetSprites(Item_09_PerpetualServomotor.Id);
            CustomBuffHud.ShowBuff(Owner, "Servomotor_Buff", sprites.miniIcon, BuffDuration, _stacks);
        }
    }
}
