/*
 * Keeps a permanent skill attack speed bonus while equipped and adds a movement speed bonus for
 * two seconds after each skill action starts. Both stat value sets are built once in Awake and
 * reused, so the same objects are attached and detached. The start-action handler attaches the
 * movement bonus and resets the timer. OnUpdate counts the timer down while the bonus is attached,
 * and RemoveMoveSpeedBuff clears it; unequipping also calls RemoveMoveSpeedBuff.
 */
using Characters;
using Characters.Actions;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    /// <summary>
    /// '오더메이드' 효과 Behavior
    /// </summary>
    public class Item_55_Behavior : ItemBehaviorBase
    {
        private const float SpeedBuffDuration = 2.0f;
        private const double PassiveCastSpeed = 0.25;
        private const double BuffMoveSpeed = 0.20;

        private Stat.Values _passiveStat;
        private Stat.Values _moveSpeedStat;
        
        private float _speedBuffTimer = 0f;
        /// <summary>
        /// Stops the same movement bonus from being attached twice when skills are cast back to
        /// back.
        /// </summary>
        private bool _moveSpeedAttached = false;

        protected override void Awake()
        {
            base.Awake();

            // 1. 스킬 시전 속도 25% 증가 스탯 정의 (영구 적용)
            _passiveStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.SkillAttackSpeed, PassiveCastSpeed)
            );

            // 2. 2초간 이동속도 20% 증가 스탯 정의 (버프 시간 동안만 적용)
            _moveSpeedStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MovementSpeed, BuffMoveSpeed)
            );
        }

        protected override void OnEquipped()
        {
            _speedBuffTimer = 0f;
            _moveSpeedAttached = false;

            // 스킬 스피드 영구 부여
            AttachStatBonus(_passiveStat);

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

            DetachStatBonus(_passiveStat);
            // Clears the movement bonus and its HUD entry if a buff was still running at unequip.
            RemoveMoveSpeedBuff();
        }

        private void HandleStartAction(Action action)
        {
            if (action == null) return;

            // 스킬(Skill) 타입의 액션인지 확인
            if (action.type == Action.Type.Skill)
            {
                // Casting again during the buff restarts the full two seconds instead of stacking
                // the bonus.
                _speedBuffTimer = SpeedBuffDuration;

                if (!_moveSpeedAttached && Owner != null && Owner.stat != null)
                {
                    AttachStatBonus(_moveSpeedStat);
                    _moveSpeedAttached = true;
                }

                IconSpriteSet iconSprites = IconLoader.GetSprites(Item_55_CustomMade.Id, isUpgraded: false);
                CustomBuffHud.ShowBuff(Owner, "CustomMade_Speed", iconSprites.miniIcon, SpeedBuffDuration, 0);
            }
        }

        private void RemoveMoveSpeedBuff()
        {
            _speedBuffTimer = 0f;
            if (_moveSpeedAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_moveSpeedStat);
                _moveSpeedAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "CustomMade_Speed");
            }
        }

        protected override void OnUpdate()
        {
            if (_moveSpeedAttached)
            {
                // Uses the global chronometer's delta when it exists, otherwise Unity's frame
                // delta.
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _speedBuffTimer -= deltaTime;
                // Example: with 2 seconds left and frames of 0.5 seconds, the fourth frame brings
                // the timer to 0 and removes the buff.
                if (_speedBuffTimer <= 0f)
                {
                    RemoveMoveSpeedBuff();
                }
            }
        }
    }
}
