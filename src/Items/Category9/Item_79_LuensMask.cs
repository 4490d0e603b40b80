/*
 * Builds the two item records for id 79 and their behaviours. Both behaviours add a physical
 * attack bonus while equipped and may apply Wound to the target after a hit whose motion type is
 * Skill. The upgraded behaviour also listens to the owner status's bleed event. Each bleed the
 * owner causes stores a per-target expiry keyed by instance ID, and a ref-Damage handler raises
 * damage to targets whose expiry has not passed. OnUpdate prunes expired entries and hides the HUD
 * timer once none remain, and a map-load event clears the whole table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Characters;
using Characters.Gear;
using Characters.Gear.Synergy;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    public static class Item_79_LuensMask
    {
        public const int Id = 79;
        public const string BaseName = "GalvoNix_79_LuensMask";
        public const string UpgradedName = "GalvoNix_79_LuensMask_2";

        /// <summary>기본형</summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            CustomItemReference reference = new CustomItemReference();
            reference.name = BaseName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "뤼엔의 가면";
            reference.itemDescription = "물리공격력이 35% 증가합니다.\n스킬 적중 시 35% 확률로 적에게 상처를 부여합니다.";
            reference.itemLore = "볼 때마다 아파서 가리고 있어";
            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Prey;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();
            // The stat block is empty here, because the physical attack bonus is attached by the
            // behaviour.
            reference.extraComponents = new Type[] { typeof(Item_79_Behavior) };

            return reference;
        }

        /// <summary>강화형</summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);

            CustomItemReference reference = new CustomItemReference();
            reference.name = UpgradedName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "지령 탐닉";
            reference.itemDescription = "물리공격력이 75% 증가합니다.\n스킬 적중 시 70% 확률로 적에게 상처를 부여하며, 출혈이 발생할 때마다 5초간 해당 적에게 입히는 모든 피해가 25% 증폭됩니다.";
            reference.itemLore = "겉으로는 기꺼이 지령을 수행하는 듯 보이나, 그 이면에는 지령에 대한 원망 또한 엿보인다.\n그러나 모든 고통과 쾌락을 지령이라는 가면을 쓰고 행할 수 있었기에, 그 본망은 지령에 대한 감사함으로 귀결된다.";
            reference.rarity = Rarity.Unique;

            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Prey;

            reference.obtainable = false;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_79_Upgraded_Behavior) };

            return reference;
        }
    }

    /// <summary>
    /// One stat block (PercentPoint 0.35 physical attack) is built in Awake, attached on equip and
    /// detached on unequip. The behaviour also has one dealt-damage handler.
    /// </summary>
    public class Item_79_Behavior : ItemBehaviorBase
    {
        private const float WoundChance = 0.35f; // 35% 상처 확률

        private Stat.Values _passiveStat;

        protected override void Awake()
        {
            base.Awake();
            _passiveStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, 0.35)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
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
            }
        }

        /// <summary>
        /// Reacts to Skill hits only, the opposite of the basic-attack filter used by items 77 and
        /// 78.
        /// </summary>
        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 공격 피해의 Motion Type 스킬(Skill)인 경우만 체크
            if (gaveDamage.motionType != Damage.MotionType.Skill)
                return;
            
            // 대상 유효성 검사
            if (target == null || target.character == null
                || target.character.status == null)
                return;

            // A UnityEngine.Random.value below 0.35 applies Wound with the owner as source. Each
            // qualifying call rolls separately.
            if (UnityEngine.Random.value < WoundChance)
            {
                target.character.status.Apply(Owner, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Wound));
            }
        }
    }

    /// <summary>
    /// Keeps a dictionary from target instance ID to a Time.time expiry. An entry exists from a
    /// bleed until OnUpdate prunes it. A new bleed on the same target overwrites its expiry instead
    /// of adding a second entry.
    /// </summary>
    public class Item_79_Upgraded_Behavior : ItemBehaviorBase
    {
        private const float WoundChance = 0.70f; // 70% 상처 확률
        private const float BleedVulnerableDuration = 5f;
        private const double BleedDamageAmp = 1.25; // 25% 피해 증폭

        private Stat.Values _passiveStat;
        
        // instanceID를 키로 탐닉 타겟 추적
        private readonly Dictionary<int, float> _vulnerableTargets = new Dictionary<int, float>();

        protected override void Awake()
        {
            base.Awake();
            _passiveStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, 0.75)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
            // Cleared on equip so entries from an earlier equip period never carry over.
            _vulnerableTargets.Clear();
            
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
                
                if (Owner.status != null)
                {
                    // The bleed subscription is skipped when Owner.status is null at equip time,
                    // and OnUnequipped makes the same check before removing it.
                    Owner.status.onApplyBleed += HandleBleedApplied;
                }
            }
            
            // The map-load hook lives on the shared service singleton, not on the owner. It is
            // paired with the matching removal in OnUnequipped.
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
                if (Owner.status != null)
                {
                    Owner.status.onApplyBleed -= HandleBleedApplied;
                }
                
                // HUD 정리
                CustomBuffHud.HideBuff(Owner, "DirectiveIndulgence_Vulnerable");
            }
            
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }
            _vulnerableTargets.Clear();
        }

        private void HandleBleedApplied(Character attacker, Character target)
        {
            // Only bleeds with the owner as attacker and another, non-null character as target
            // create an entry.
            if (attacker != Owner || target == null || target == Owner) return;
            
            int targetId = target.GetInstanceID();
            // Example: a bleed at Time.time 12.0 stores 17.0, and a second bleed on the same
            // target at 15.0 overwrites it with 20.0.
            _vulnerableTargets[targetId] = Time.time + BleedVulnerableDuration;
            
            // UI 표시
            if (Owner != null)
            {
                var sprites = IconLoader.GetSprites(Item_79_LuensMask.Id, true);
                // Each bleed restarts one shared 5 s timer. The newest bleed always has the latest
                // expiry, so the timer ends together with the last entry.
                CustomBuffHud.ShowBuff(Owner, "DirectiveIndulgence_Vulnerable", sprites.miniIcon, BleedVulnerableDuration);
            }
        }
        
        /// <summary>
        /// Called on map load, and drops every stored instance ID together with the HUD timer.
        /// </summary>
        private void HandleMapLoaded()
        {
            // 맵 전환 등에 의한 초기화 및 UI 정리
            _vulnerableTargets.Clear();
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "DirectiveIndulgence_Vulnerable");
            }
        }

        /// <summary>
        /// Looks up the target's character by instance ID and checks the expiry itself, so an entry
        /// that has expired but is not yet pruned gives no bonus. A live entry raises the
        /// multiplier from 1.0 to 1.25 for any motion type.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // 출혈 탐닉 상태인 대상에게 입히는 피해 25% 증폭
            if (target != null && target.character != null)
            {
                int targetId = target.character.GetInstanceID();
                if (_vulnerableTargets.TryGetValue(targetId, out float expireTime))
                {
                    if (Time.time < expireTime)
                    {
                        damage.percentMultiplier *= BleedDamageAmp;
                    }
                }
            }
            return false;
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 스킬 피해에 대해서만 상처 확률 적용 (강화형)
            if (gaveDamage.motionType != Damage.MotionType.Skill)
                return;
            
            // 대상 유효성 검사
            if (target == null || target.character == null
                || target.character.status == null)
                return;

            // Uses the same Skill-only filter as the base behaviour, but with a 0.70 threshold for
            // Wound.
            if (UnityEngine.Random.value < WoundChance)
            {
                target.character.status.Apply(Owner, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Wound));
            }
        }
        protected override void OnUpdate()
        {
            // Skipped while the table is empty, so the HUD is hidden in the frame that prunes the
            // last entry rather than every frame.
            if (_vulnerableTargets.Count > 0)
            {
                float now = Time.time;
                bool hasActive = false;
                // Expired keys are collected first and removed after the loop, because removing
                // from a Dictionary while enumerating it throws InvalidOperationException. The
                // list is allocated only when something has expired.
                List<int> toRemove = null;
                
                foreach (var kvp in _vulnerableTargets)
                {
                    if (now >= kvp.Value)
                    {
                        if (toRemove == null) toRemove = new List<int>();
                        toRemove.Add(kvp.Key);
                    }
                    else
                    {
                        hasActive = true;
                    }
                }
                
                if (toRemove != null)
                {
                    for (int i = 0; i < toRemove.Count; i++)
                    {
                        _vulnerableTargets.Remove(toRemove[i]);
                    }
                }
                
                // 활성 버프가 없으면 HUD 숨김
                if (!hasActive && Owner != null)
                {
                    // Reached when every remaining entry expired this frame. For example, a single
                    // entry stored at 17.0 and checked at 17.02 is removed and the timer is
                    // hidden.
                    CustomBuffHud.HideBuff(Owner, "DirectiveIndulgence_Vulnerable");
                }
            }
        }
    }
}
