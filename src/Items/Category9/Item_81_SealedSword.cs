/*
 * Defines two legendary items that share id 81 and their behaviors, both driven by status-effect
 * events on the owner's status component. The base behavior keeps a flat magic attack bonus. On
 * each ailment the owner inflicts on another character, it raises a stack count up to four,
 * rebuilds a single attached physical and magic attack bonus, and resets a shared expiry time. The
 * upgraded behavior keeps a larger magic bonus, multiplies outgoing damage by the stack count, and
 * attaches a skill cooldown speed bonus while stacks last. In both, OnUpdate clears every stack at
 * once when the expiry passes.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Player;
using Characters.Gear.Synergy;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    /// <summary>
    /// 81. 봉인된 검 (기본 템): 마법공격력 45% 증가. 상태이상 부여 시 6초간 물리 및 마법공격력 15% 증가 (최대 60%).
    /// </summary>
    public static class Item_81_SealedSword
    {
        public const int Id = 81;
        public const string BaseName = "GalvoNix_81_SealedSword";
        public const string UpgradedName = "GalvoNix_81_SealedSword_2";

        /// <summary>
        /// Builds the obtainable base form with the non-upgraded icon set and a random GUID per
        /// call.
        /// </summary>
        public static CustomItems.CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var reference = new CustomItems.CustomItemReference();
            reference.name = BaseName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "봉인된 검";
            reference.itemDescription = "마법공격력이 45% 증가합니다.\n적에게 상태이상을 부여할 때마다 6초간 물리 및 마법공격력이 15% 증가합니다. (최대 4중첩, 60% 증가)";
            reference.itemLore = "우애 좋은 세 남매는 유적 깊은 곳으로 향했다";

            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.masterpiece;
            reference.prefabKeyword2 = Inscription.Key.megalith;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            // No flat stats on the reference; the magic attack bonus is attached by the behavior
            // at equip time.
            reference.stats = new Characters.Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_81_Behavior) };

            return reference;
        }

        /// <summary>
        /// Upgraded form: upgraded icon set, not obtainable, and Item_81_Upgraded_Behavior as its
        /// component.
        /// </summary>
        public static CustomItems.CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);

            var reference = new CustomItems.CustomItemReference();
            reference.name = UpgradedName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "레바테인";
            reference.itemDescription = "마법공격력이 90% 증가합니다.\n적에게 상태이상을 부여할 때마다 8초간 모든 피해가 8% 증폭되고(최대 4중첩, 32% 증폭), 스킬 쿨다운 속도가 40% 증가합니다.";
            reference.itemLore = "이 전설의 검은 내 것이니까";

            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.masterpiece;
            reference.prefabKeyword2 = Inscription.Key.megalith;
            reference.obtainable = false; // 업그레이드 전용
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Characters.Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_81_Upgraded_Behavior) };

            return reference;
        }
    }

    public class Item_81_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Active stacks, from 0 to MaxStacks; all stacks share one expiry time instead of timing
        /// out separately.
        /// </summary>
        private int _stackCount = 0;
        private const int MaxStacks = 4;
        private const float BuffDuration = 6f;
        private const double StatBonusPerStack = 0.15; // 15% stat bonus per stack

        /// <summary>
        /// Always-on 45% magic attack bonus, attached for as long as the item is equipped.
        /// </summary>
        private Characters.Stat.Values _passiveStat;
        /// <summary>
        /// The single stack bonus currently attached, or null when none is; it is replaced
        /// wholesale on each new stack.
        /// </summary>
        private Characters.Stat.Values _stackStatBonus;
        /// <summary>
        /// Time.time at which every stack expires together.
        /// </summary>
        private float _expireTime = 0f;

        protected override void Awake()
        {
            base.Awake();
            // Created once and reused, so OnUnequipped detaches the same instance that OnEquipped
            // attached.
            _passiveStat = new Characters.Stat.Values(new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.45));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
            _stackCount = 0;
            _expireTime = 0f;
            // Cleared without detaching, which relies on OnUnequipped having already removed any
            // earlier stack bonus.
            _stackStatBonus = null;

            SubscribeStatusEvents();
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);
            // Removes the stack bonus as well; otherwise up to 60% attack would remain on the
            // character after unequipping.
            DetachStackBonus();
            
            UnsubscribeStatusEvents();
            
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "SealedSword_Buff");
            }

            _stackCount = 0;
            _expireTime = 0f;
        }

        private void SubscribeStatusEvents()
        {
            // With no status component there is nothing to hook; the matching unsubscribe uses the
            // same guard.
            if (Owner == null || Owner.status == null) return;
            
            // Burn, freeze, poison, stun and unmoving are hooked on both apply and refresh events,
            // while wound and bleed are hooked on apply only.
            Owner.status.onApplyBurn += HandleStatusApplied;
            Owner.status.onRefreshBurn += HandleStatusApplied;
            Owner.status.onApplyFreeze += HandleStatusApplied;
            Owner.status.onRefreshFreeze += HandleStatusApplied;
            Owner.status.onApplyPoison += HandleStatusApplied;
            Owner.status.onRefreshPoison += HandleStatusApplied;
            Owner.status.onApplyStun += HandleStatusApplied;
            Owner.status.onRefreshStun += HandleStatusApplied;
            Owner.status.onApplyWound += HandleStatusApplied;
            Owner.status.onApplyBleed += HandleStatusApplied;
            Owner.status.onApplyUnmoving += HandleStatusApplied;
            Owner.status.onRefreshUnmoving += HandleStatusApplied;
        }

        /// <summary>
        /// Must mirror the subscription list exactly; any event left hooked would keep adding
        /// stacks and attaching bonuses after unequip.
        /// </summary>
        private void UnsubscribeStatusEvents()
        {
            if (Owner == null || Owner.status == null) return;
            
            Owner.status.onApplyBurn -= HandleStatusApplied;
            Owner.status.onRefreshBurn -= HandleStatusApplied;
            Owner.status.onApplyFreeze -= HandleStatusApplied;
            Owner.status.onRefreshFreeze -= HandleStatusApplied;
            Owner.status.onApplyPoison -= HandleStatusApplied;
            Owner.status.onRefreshPoison -= HandleStatusApplied;
            Owner.status.onApplyStun -= HandleStatusApplied;
            Owner.status.onRefreshStun -= HandleStatusApplied;
            Owner.status.onApplyWound -= HandleStatusApplied;
            Owner.status.onApplyBleed -= HandleStatusApplied;
            Owner.status.onApplyUnmoving -= HandleStatusApplied;
            Owner.status.onRefreshUnmoving -= HandleStatusApplied;
        }

        private void HandleStatusApplied(Character attacker, Character target)
        {
            // Only ailments the owner inflicts on another character count; events from other
            // attackers or on the owner itself are ignored.
            if (attacker != Owner || target == null || target == Owner) return;

            // Each qualifying event adds one stack, up to 4, and pushes the shared expiry to 6
            // seconds from now. At 4 stacks a further event only refreshes the timer.
            _stackCount = Mathf.Min(MaxStacks, _stackCount + 1);
            _expireTime = Time.time + BuffDuration;

            UpdateStackBonus();

            var sprites = IconLoader.GetSprites(Item_81_SealedSword.Id, false);
            // The HUD timer is given the full duration each time, matching the reset expiry.
            CustomBuffHud.ShowBuff(Owner, "SealedSword_Buff", sprites.miniIcon, BuffDuration, _stackCount);
        }

        /// <summary>
        /// Swaps the bonus rather than adding to it, so only one stack Values is ever attached. At
        /// 3 stacks, amp is 3 × 0.15 = 0.45 percent points on both physical and magic attack; at 4
        /// stacks it is 0.60.
        /// </summary>
        private void UpdateStackBonus()
        {
            // Detaching first keeps the previous stack's bonus from staying on the character
            // alongside the new one.
            DetachStackBonus();
            
            double amp = _stackCount * StatBonusPerStack;
            _stackStatBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, amp),
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, amp)
            );
            AttachStatBonus(_stackStatBonus);
        }

        private void DetachStackBonus()
        {
            // The null check lets this run when no stack bonus exists, as in OnUnequipped before
            // any ailment landed.
            if (_stackStatBonus != null)
            {
                DetachStatBonus(_stackStatBonus);
                _stackStatBonus = null;
            }
        }

        protected override void OnUpdate()
        {
            // Checked every frame; all stacks drop to 0 together, while the passive magic bonus
            // stays attached.
            if (_stackCount > 0 && Time.time >= _expireTime)
            {
                _stackCount = 0;
                DetachStackBonus();
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "SealedSword_Buff");
                }
            }
        }
    }

    public class Item_81_Upgraded_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Stacks here scale only outgoing damage; the cooldown bonus does not grow with them.
        /// </summary>
        private int _stackCount = 0;
        private const int MaxStacks = 4;
        private const float BuffDuration = 8f; // 업그레이드 시 버프 지속시간 연장 (기본 6초 -> 8초)
        private const double AmpPerStack = 0.08; // 피해 증폭 스택당 8%

        private Characters.Stat.Values _passiveStat;
        /// <summary>
        /// Flat 40% skill cooldown speed, attached from the first stack until expiry and tracked by
        /// _isCooldownBuffAttached.
        /// </summary>
        private Characters.Stat.Values _buffCooldownStat;
        
        private bool _isCooldownBuffAttached = false;
        private float _expireTime = 0f;

        protected override void Awake()
        {
            base.Awake();
            _passiveStat = new Characters.Stat.Values(new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.90));
            _buffCooldownStat = new Characters.Stat.Values(new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.SkillCooldownSpeed, 0.40));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);
            _isCooldownBuffAttached = false;
            _stackCount = 0;
            _expireTime = 0f;
            
            if (Owner != null)
            {
                // The damage hook is added alongside the status events; both are removed in
                // OnUnequipped.
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            SubscribeStatusEvents();
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);
            
            // The flag check skips detaching a cooldown bonus that was never attached, for example
            // when no ailment landed while the item was equipped.
            if (_isCooldownBuffAttached)
            {
                DetachStatBonus(_buffCooldownStat);
                _isCooldownBuffAttached = false;
            }
            
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "Laevateinn_Buff");
            }

            UnsubscribeStatusEvents();
            
            _stackCount = 0;
            _expireTime = 0f;
        }

        private void SubscribeStatusEvents()
        {
            if (Owner == null || Owner.status == null) return;
            
            Owner.status.onApplyBurn += HandleStatusApplied;
            Owner.status.onRefreshBurn += HandleStatusApplied;
            Owner.status.onApplyFreeze += HandleStatusApplied;
            Owner.status.onRefreshFreeze += HandleStatusApplied;
            Owner.status.onApplyPoison += HandleStatusApplied;
            Owner.status.onRefreshPoison += HandleStatusApplied;
            Owner.status.onApplyStun += HandleStatusApplied;
            Owner.status.onRefreshStun += HandleStatusApplied;
            Owner.status.onApplyWound += HandleStatusApplied;
            Owner.status.onApplyBleed += HandleStatusApplied;
            Owner.status.onApplyUnmoving += HandleStatusApplied;
            Owner.status.onRefreshUnmoving += HandleStatusApplied;
        }

        private void UnsubscribeStatusEvents()
        {
            if (Owner == null || Owner.status == null) return;
            
            Owner.status.onApplyBurn -= HandleStatusApplied;
            Owner.status.onRefreshBurn -= HandleStatusApplied;
            Owner.status.onApplyFreeze -= HandleStatusApplied;
            Owner.status.onRefreshFreeze -= HandleStatusApplied;
            Owner.status.onApplyPoison -= HandleStatusApplied;
            Owner.status.onRefreshPoison -= HandleStatusApplied;
            Owner.status.onApplyStun -= HandleStatusApplied;
            Owner.status.onRefreshStun -= HandleStatusApplied;
            Owner.status.onApplyWound -= HandleStatusApplied;
            Owner.status.onApplyBleed -= HandleStatusApplied;
            Owner.status.onApplyUnmoving -= HandleStatusApplied;
            Owner.status.onRefreshUnmoving -= HandleStatusApplied;
        }

        private void HandleStatusApplied(Character attacker, Character target)
        {
            if (attacker != Owner || target == null || target == Owner) return;

            _stackCount = Mathf.Min(MaxStacks, _stackCount + 1);
            // Each qualifying ailment adds a stack, up to 4, and resets one shared 8-second expiry
            // for all stacks.
            _expireTime = Time.time + BuffDuration;

            // Attached only when going from no buff to buff; later stacks leave the 40% cooldown
            // bonus as it is.
            if (!_isCooldownBuffAttached)
            {
                AttachStatBonus(_buffCooldownStat);
                _isCooldownBuffAttached = true;
            }

            var sprites = IconLoader.GetSprites(Item_81_SealedSword.Id, true);
            CustomBuffHud.ShowBuff(Owner, "Laevateinn_Buff", sprites.miniIcon, BuffDuration, _stackCount);
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // Also compares against the expiry, so hits landing after expiry but before OnUpdate
            // clears the stacks get no amp. Example: 4 stacks multiply damage by 1 + 4 × 0.08 =
            // 1.32.
            if (_stackCount > 0 && Time.time < _expireTime)
            {
                damage.percentMultiplier *= (1.0 + (_stackCount * AmpPerStack));
            }
            return false;
        }

        protected override void OnUpdate()
        {
            // Clears the stacks and the cooldown bonus together once the shared expiry passes; no
            // stack stat needs detaching because the amp is applied per hit.
            if (_stackCount > 0 && Time.time >= _expireTime)
            {
                _stackCount = 0;
                if (_isCooldownBuffAttached)
                {
                    DetachStatBonus(_buffCooldownStat);
                    _isCooldownBuffAttached = false;
                }
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "Laevateinn_Buff");
                }
            }
        }
    }
}
