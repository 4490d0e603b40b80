/*
 * Builds the two item records for id 78 and the behaviours that count basic-attack hits. Each
 * behaviour adds a fixed attack-speed bonus while equipped and listens to dealt-damage events.
 * Every Nth basic hit resets the counter, starts an internal cooldown during which hits are
 * ignored, and cuts the remaining time of each cooling skill on the current weapon by a share of
 * that time. CustomBuffHud shows the hit count or a timer, and OnUpdate clears a deadline and its
 * HUD entry once it passes. The upgraded behaviour also opens a timed window in which all damage
 * is raised.
 */
using System;
using UnityEngine;

using Characters;
using Characters.Gear;
using Characters.Gear.Synergy;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Weapons;
using GameResources;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    public static class Item_78_MasterOfBlackBeasts
    {
        public const int Id = 78;
        public const string BaseName = "GalvoNix_78_MasterOfBlackBeasts";
        public const string UpgradedName = "GalvoNix_78_MasterOfBlackBeasts_2";

        /// <summary>기본형</summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            CustomItemReference reference = new CustomItemReference();
            reference.name = BaseName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "모든 흑수의 주인";
            reference.itemDescription = "공격속도가 25% 증가합니다.\n"
                + "기본공격을 8회 적중시킬 때마다 쿨타임 중인 모든 스킬의 남은 쿨타임이 15% 감소합니다. (쿨타임: 3초)";
            reference.itemLore = "십이수에게 명한다";
            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Haste;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();
            // Attack speed is not in this stat block, because the behaviour attaches it at equip
            // time.
            reference.extraComponents = new Type[] { typeof(Item_78_Behavior) };

            return reference;
        }

        /// <summary>강화형</summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);

            CustomItemReference reference = new CustomItemReference();
            reference.name = UpgradedName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "흑수환염[黑獸丸染]";
            reference.itemDescription = "공격속도가 50% 증가합니다.\n"
                + "기본공격을 6회 적중시킬 때마다 쿨타임 중인 모든 스킬의 남은 쿨타임이 30% 감소하고, 4초간 모든 피해가 20% 증폭됩니다. (쿨타임: 2초)";
            reference.itemLore = "저 해충들을 도려내라";
            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Haste;
            reference.obtainable = false;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_78_Upgraded_Behavior) };

            return reference;
        }
    }

    /// <summary>
    /// The hit counter and the deadline belong to this component instance. Both are reset on equip
    /// and on unequip, so a re-equipped item starts counting from zero.
    /// </summary>
    public class Item_78_Behavior : ItemBehaviorBase
    {
        private const int RequiredHits = 8;
        private const float TriggerCooldown = 3f;          // 트리거 효과 쿨타임
        private const float CooldownReductionRatio = 0.15f; // 남은 시간의 15%

        private Stat.Values _passiveStat;
        private int _hitCount = 0;
        /// <summary>
        /// Holds a Time.time deadline. The value 0 means no trigger cooldown is running, which lets
        /// OnUpdate act only once per trigger.
        /// </summary>
        private float _internalCooldownUntil = 0f;

        protected override void Awake()
        {
            base.Awake();
            // Built once in Awake as a PercentPoint 0.25 attack-speed value. The same Stat.Values
            // instance is passed to both AttachStatBonus and DetachStatBonus.
            _passiveStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.BasicAttackSpeed, 0.25)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
            _hitCount = 0;
            _internalCooldownUntil = 0f;
            if (Owner != null)
            {
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);
            if (Owner != null)
            {
                Owner.onGaveDamage -= HandleOnGaveDamage;
                // Both HUD keys are hidden on unequip, so neither a count nor a cooldown timer
                // stays on screen after the item is removed.
                CustomBuffHud.HideBuff(Owner, "BlackBeasts_Hits");
                CustomBuffHud.HideBuff(Owner, "BlackBeasts_Cd");
            }
            _hitCount = 0;
            _internalCooldownUntil = 0f;
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // Skill hits and hits with other motion types neither count nor trigger.
            if (gaveDamage.motionType != Damage.MotionType.Basic)
                return;

            // 쿨타임 중이면 카운트하지 않음
            if (Time.time < _internalCooldownUntil)
                return;

            // Hits landing before the deadline are dropped, not stored. During the 3 s after a
            // trigger, basic hits earn no progress toward the next trigger.
            _hitCount++;

            // Example: hits one to seven only update the count display. The eighth hit resets the
            // count to 0, sets the deadline to now + 3 s and runs the reduction once.
            if (_hitCount >= RequiredHits)
            {
                _hitCount = 0;
                _internalCooldownUntil = Time.time + TriggerCooldown;

                // Example: a skill with 10 s remaining loses 1.5 s, leaving 8.5 s.
                ReduceAllSkillCooldowns(CooldownReductionRatio);
                // 발동 후 쿨타임 UI 표시
                var sprites = IconLoader.GetSprites(Item_78_MasterOfBlackBeasts.Id, false);
                // The count entry is hidden before the cooldown timer is shown, so only the timer
                // is visible after a trigger.
                CustomBuffHud.HideBuff(Owner, "BlackBeasts_Hits");
                CustomBuffHud.ShowBuff(Owner, "BlackBeasts_Cd", sprites.miniIcon, TriggerCooldown);
            }
            else
            {
                // 카운트 UI 표시
                var spritesHits = IconLoader.GetSprites(Item_78_MasterOfBlackBeasts.Id, false);
                // Passes 0 as the duration plus the current count, and refreshes the same HUD key
                // on each counted hit.
                CustomBuffHud.ShowBuff(Owner, "BlackBeasts_Hits", spritesHits.miniIcon, 0, _hitCount);
            }
        }
        /// <summary>
        /// Works only on the owner's current weapon. The null-conditional chain returns early when
        /// there is no player inventory or weapon. Skills whose cooldown time is not a
        /// Characters.Cooldowns.Time, or has nothing remaining, are skipped.
        /// </summary>
        private void ReduceAllSkillCooldowns(float percent)
        {
            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon == null || weapon.currentSkills == null) return;

            foreach (SkillInfo skill in weapon.currentSkills)
            {
                if (skill?.action?.cooldown?.time is Characters.Cooldowns.Time cdTime)
                {
                    if (cdTime.remainTime > 0)
                    {
                        // The cut is a share of what remains, not of the full cooldown, so a later
                        // trigger removes less time from the same skill.
                        cdTime.ReduceCooldown(cdTime.remainTime * percent);
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the cooldown deadline and hides its timer. The count display is not shown
        /// again here and reappears on the next counted hit.
        /// </summary>
        protected override void OnUpdate()
        {
            if (_internalCooldownUntil > 0 && Time.time >= _internalCooldownUntil)
            {
                _internalCooldownUntil = 0f;
                // 쿨타임 UI 제거
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "BlackBeasts_Cd");
                }
            }
        }
    }

    /// <summary>
    /// Uses the base counting logic with 6 hits, a 2 s trigger cooldown and a 30% cut. Each trigger
    /// also opens a 4 s damage window.
    /// </summary>
    public class Item_78_Upgraded_Behavior : ItemBehaviorBase
    {
        private const int RequiredHits = 6;
        private const float TriggerCooldown = 2f;          // 트리거 효과 쿨타임
        private const float CooldownReductionRatio = 0.30f; // 남은 시간의 30%
        private const float AmpDuration = 4f;              // 증폭 지속 시간 4초
        private const double DamageAmp = 1.20;             // 20% 증폭

        private Stat.Values _passiveStat;
        private int _hitCount = 0;
        private float _internalCooldownUntil = 0f;
        /// <summary>
        /// Time.time end of the damage window, where 0 marks the window as inactive for OnUpdate.
        /// </summary>
        private float _ampBuffUntil = 0f;

        protected override void Awake()
        {
            base.Awake();
            _passiveStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.BasicAttackSpeed, 0.5)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
            _hitCount = 0;
            _internalCooldownUntil = 0f;
            _ampBuffUntil = 0f;
            if (Owner != null)
            {
                // Only this behaviour needs the ref-Damage hook, which it uses for the window
                // bonus.
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "BlackBeastsUpgraded_Hits");
                CustomBuffHud.HideBuff(Owner, "BlackBeastsUpgraded_Amp");
            }
            _hitCount = 0;
            _internalCooldownUntil = 0f;
            _ampBuffUntil = 0f;
        }

        /// <summary>
        /// Checks only the clock, not the motion type or the target. Every hit inside the window,
        /// skills included, has its multiplier raised, for example from 1.0 to 1.2.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // 증폭 버프 활성화 시 피해량 증가
            if (Time.time < _ampBuffUntil)
            {
                damage.percentMultiplier *= DamageAmp;
            }
            return false;
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            if (gaveDamage.motionType != Damage.MotionType.Basic)
                return;

            // 트리거 쿨타임 중이면 카운트하지 않음
            if (Time.time < _internalCooldownUntil)
                return;

            _hitCount++;

            if (_hitCount >= RequiredHits)
            {
                _hitCount = 0;
                // The 2 s trigger cooldown is shorter than the 4 s window, so counting resumes
                // while the window is still open. A trigger inside the window moves its end to now
                // + 4 s instead of stacking the multiplier.
                _internalCooldownUntil = Time.time + TriggerCooldown;
                _ampBuffUntil = Time.time + AmpDuration;

                ReduceAllSkillCooldowns(CooldownReductionRatio);

                var sprites = IconLoader.GetSprites(Item_78_MasterOfBlackBeasts.Id, true);
                CustomBuffHud.HideBuff(Owner, "BlackBeastsUpgraded_Hits");
                // After the count entry is hidden, only the window timer is shown, using the
                // upgraded icon set.
                CustomBuffHud.ShowBuff(Owner, "BlackBeastsUpgraded_Amp", sprites.miniIcon, AmpDuration);
            }
            else
            {
                // 카운트 UI 표시
                if (Time.time >= _ampBuffUntil)
                {
                    // While the window is open, hits still count but the count display stays
                    // hidden. OnUpdate shows it again when the window ends.
                    var sprites = IconLoader.GetSprites(Item_78_MasterOfBlackBeasts.Id, true);
                    CustomBuffHud.ShowBuff(Owner, "BlackBeastsUpgraded_Hits", sprites.miniIcon, 0, _hitCount);
                }
            }
        }

        private void ReduceAllSkillCooldowns(float percent)
        {
            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon == null || weapon.currentSkills == null) return;

            foreach (SkillInfo skill in weapon.currentSkills)
            {
                if (skill?.action?.cooldown?.time is Characters.Cooldowns.Time cdTime)
                {
                    if (cdTime.remainTime > 0)
                    {
                        cdTime.ReduceCooldown(cdTime.remainTime * percent);
                    }
                }
            }
        }

        protected override void OnUpdate()
        {
            // 증폭 버프 지속 시간 체크
            if (_ampBuffUntil > 0 && Time.time >= _ampBuffUntil)
            {
                // Resetting to 0 makes this branch run once per window.
                _ampBuffUntil = 0f;
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "BlackBeastsUpgraded_Amp");
                    
                    // 버프 종료 후 쌓인 카운트가 있다면 카운트 UI 다시 표시
                    if (_hitCount > 0)
                    {
                        // Hits counted during the window are shown again with their current total.
                        // If none were counted, nothing appears until the next counted hit.
                        var sprites = IconLoader.GetSprites(Item_78_MasterOfBlackBeasts.Id, true);
                        CustomBuffHud.ShowBuff(Owner, "BlackBeastsUpgraded_Hits", sprites.miniIcon, 0, _hitCount);
                    }
                }
            }
        }
    }
}
