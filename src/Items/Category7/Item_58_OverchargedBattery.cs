/*
 * Defines a rare item that trades slower skill cooldowns for stronger skill hits. Create builds
 * the reference and attaches Item_58_Behavior. In Awake the behavior builds a stat bundle with a
 * negative SkillCooldownSpeed value. On equip it attaches that bundle, registers a damage hook and
 * shows an always-on HUD icon. Unequip removes the hook and the icon, then detaches the same
 * bundle.
 */
using CustomItems;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;
using Characters.Stat;
using Characters;
using System;
namespace CallaDex.Items.Category7
{
    public static class Item_58_OverchargedBattery
    {
        public const int Id = 58;
        public const string ItemName = "GalvoNix_58_OverchargedBattery";

        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "\uacfc\ucda9\uc804\ub41c \ubc30\ud130\ub9ac",
                itemDescription = "스킬 쿨다운 속도가 30% 감소하는 대신, 스킬로 적에게 입히는 데미지가 35% 증폭됩니다.",
                itemLore = "곧있으면 터지는거 아니야?",

                rarity = Rarity.Rare,
                prefabKeyword1 = Inscription.Key.Elective,   // 패시브
                prefabKeyword2 = Inscription.Key.Cyclops,
                obtainable = true,
                needUnlock = false,

                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                stats = new Values(),

                extraComponents = new Type[] { typeof(Item_58_Behavior) }
            };
        }
    }

    public class Item_58_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Negative so the stat slows skill cooldowns; it is added as a PercentPoint value.
        /// </summary>
        private const double CooldownPenalty = -0.3;
        /// <summary>
        /// Multiplier applied to each skill hit.
        /// </summary>
        private const double SkillDamageAmp = 1.35;

        /// <summary>
        /// Built once, so the same instance goes to both AttachStatBonus and DetachStatBonus.
        /// </summary>
        private Values _passiveStat;

        protected override void Awake()
        {
            // Calls the base first so the base class's own Awake setup still runs.
            base.Awake();
            _passiveStat = new Values(
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, CooldownPenalty)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveStat);

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);

                // 상시 발동형 버프 표시
                var sprite = IconLoader.GetSprites(Item_58_OverchargedBattery.Id);
                // A duration of 0 is also used for SpecialContract's overcharge icon, which
                // likewise has no countdown.
                CustomBuffHud.ShowBuff(Owner, "OverchargedBattery_Passive", sprite.miniIcon, 0f);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "OverchargedBattery_Passive");
            }

            DetachStatBonus(_passiveStat);
        }

        /// <summary>
        /// Multiplies every skill-motion hit's percentMultiplier on top of earlier multipliers: 1.0
        /// becomes 1.35, and 1.2 becomes 1.62. Other hits pass unchanged, and it returns false in
        /// every case.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (damage.motionType == Damage.MotionType.Skill)
            {
                damage.percentMultiplier *= SkillDamageAmp;
            }
            return false;
        }
    }
}
