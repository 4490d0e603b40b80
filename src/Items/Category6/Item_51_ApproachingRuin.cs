/*
 * Defines an item that amplifies its owner's damage against a target after a crowd-control or
 * ailment attempt meets that target's immunity. A Harmony prefix on CharacterStatus.Apply detects
 * a target that is unstoppable and locked for the attempted kind. It passes the attacker and the
 * target's status to a static lookup keyed by the owner's instance ID. The matching behavior
 * records an expiry five seconds ahead for that target. Its damage hook multiplies
 * percentMultiplier by 1.25 until that expiry passes.
 */
using System;
using System.Collections.Generic;
using Characters;
using GameResources;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    /// <summary>
    /// 다가오는 파탄 - Rarity 2 - Category F
    /// </summary>
    public static class Item_51_ApproachingRuin
    {
        public const int Id = 51;
        public const string ItemName = "GalvoNix_51_ApproachingRuin";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            var reference = new CustomItemReference();
            reference.name = ItemName;
            // A new GUID is generated on each Create call, so each call yields a reference with a
            // different guid.
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "다가오는 파탄";
            reference.itemDescription = "빙결 또는 기절에 면역(저지불가 등)인 적에게 해당 상태이상 부여를 시도할 경우, 대신 5초간 그 적에게 입히는 모든 피해가 25% 증폭됩니다.\n(중첩 불가)";
            reference.itemLore = "폭풍과 함께 사라져라!";
            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.player_damage_boost;
            reference.prefabKeyword2 = Inscription.Key.skill_frost_boost;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            // The stat block stays empty; the item's effect comes entirely from the behavior
            // component listed below.
            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_51_Behavior) };

            return reference;
        }
    }

    public class Item_51_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Shared by every instance: maps an owner's instance ID to the behavior it equipped, so
        /// the static patch path can reach per-instance state. A second copy equipped on the same
        /// owner overwrites the entry, and only unequipping the copy it points at removes it.
        /// </summary>
        private static readonly Dictionary<int, Item_51_Behavior> _instancesByOwner = new Dictionary<int, Item_51_Behavior>();
        private const float VulnerableDuration = 5f;

        // 타겟 상태 인스턴스 ID -> 취약 만료 시간
        private readonly Dictionary<int, float> _vulnerableTargets = new Dictionary<int, float>();

        /// <summary>
        /// CharacterStatus.Apply 호출 시도 시 Harmony Prefix에서 호출됨
        /// 목표가 면역 상태일 때 해당 인스턴스를 찾아 취약 상태를 부여함
        /// </summary>
        public static void NotifyImmuneStatusAttempt(Character attacker, Characters.CharacterStatus targetStatus)
        {
            if (attacker == null || targetStatus == null) return;
            
            int attackerId = attacker.GetInstanceID();
            if (_instancesByOwner.TryGetValue(attackerId, out Item_51_Behavior instance) && instance != null)
            {
                // The key is the status component's ID, the same key HandleOnGiveDamage derives
                // from target.character.status, so the two lookups must use the same object.
                int targetInstanceId = targetStatus.GetInstanceID();
                instance.MarkVulnerable(targetInstanceId);
            }
        }

        protected override void OnEquipped()
        {
            // 맵 이동 시 버프 초기화
            _vulnerableTargets.Clear();

            if (Owner != null)
            {
                _instancesByOwner[Owner.GetInstanceID()] = this;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                if (_instancesByOwner.TryGetValue(Owner.GetInstanceID(), out var registered) && registered == this)
                {
                    _instancesByOwner.Remove(Owner.GetInstanceID());
                }
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
            }

            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            _vulnerableTargets.Clear();
        }

        private void HandleMapLoaded()
        {
            _vulnerableTargets.Clear();
        }

        private void MarkVulnerable(int targetId)
        {
            // Example: a mark set at time 10.0 expires at 15.0; another immune attempt at 12.0
            // moves it to 17.0, so repeated attempts lengthen the window instead of stacking the
            // bonus.
            float expireTime = UnityEngine.Time.time + VulnerableDuration;

            // 이미 취약 상태면 시간 갱신
            if (_vulnerableTargets.TryGetValue(targetId, out float currentExpire))
            {
                if (expireTime > currentExpire)
                {
                    _vulnerableTargets[targetId] = expireTime;
                }
            }
            else
            {
                _vulnerableTargets[targetId] = expireTime;
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // Returns false on every path; the effect is carried only through the ref damage.
            if (target?.character == null || target.character.status == null) return false;

            int targetId = target.character.status.GetInstanceID();
            if (_vulnerableTargets.TryGetValue(targetId, out float expireTime))
            {
                // Example: a percentMultiplier of 1.0 becomes 1.25 on each hit before expiry, once
                // per hit no matter how many attempts marked the target.
                if (UnityEngine.Time.time < expireTime)
                {
                    // 피해 25% 증폭
                    damage.percentMultiplier *= 1.25;
                }
                else
                {
                    // Expired marks are only purged here, when the owner hits that target again,
                    // or by the clears on equip, unequip and map load.
                    _vulnerableTargets.Remove(targetId);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// 면역 상태 체크를 Prefix로 가로채기
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Characters.CharacterStatus), nameof(Characters.CharacterStatus.Apply))]
    public static class CharacterStatus_Apply_Patch
    {
        /// <summary>
        /// A void prefix does not skip the original method, so Apply still runs afterwards; this
        /// patch only observes the attempt.
        /// </summary>
        [HarmonyLib.HarmonyPrefix]
        public static void Prefix(Characters.CharacterStatus __instance, Characters.Character attacker, Characters.CharacterStatus.ApplyInfo applyInfo)
        {
            if (attacker == null || applyInfo == null || __instance == null) return;

            // 종류가 Crowd_Control 또는 StatusAilment인 경우만 필터링
            if (applyInfo.kind != Characters.CharacterStatus.Kind.Crowd_Control
                && applyInfo.kind != Characters.CharacterStatus.Kind.StatusAilment) return;

            // 대상이 완벽한 면역(Unstoppable) 상태에서 해당 종류의 면역 상태일 때 감지
            bool isTargetImmune = __instance.unstoppable != null 
                && __instance.unstoppable.value 
                && __instance.isLockStatus(applyInfo.kind);

            // All three conditions must hold: unstoppable exists, its value is true, and
            // isLockStatus is true for the attempted kind.
            if (isTargetImmune)
            {
                Item_51_Behavior.NotifyImmuneStatusAttempt(attacker, __instance);
            }
        }
    }
}
