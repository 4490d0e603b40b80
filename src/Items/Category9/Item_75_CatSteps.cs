/*
 * Defines an item with a basic and an upgraded form whose bonus depends on the owner being off the
 * ground. Factory methods build the two records, and the upgraded record also carries an ability
 * that adds one air jump. Each behavior reads Owner.movement.isGrounded on every update and acts
 * only when that state changes. Leaving the ground attaches the airborne stats and shows a HUD
 * icon, and landing detaches them and hides the icon, with a flag keeping the two calls paired.
 * The two behaviors differ only in stat values, sprite set and HUD key.
 */
using System;
using CustomItems;
using GameResources;
using Characters;
using Characters.Abilities;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    public static class Item_75_CatSteps
    {
        public const int Id = 75;
        public const string BaseName = "GalvoNix_75_CatSteps";
        public const string UpgradedName = "GalvoNix_75_CatSteps_2";

        /// <summary>
        /// Builds the obtainable basic record with a new Guid per call. Its stats stay empty
        /// because Item_75_Behavior supplies the bonus.
        /// </summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();

            item.name = BaseName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "묘각";
            item.itemDescription = "공중에 있는 동안 공격속도가 20%, 치명타 확률이 15% 증가합니다.";
            item.itemLore = "묘여 길을 열어라";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.jump;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 동작 부여
            item.extraComponents = new Type[] { typeof(Item_75_Behavior) };

            return item;
        }

        /// <summary>
        /// Builds the upgraded record, which is not obtainable. The air-jump ability is set through
        /// abilities and works independently of the behavior's airborne checks.
        /// </summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, isUpgraded: true);
            var item = new CustomItemReference();

            item.name = UpgradedName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "암약";
            item.itemDescription = "공중 점프 횟수가 1회 추가됩니다.\n공중에 있는 동안 공격속도가 35%, 치명타 확률이 25%, 치명타 데미지가 35% 증가합니다.";
            item.itemLore = "자로여 오늘은 니 방식을 빌려야겠구나";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.jump;
            item.obtainable = false;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 공중 점프 횟수 증가 어빌리티
            item.abilities = new Ability[]
            {
                new AddAirJumpCount(1)
            };

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 업그레이드 동작 부여
            item.extraComponents = new Type[] { typeof(Item_75_Upgraded_Behavior) };

            return item;
        }
    }

    /// <summary>
    /// 묘각: 캐릭터가 공중에 떠 있는 상태일 때 공격속도와 치명타 확률 증가
    /// </summary>
    public class Item_75_Behavior : ItemBehaviorBase
    {
        private Values _airborneStat;
        /// <summary>
        /// True while _airborneStat is attached. Every attach and detach path checks and flips it,
        /// so the same bonus is never attached twice.
        /// </summary>
        private bool _isAirborneBonusAttached;

        protected override void Awake()
        {
            base.Awake();

            _airborneStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.20),
                new Value(Category.PercentPoint, Kind.CriticalChance, 0.15)
            });
        }

        protected override void OnEquipped()
        {
            // Clears the flag and then checks the state at once, so equipping in mid-air applies
            // the bonus in the same frame instead of waiting for the next update.
            _isAirborneBonusAttached = false;
            UpdateAirborneState();
        }

        protected override void OnUnequipped()
        {
            // Detaches the bonus only if it is attached, then hides the icon whether or not it was
            // showing.
            if (_isAirborneBonusAttached)
            {
                DetachStatBonus(_airborneStat);
                _isAirborneBonusAttached = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "CatSteps_Air");
            }
        }

        protected override void OnUpdate()
        {
            UpdateAirborneState();
        }

        private void UpdateAirborneState()
        {
            // Without an owner or a movement component the grounded state cannot be read, so any
            // attached bonus is removed and nothing else runs.
            if (Owner == null || Owner.movement == null)
            {
                if (_isAirborneBonusAttached)
                {
                    DetachStatBonus(_airborneStat);
                    _isAirborneBonusAttached = false;
                }
                return;
            }

            // Only the two state changes do anything. A jump (grounded false, flag false) attaches
            // the bonus, further airborne frames leave it as is, and landing (grounded true, flag
            // true) detaches it.
            bool isGrounded = Owner.movement.isGrounded;

            // 공중에 떠 있는 상태로 전환됨 (bonus 미부여 -> 부여)
            if (!isGrounded && !_isAirborneBonusAttached)
            {
                AttachStatBonus(_airborneStat);
                _isAirborneBonusAttached = true;

                var sprites = IconLoader.GetSprites(Item_75_CatSteps.Id, isUpgraded: false);
                // Passes 0 as the duration, and the icon is removed on landing instead. This key
                // must match the one used in the HideBuff calls.
                CustomBuffHud.ShowBuff(Owner, "CatSteps_Air", sprites.miniIcon, 0f);
            }
            // 다시 지면에 착지됨 (bonus 부여됨 -> 해제)
            else if (isGrounded && _isAirborneBonusAttached)
            {
                DetachStatBonus(_airborneStat);
                _isAirborneBonusAttached = false;

                CustomBuffHud.HideBuff(Owner, "CatSteps_Air");
            }
        }
    }

    /// <summary>
    /// 암약: 공중 점프 횟수 추가 및 공중일 때 특정 스탯 증가
    /// </summary>
    public class Item_75_Upgraded_Behavior : ItemBehaviorBase
    {
        private Values _airborneStat;
        private bool _isAirborneBonusAttached;

        protected override void Awake()
        {
            base.Awake();

            // Same pattern as Item_75_Behavior, with larger values and an extra CriticalDamage
            // entry.
            _airborneStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.35),
                new Value(Category.PercentPoint, Kind.CriticalChance, 0.25),
                new Value(Category.PercentPoint, Kind.CriticalDamage, 0.35)
            });
        }

        protected override void OnEquipped()
        {
            _isAirborneBonusAttached = false;
            UpdateAirborneState();
        }

        protected override void OnUnequipped()
        {
            if (_isAirborneBonusAttached)
            {
                DetachStatBonus(_airborneStat);
                _isAirborneBonusAttached = false;
            }

            if (Owner != null)
            {
                // Uses a HUD key that differs from the basic behavior's key, so the two icons are
                // handled separately.
                CustomBuffHud.HideBuff(Owner, "CatStepsUpgraded_Air");
            }
        }

        protected override void OnUpdate()
        {
            UpdateAirborneState();
        }

        /// <summary>
        /// Same change-based logic as the basic behavior; only the stat set, the upgraded sprites
        /// and the HUD key differ.
        /// </summary>
        private void UpdateAirborneState()
        {
            if (Owner == null || Owner.movement == null)
            {
                if (_isAirborneBonusAttached)
                {
                    DetachStatBonus(_airborneStat);
                    _isAirborneBonusAttached = false;
                }
                return;
            }

            bool isGrounded = Owner.movement.isGrounded;

            // 공중에 떠 있는 상태로 전환됨 (bonus 미부여 -> 부여)
            if (!isGrounded && !_isAirborneBonusAttached)
            {
                AttachStatBonus(_airborneStat);
                _isAirborneBonusAttached = true;

                var sprites = IconLoader.GetSprites(Item_75_CatSteps.Id, isUpgraded: true);
                // The key must match the HideBuff calls on landing and in OnUnequipped.
                CustomBuffHud.ShowBuff(Owner, "CatStepsUpgraded_Air", sprites.miniIcon, 0f);
            }
            // 다시 지면에 착지됨 (bonus 부여됨 -> 해제)
            else if (isGrounded && _isAirborneBonusAttached)
            {
                DetachStatBonus(_airborneStat);
                _isAirborneBonusAttached = false;

                CustomBuffHud.HideBuff(Owner, "CatStepsUpgraded_Air");
            }
        }
    }
}
