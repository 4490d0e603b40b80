/*
 * Defines a unique item that charges up each of the weapon's first two skills while they sit ready
 * and unused. OnUpdate adds frame time to a per-slot timer while the skill can be used. The slot
 * becomes overcharged at four seconds and is cleared once the skill can't be used. When an
 * overcharged skill starts, HandleStartAction spends the charge, opens a three-second damage
 * window read by the damage hook, and starts a four-second attack-speed bonus that OnUpdate counts
 * down and removes. A HUD icon shows how many slots are overcharged.
 */
using CustomItems;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;
using Characters.Stat;
using Characters;
using UnityEngine;
using System;
namespace CallaDex.Items.Category7
{
    public static class Item_60_SpecialContract
    {
        public const int Id = 60;
        public const string ItemName = "GalvoNix_60_SpecialContract";

        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "\ud2b9\ubcc4 \uacc4\uc57d",
                itemDescription = "스킬의 쿨타임이 완료된 상태로 4초 동안 사용하지 않으면 해당 스킬이 '과충전'되어, 다음 사용 시 데미지가 45% 증폭되고 4초간 공격속도가 40% 증가합니다.",
                itemLore = "딜이 모자라다면 이 에깊을",

                rarity = Rarity.Unique,
                prefabKeyword1 = Inscription.Key.Epilogue,
                prefabKeyword2 = Inscription.Key.Sensory,
                obtainable = true,
                needUnlock = false,

                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                stats = new Values(),

                extraComponents = new Type[] { typeof(Item_60_Behavior) }
            };
        }
    }

    public class Item_60_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Indexed by skill slot 0 or 1: seconds each slot has stayed usable without being used.
        /// </summary>
        private readonly float[] _readyTimers = new float[2];
        /// <summary>
        /// Per-slot flag; once set, the timer stops growing until the charge is spent or cleared.
        /// </summary>
        private readonly bool[] _isOvercharged = new bool[2];

        // 공속 버프 관련
        private Values _attackSpeedStat;
        /// <summary>
        /// Seconds left on the attack-speed bonus; counted down only while _attackSpeedAttached is
        /// true.
        /// </summary>
        private float _attackSpeedBuffTimer = 0f;
        /// <summary>
        /// Prevents the same Values instance from being attached twice when a second overcharge
        /// fires during the bonus; a repeat trigger only refreshes the timer.
        /// </summary>
        private bool _attackSpeedAttached = false;
        private const float OverchargeThreshold = 4.0f;
        private const double DamageAmp = 1.45;
        private const float AttackSpeedBuffDuration = 4.0f;
        /// <summary>
        /// Added to BasicAttackSpeed as a PercentPoint value.
        /// </summary>
        private const double AttackSpeedBonus = 0.40; // 40% 증가

        // 효과 적용 중인 스킬 정보
        private Characters.Actions.Action _activeAmplifiedAction = null;
        /// <summary>
        /// The damage hook multiplies skill hits while Time.time is at or below this value.
        /// </summary>
        private float _amplifiedExpire = 0f;

        protected override void Awake()
        {
            // Runs base setup first, then builds the attack-speed bundle once, so the same
            // instance is attached and detached.
            base.Awake();
            _attackSpeedStat = new Values(
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, AttackSpeedBonus)
            );
        }

        protected override void OnEquipped()
        {
            // Clears charges and buff state so nothing from a previous equip carries over.
            ResetOvercharge();
            _attackSpeedBuffTimer = 0f;
            _attackSpeedAttached = false;
            _activeAmplifiedAction = null;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "SpecialContract_Overcharged");
                CustomBuffHud.HideBuff(Owner, "SpecialContract_AtkSpeed");
            }

            // Detaches the stat if it is still attached, then clears the charges so the next equip
            // starts from zero.
            RemoveAttackSpeedBuff();
            ResetOvercharge();
            _activeAmplifiedAction = null;
        }

        /// <summary>
        /// Resets both slots; the arrays always hold exactly two entries.
        /// </summary>
        private void ResetOvercharge()
        {
            _readyTimers[0] = 0f; _readyTimers[1] = 0f;
            _isOvercharged[0] = false; _isOvercharged[1] = false;
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;

            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon == null || weapon.currentSkills == null) return;

            int usedIndex = -1;
            // Stops at two because the arrays have two entries; a third skill leaves usedIndex at
            // -1 and is ignored.
            for (int i = 0; i < weapon.currentSkills.Count && i < 2; i++)
            {
                if (weapon.currentSkills[i] != null && weapon.currentSkills[i].action == action)
                {
                    usedIndex = i;
                    break;
                }
            }

            if (usedIndex == -1) return;

            // 과충전 발동 체크
            if (_isOvercharged[usedIndex])
            {
                // Spending the charge clears its timer too, so the slot needs another full four
                // seconds of readiness.
                _isOvercharged[usedIndex] = false;
                _readyTimers[usedIndex] = 0f;

                _activeAmplifiedAction = action;
                // This literal 3-second damage window is separate from AttackSpeedBuffDuration, so
                // the damage window ends a second before the attack-speed bonus.
                _amplifiedExpire = Time.time + 3.0f;

                // 공속 버프 발동
                ApplyAttackSpeedBuff();
            }
            else
            {
                // Using an uncharged skill restarts its readiness count from zero.
                _readyTimers[usedIndex] = 0f;
            }

            // Runs in both branches because the overcharged count may have dropped.
            UpdateOverchargeHud();
        }

        // 공속 버프 적용 및 해제
        private void ApplyAttackSpeedBuff()
        {
            // Always refreshes to the full four seconds, even when the bonus is already active.
            _attackSpeedBuffTimer = AttackSpeedBuffDuration;

            // Attaches only if it is not attached yet and the owner has a stat object; otherwise
            // only the timer and icon are refreshed.
            if (!_attackSpeedAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_attackSpeedStat);
                _attackSpeedAttached = true;
            }

            var sprite = IconLoader.GetSprites(Item_60_SpecialContract.Id);
            CustomBuffHud.ShowBuff(Owner, "SpecialContract_AtkSpeed", sprite.miniIcon, AttackSpeedBuffDuration);
        }

        // 공속 버프 해제
        private void RemoveAttackSpeedBuff()
        {
            // Zeroes the timer first so a later ApplyAttackSpeedBuff starts from a clean state.
            _attackSpeedBuffTimer = 0f;
            if (_attackSpeedAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_attackSpeedStat);
                _attackSpeedAttached = false;
            }
            if (Owner != null) CustomBuffHud.HideBuff(Owner, "SpecialContract_AtkSpeed");
        }

        /// <summary>
        /// Skill hits get ×1.45 during the window; for example 1.0 becomes 1.45. It returns false
        /// in every case.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (damage.motionType == Damage.MotionType.Skill)
            {
                // 데미지 증폭 효과 발동
                if (_activeAmplifiedAction != null && Time.time <= _amplifiedExpire)
                {
                    damage.percentMultiplier *= DamageAmp;
                }
            }
            return false;
        }

        private void UpdateOverchargeHud()
        {
            if (Owner == null) return;

            // Count ranges from 0 to 2 and is passed to ShowBuff as an extra argument; with both
            // slots charged it passes 2.
            int count = (_isOvercharged[0] ? 1 : 0) + (_isOvercharged[1] ? 1 : 0);
            if (count > 0)
            {
                var sprite = IconLoader.GetSprites(Item_60_SpecialContract.Id);
                CustomBuffHud.ShowBuff(Owner, "SpecialContract_Overcharged", sprite.miniIcon, 0f, count);
            }
            else
            {
                CustomBuffHud.HideBuff(Owner, "SpecialContract_Overcharged");
            }
        }

        protected override void OnUpdate()
        {
            // Falls back to Time.deltaTime when Chronometer.global is absent. The damage window
            // uses Time.time, not this delta.
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;

            // 공속 버프 타이머 차감
            if (_attackSpeedAttached)
            {
                // Example: from 4.0 with 0.016 s frames, it takes 250 frames to reach 0 and remove
                // the bonus.
                _attackSpeedBuffTimer -= dt;
                if (_attackSpeedBuffTimer <= 0f)
                {
                    RemoveAttackSpeedBuff();
                }
            }

            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon != null && weapon.currentSkills != null)
            {
                bool changed = false;
                // Like HandleStartAction, this looks only at slots 0 and 1 to stay within the
                // arrays.
                for (int i = 0; i < weapon.currentSkills.Count && i < 2; i++)
                {
                    var skillInfo = weapon.currentSkills[i];
                    // canUse stands for readiness here; only a usable skill builds toward
                    // overcharge.
                    if (skillInfo?.action?.cooldown != null && skillInfo.action.cooldown.canUse)
                    {
                        if (!_isOvercharged[i])
                        {
                            // At about 0.0167 s per frame, 240 ready frames bring the timer to 4.0
                            // and set the flag; after that the timer stops growing.
                            _readyTimers[i] += dt;
                            if (_readyTimers[i] >= OverchargeThreshold)
                            {
                                _isOvercharged[i] = true;
                                changed = true;
                            }
                        }
                    }
                    else
                    {
                        // The HUD is marked for update only when there was something to clear, so
                        // it isn't refreshed every frame a skill is cooling down.
                        if (_isOvercharged[i] || _readyTimers[i] > 0f)
                        {
                            _isOvercharged[i] = false;
                            _readyTimers[i] = 0f;
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    UpdateOverchargeHud();
                }
            }
        }
    }
}
