/*
 * Defines an item with a basic and an upgraded form. Two factory methods build the item records,
 * and each record attaches one behavior component through extraComponents, which does all the stat
 * work at runtime. The basic behavior listens for the owner's kills, attaches a speed bonus and
 * stamps an expiry time; OnUpdate detaches the bonus once Time.time reaches that stamp. The
 * upgraded behavior uses the same timer through ActivateBuff, which can also be reached by
 * counting hits on Boss or Adventurer targets, and adds a pre-damage hook that scales damage while
 * the buff lasts. OnEquipped and OnUnequipped pair each subscription with its removal, and a flag
 * keeps the bonus from being attached twice.
 */
using System;
using CustomItems;
using GameResources;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    public static class Item_74_AngelsCut
    {
        public const int Id = 74;
        public const string BaseName = "GalvoNix_74_AngelsCut";
        public const string UpgradedName = "GalvoNix_74_AngelsCut_2";

        /// <summary>
        /// Builds the obtainable basic record. A new Guid is generated on every call, so two calls
        /// return records with different guid values. The stat list stays empty because the bonus
        /// comes from Item_74_Behavior.
        /// </summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();

            item.name = BaseName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "엔젤스 컷";
            item.itemDescription = "적을 처치할 때마다 3초간 공격속도와 이동속도가 15% 증가합니다.";
            item.itemLore = "맛있는 호흡 에깊";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.bone2;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 동작 부여
            item.extraComponents = new Type[] { typeof(Item_74_Behavior) };

            return item;
        }

        /// <summary>
        /// Builds the upgraded record, which is marked not obtainable. It uses the upgraded sprite
        /// set and has Item_74_Upgraded_Behavior as its only extra component.
        /// </summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, isUpgraded: true);
            var item = new CustomItemReference();

            item.name = UpgradedName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "캐스크 스피리츠";
            item.itemDescription = "적을 처치할 때마다 5초간 공격속도와 이동속도가 35% 증가하며, 적에게 입히는 모든 피해가 15% 증폭됩니다. (모험가·보스에게는 공격 10회 적중 시 발동)";
            item.itemLore = "난 잘 안써봤지만 좋은 호흡 에깊이다";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Inscription.Key.traveler2;
            item.prefabKeyword2 = Inscription.Key.bone2;
            item.obtainable = false;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // 기본 스탯은 패시브 없이 설정
            item.stats = new Values(new Value[] { });

            // 아이템 소지 시 업그레이드 동작 부여
            item.extraComponents = new Type[] { typeof(Item_74_Upgraded_Behavior) };

            return item;
        }
    }

    /// <summary>
    /// 엔젤스 컷: 적 처치 시 3초간 버프 발동
    /// </summary>
    public class Item_74_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 3f;

        /// <summary>
        /// Built once in Awake and reused, so AttachStatBonus and DetachStatBonus always receive
        /// the same Values instance.
        /// </summary>
        private Values _killBuffStat;
        private bool _isBuffActive;
        /// <summary>
        /// Absolute Time.time at which OnUpdate removes the bonus. It is only meaningful while
        /// _isBuffActive is true.
        /// </summary>
        private float _buffExpireTime;

        protected override void Awake()
        {
            base.Awake();

            // 처치 시 부여될 버프 내용 정의
            _killBuffStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.15),
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.15)
            });
        }

        protected override void OnEquipped()
        {
            // Resets the timer state so that a re-equip starts with no bonus counted as attached.
            _isBuffActive = false;
            _buffExpireTime = 0f;

            if (Owner != null)
            {
                // C#에서 이벤트 구독은 += 를 사용합니다.
                Owner.onKilled += HandleTargetKilled;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                // 이벤트 구독 해제는 -= 를 사용합니다.
                Owner.onKilled -= HandleTargetKilled;
                CustomBuffHud.HideBuff(Owner, "AngelsCut_Buff");
            }

            // Detaches only when the flag says the bonus is on, which keeps attach and detach
            // calls paired.
            if (_isBuffActive)
            {
                DetachStatBonus(_killBuffStat);
                _isBuffActive = false;
            }
        }

        // 적을 죽였을 때 발생하는 이벤트 핸들러
        private void HandleTargetKilled(Characters.ITarget target, ref Damage damage)
        {
            if (Owner == null) return;

            // Each kill pushes the expiry later instead of stacking. A kill at t=20 sets 23, and
            // another kill at t=22 sets 25, while the bonus stays attached only once.
            _buffExpireTime = UnityEngine.Time.time + BuffDuration;

            if (!_isBuffActive)
            {
                AttachStatBonus(_killBuffStat);
                _isBuffActive = true;
            }

            // 전용 버프 HUD 아이콘 표시 (기본형은 기본 mini 스프라이트 사용)
            var sprites = IconLoader.GetSprites(Item_74_AngelsCut.Id);
            // The HUD icon is shown again with the full 3 seconds on every kill, matching the
            // refreshed expiry.
            CustomBuffHud.ShowBuff(Owner, "AngelsCut_Buff", sprites.miniIcon, BuffDuration);
        }

        protected override void OnUpdate()
        {
            // 버프 지속 시간 체크
            if (_isBuffActive && UnityEngine.Time.time >= _buffExpireTime)
            {
                // Runs on the first update where time has reached the stamp, so removal can trail
                // the expiry by up to one frame.
                DetachStatBonus(_killBuffStat);
                _isBuffActive = false;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "AngelsCut_Buff");
                }
            }
        }
    }

    /// <summary>
    /// 캐스크 스피리츠: 적 처치 시 5초간 특수 버프 발동 (모험가·보스는 공격 10회 적중 시 발동)
    /// </summary>
    public class Item_74_Upgraded_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 5f;
        /// <summary>
        /// Number of hits on Boss or Adventurer targets that calls ActivateBuff. The counter starts
        /// again from zero each time it reaches this number.
        /// </summary>
        private const int BossHitsRequired = 10;

        private Values _buffStat;
        private bool _isBuffActive;
        private float _buffExpireTime;
        /// <summary>
        /// Progress toward BossHitsRequired. It carries across buff activations and is reset on
        /// equip, on unequip and when the threshold is reached.
        /// </summary>
        private int _bossHitCount;

        protected override void Awake()
        {
            base.Awake();

            // 보스 및 몬스터 처치 시 부여될 버프 내용 정의
            _buffStat = new Values(new Value[]
            {
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.35),
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.35)
            });
        }

        protected override void OnEquipped()
        {
            _isBuffActive = false;
            _buffExpireTime = 0f;
            _bossHitCount = 0;

            if (Owner != null)
            {
                // 이벤트 구독
                Owner.onKilled += HandleTargetKilled;
                // Registered with 0 as the first argument, while the matching Remove in
                // OnUnequipped takes only the handler.
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                // 이벤트 구독 해제
                Owner.onKilled -= HandleTargetKilled;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "CaskSpirits_Buff");
                // Both HUD keys are hidden, because the hit-progress icon can be showing even when
                // no buff is active.
                CustomBuffHud.HideBuff(Owner, "CaskSpirits_Hits");
            }

            if (_isBuffActive)
            {
                DetachStatBonus(_buffStat);
                _isBuffActive = false;
            }
            _bossHitCount = 0;
        }

        // 적을 처치했을 때 버프 발동
        private void HandleTargetKilled(Characters.ITarget target, ref Damage damage)
        {
            // Kills of any target type activate the buff, independent of the hit counter.
            ActivateBuff();
        }

        // 보스의 몸에 공격을 성공적으로 적중시켰을 때 카운트 증가 및 발동
        private void HandleOnGaveDamage(Characters.ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            if (target == null || target.character == null) return;

            // 보스 계열 타겟(보스/모험가)일 경우에만 처리
            Character.Type type = target.character.type;
            // Hits on other character types neither add to the count nor reset it.
            if (type != Character.Type.Boss && type != Character.Type.Adventurer)
            {
                return;
            }

            // Nine hits leave the count at 9 and show progress 9. The tenth hit reaches 10, resets
            // the count to 0, hides the progress icon and activates the buff.
            _bossHitCount++;

            // 카운트가 10에 도달하면 버프 발동 후 카운트 초기화
            if (_bossHitCount >= BossHitsRequired)
            {
                _bossHitCount = 0;
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "CaskSpirits_Hits");
                }
                ActivateBuff();
            }
            else
            {
                // 버프가 발동 중이 아닐 때만 진행 표시
                if (!_isBuffActive && Owner != null)
                {
                    // The progress icon is held back while the buff icon is up. Hits still count
                    // during the buff, and OnUpdate brings this display back when the buff ends.
                    var sprites = IconLoader.GetSprites(Item_74_AngelsCut.Id, isUpgraded: true);
                    CustomBuffHud.ShowBuff(Owner, "CaskSpirits_Hits", sprites.miniIcon, 0f, _bossHitCount);
                }
            }
        }

        private void ActivateBuff()
        {
            if (Owner == null) return;

            // Shared by kills and by the hit threshold. A trigger during an active buff only moves
            // the expiry to now plus 5 seconds and does not attach the stats again.
            _buffExpireTime = UnityEngine.Time.time + BuffDuration;

            if (!_isBuffActive)
            {
                AttachStatBonus(_buffStat);
                _isBuffActive = true;
            }

            // 전용 버프 HUD 아이콘 표시
            var sprites = IconLoader.GetSprites(Item_74_AngelsCut.Id, isUpgraded: true);
            CustomBuffHud.ShowBuff(Owner, "CaskSpirits_Buff", sprites.miniIcon, BuffDuration);
        }

        // 캐릭터가 데미지를 가하기 직전에 호출되는 핸들러
        private bool HandleOnGiveDamage(Characters.ITarget target, ref Damage damage)
        {
            // 버프 지속 시간 중이면 현재 데미지에 15% 증폭 곱하기
            if (_isBuffActive && UnityEngine.Time.time < _buffExpireTime)
            {
                // Checks the expiry time as well as the flag, because OnUpdate may not have run
                // yet after time passes the stamp. Without that check, hits landing in that gap
                // would still be amplified. The 1.15 factor multiplies into whatever
                // percentMultiplier already holds.
                damage.percentMultiplier *= 1.15;
            }

            // Returns false in every case; the handler only changes the damage passed by
            // reference.
            return false;
        }

        protected override void OnUpdate()
        {
            // 버프 지속 시간 체크
            if (_isBuffActive && UnityEngine.Time.time >= _buffExpireTime)
            {
                DetachStatBonus(_buffStat);
                _isBuffActive = false;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "CaskSpirits_Buff");

                    // 버프가 종료되면 진행 중이던 적중 횟수 표시로 돌아감
                    if (_bossHitCount > 0)
                    {
                        // Brings back the hit-progress icon with the current count, which may have
                        // grown during the buff since hits keep counting.
                        var sprites = IconLoader.GetSprites(Item_74_AngelsCut.Id, isUpgraded: true);
                        CustomBuffHud.ShowBuff(Owner, "CaskSpirits_Hits", sprites.miniIcon, 0f, _bossHitCount);
                    }
                }
            }
        }
    }
}
