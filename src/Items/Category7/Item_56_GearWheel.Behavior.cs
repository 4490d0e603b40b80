/*
 * Stacks a physical and magic attack bonus each time a skill action starts, up to five stacks that
 * share one eight-second timer. The start-action handler raises the stack count, resets the timer
 * and rebuilds the stat bonus. OnUpdate counts down while any stacks exist, and RemoveBonus drops
 * every stack at once, either when the timer runs out or when the item is unequipped.
 */
using Characters;
using Characters.Actions;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    /// <summary>
    /// '톱니바퀴 태엽' 효과 Behavior
    /// </summary>
    public class Item_56_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 8.0f;
        private const int MaxStacks = 5;
        private const double AttackBonusPerStack = 0.12;

        /// <summary>
        /// The one bonus currently attached; it is replaced whole on each stack change rather than
        /// added to.
        /// </summary>
        private Stat.Values _currentBonus;

        private int _stacks = 0;
        private float _buffTimer = 0f;

        protected override void OnEquipped()
        {
            _stacks = 0;
            _buffTimer = 0f;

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

            RemoveBonus();
        }

        private void HandleStartAction(Action action)
        {
            if (action == null) return;

            // 스킬(Skill) 타입의 액션인지 확인
            if (action.type == Action.Type.Skill)
            {
                // 스택 증가 (최대 5스택) 및 지속시간 8초로 갱신
                _stacks = System.Math.Min(MaxStacks, _stacks + 1);
                // Every skill refreshes the single timer, so stacks never expire one at a time.
                _buffTimer = BuffDuration;

                // 스탯 갱신 및 HUD 버프 표시
                UpdateBonus();
                
                IconSpriteSet iconSprites = IconLoader.GetSprites(Item_56_GearWheel.Id, isUpgraded: false);
                // The HUD receives the 8-second duration and the stack count.
                CustomBuffHud.ShowBuff(Owner, "GearWheel_Buff", iconSprites.miniIcon, BuffDuration, _stacks);
            }
        }

        private void UpdateBonus()
        {
            // 기존 보너스 해제
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                // The old values are detached first so the stacks do not pile up as separate
                // bonuses.
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            // 새로운 보너스 부여 (스택 당 12%, 5스택 시 60%)
            if (_stacks > 0 && Owner != null && Owner.stat != null)
            {
                // Example: 3 stacks give 3 × 0.12 = 0.36 to both kinds; a sixth skill keeps 5
                // stacks at 0.60 and only refreshes the timer.
                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, _stacks * AttackBonusPerStack),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, _stacks * AttackBonusPerStack)
                );

                AttachStatBonus(_currentBonus);
            }
        }

        private void RemoveBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            _stacks = 0;
            _buffTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "GearWheel_Buff");
            }
        }

        protected override void OnUpdate()
        {
            // Skips the countdown when no stacks are held, so RemoveBonus is not called on every
            // frame.
            if (_stacks > 0)
            {
                // Uses the global chronometer's delta when present, otherwise Unity's frame delta.
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= deltaTime;

                // 버프 시간 경과 시 스택 및 보너스 즉시 제거
                if (_buffTimer <= 0f)
                {
                    RemoveBonus();
                }
            }
        }
    }
}
