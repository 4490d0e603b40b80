/*
 * Defines an item with a basic and an upgraded form that combines a lasting skill bonus with a
 * timed combo buff. Each behavior attaches its passive Values on equip and detaches them on
 * unequip with no condition. A start-action handler stores Time.time whenever a Skill-type action
 * begins. A damage-dealt handler activates the combo buff when a basic-motion hit lands within
 * three seconds of that time. ActivateBuff sets or extends an expiry time and attaches the combo
 * stats once, and OnUpdate removes them when time passes it. The upgraded behavior repeats this
 * with larger values, a longer buff, an extra passive stat and its own HUD key.
 */
using System;
using CustomItems;
using GameResources;
using Characters;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    public static class Item_76_DirectiveTerminal
    {
        public const int Id = 76;
        public const string BaseName = "GalvoNix_76_DirectiveTerminal";
        public const string UpgradedName = "GalvoNix_76_DirectiveTerminal_2";

        /// <summary>
        /// Builds the obtainable basic record with a new Guid on each call. All of its stats come
        /// from Item_76_Behavior.
        /// </summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();

            item.name = BaseName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "지령[단말기]";
            item.itemDescription = "스킬 쿨다운 속도가 25% 증가합니다.\n스킬 사용 후 3초 내 기본공격 적중 시 4초간 마법공격력이 30% 증가합니다.";
            item.itemLore = "지령은 다양한 형태로 전달된다. 지령을 어떤 형태로 전달받게 될지는, 마치 신탁처럼 일방향적으로 선택당해 결정되는 것.";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.sorcerer2;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 동작 부여
            item.extraComponents = new Type[] { typeof(Item_76_Behavior) };

            return item;
        }

        /// <summary>
        /// Builds the upgraded record, which is not obtainable, using the upgraded sprites and
        /// Item_76_Upgraded_Behavior.
        /// </summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, isUpgraded: true);
            var item = new CustomItemReference();

            item.name = UpgradedName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "대행 [헤르메스]";
            item.itemDescription = "스킬 쿨다운 속도가 55%, 스킬 시전 속도가 35% 증가합니다.\n스킬 사용 후 3초 내 기본공격 적중 시 5초간 물리 및 마법공격력이 65% 증가합니다.";
            item.itemLore = "O Fortúna velut luna statu variabilis";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.sorcerer2;
            item.obtainable = false;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 업그레이드 동작 부여
            item.extraComponents = new Type[] { typeof(Item_76_Upgraded_Behavior) };

            return item;
        }
    }

    /// <summary>
    /// 지령[단말기]: 스킬 쿨다운 속도 증가 및 스킬 사용 후 3초 내 기본공격 적중 시 마법공격력 30% 증가
    /// </summary>
    public class Item_76_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Longest time in seconds from the start of a skill to a qualifying basic hit. The
        /// comparison is strict greater-than, so a hit exactly 3 seconds later still counts.
        /// </summary>
        private const float SkillComboWindow = 3f;
        private const float BuffDuration = 4f;

        /// <summary>
        /// Starting far in the past makes Time.time minus this value larger than the window, so no
        /// basic hit can trigger the buff before the first skill.
        /// </summary>
        private float _lastSkillTime = -999f;
        /// <summary>
        /// _passiveStat stays attached for as long as the item is equipped, while _comboBuffStat is
        /// attached only while _isBuffActive is true.
        /// </summary>
        private Values _passiveStat;
        private Values _comboBuffStat;
        private bool _isBuffActive;
        private float _buffExpireTime;

        protected override void Awake()
        {
            base.Awake();

            _passiveStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, 0.25)
            });

            _comboBuffStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.30)
            });
        }

        protected override void OnEquipped()
        {
            // The passive bonus is attached before the owner check, and OnUnequipped detaches it
            // the same way, so the pair stays matched even when there is no owner.
            AttachStatBonus(_passiveStat);

            // Reset on each equip so that a skill time from an earlier equip cannot carry over.
            _lastSkillTime = -999f;
            _isBuffActive = false;
            _buffExpireTime = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);

            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "DirectiveTerminal_Buff");
            }

            if (_isBuffActive)
            {
                DetachStatBonus(_comboBuffStat);
                _isBuffActive = false;
            }
        }

        /// <summary>
        /// Only Skill-type actions update the time; other action types leave the combo window
        /// unchanged.
        /// </summary>
        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null) return;

            // 스킬 타입 액션을 시작했을 때 마지막 스킬 사용 시간 갱신
            if (action.type == Characters.Actions.Action.Type.Skill)
            {
                _lastSkillTime = UnityEngine.Time.time;
            }
        }

        /// <summary>
        /// Reads the motion type from gaveDamage, the damage as dealt, and not from originalDamage.
        /// </summary>
        private void HandleOnGaveDamage(Characters.ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 기본 공격(MotionType.basic)으로 인한 데미지인 경우만 체크
            if (gaveDamage.motionType != Damage.MotionType.basic) return;

            // 마지막 스킬 사용 시간으로부터 3초 이내인 경우
            if (UnityEngine.Time.time - _lastSkillTime > SkillComboWindow) return;

            // A skill starts at t=10. A basic hit at t=12.5 gives 2.5, which is within 3, so the
            // buff runs until t=16.5. A basic hit at t=13.2 gives 3.2 and is ignored. The skill
            // time is not used up, so every basic hit inside one window refreshes the buff.
            ActivateBuff();
        }

        private void ActivateBuff()
        {
            if (Owner == null) return;

            // Repeated triggers only push the expiry to now plus 4 seconds, and the combo stats
            // are attached only once.
            _buffExpireTime = UnityEngine.Time.time + BuffDuration;

            if (!_isBuffActive)
            {
                AttachStatBonus(_comboBuffStat);
                _isBuffActive = true;
            }

            var sprites = IconLoader.GetSprites(Item_76_DirectiveTerminal.Id, isUpgraded: false);
            CustomBuffHud.ShowBuff(Owner, "DirectiveTerminal_Buff", sprites.miniIcon, BuffDuration);
        }

        protected override void OnUpdate()
        {
            // Removal happens on the first update at or past the expiry.
            if (_isBuffActive && UnityEngine.Time.time >= _buffExpireTime)
            {
                DetachStatBonus(_comboBuffStat);
                _isBuffActive = false;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "DirectiveTerminal_Buff");
                }
            }
        }
    }

    /// <summary>
    /// 대행 [헤르메스]: 스킬 쿨다운 및 시전 속도 증가 및 스킬 사용 후 3초 내 기본공격 적중 시 물리 및 마법공격력 65% 증가
    /// </summary>
    public class Item_76_Upgraded_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Same 3-second window as the basic form; only the buff length grows to 5 seconds.
        /// </summary>
        private const float SkillComboWindow = 3f;
        private const float BuffDuration = 5f;

        private float _lastSkillTime = -999f;
        private Values _passiveStat;
        private Values _comboBuffStat;
        private bool _isBuffActive;
        private float _buffExpireTime;

        protected override void Awake()
        {
            base.Awake();

            // The passive adds SkillAttackSpeed on top of the cooldown bonus, and both stay
            // attached for the whole time the item is equipped.
            _passiveStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, 0.55),
                new Value(Category.PercentPoint, Kind.SkillAttackSpeed, 0.35)
            });

            // The combo buff raises physical and magic attack damage together, attached and
            // detached as one Values.
            _comboBuffStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.65),
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.65)
            });
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);

            _lastSkillTime = -999f;
            _isBuffActive = false;
            _buffExpireTime = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveStat);

            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGaveDamage -= HandleOnGaveDamage;
                // Uses its own HUD key, which matches the one in ActivateBuff and OnUpdate.
                CustomBuffHud.HideBuff(Owner, "Hermes_Buff");
            }

            if (_isBuffActive)
            {
                DetachStatBonus(_comboBuffStat);
                _isBuffActive = false;
            }
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null) return;

            // 스킬 타입 액션을 시작했을 때 마지막 스킬 사용 시간 갱신
            if (action.type == Characters.Actions.Action.Type.Skill)
            {
                _lastSkillTime = UnityEngine.Time.time;
            }
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 기본 공격(MotionType.basic)으로 인한 데미지인 경우만 체크
            if (gaveDamage.motionType != Damage.MotionType.basic) return;

            // 마지막 스킬 사용 시간으로부터 3초 이내인 경우
            if (UnityEngine.Time.time - _lastSkillTime > SkillComboWindow) return;

            // Same window check as the basic behavior. A hit 2 seconds after a skill starts a buff
            // that ends 5 seconds later, and a hit 3.5 seconds after is ignored.
            ActivateBuff();
        }

        private void ActivateBuff()
        {
            if (Owner == null) return;

            // Repeated triggers only extend the expiry, and the combo stats are attached once
            // while the flag is false.
            _buffExpireTime = UnityEngine.Time.time + BuffDuration;

            if (!_isBuffActive)
            {
                AttachStatBonus(_comboBuffStat);
                _isBuffActive = true;
            }

            var sprites = IconLoader.GetSprites(Item_76_DirectiveTerminal.Id, isUpgraded: true);
            CustomBuffHud.ShowBuff(Owner, "Hermes_Buff", sprites.miniIcon, BuffDuration);
        }

        protected override void OnUpdate()
        {
            if (_isBuffActive && UnityEngine.Time.time >= _buffExpireTime)
            {
                DetachStatBonus(_comboBuffStat);
                _isBuffActive = false;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "Hermes_Buff");
                }
            }
        }
    }
}
