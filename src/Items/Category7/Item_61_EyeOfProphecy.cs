/*
 * Defines a legendary item with a permanent skill cooldown-speed bonus and two ways to cut
 * remaining skill cooldowns. On equip the behavior attaches a SkillCooldownSpeed stat and
 * subscribes to the owner's kill and gave-damage events. Skill kills cut every skill's remaining
 * cooldown by 40% with no gate. Skill critical hits on adventurers or bosses cut it by 15%, at
 * most once every three seconds. Both paths share ReduceAllSkillCooldowns, and unequip undoes the
 * subscriptions, the stat and the HUD icon.
 */
using CustomItems;
using Characters;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;
using Characters.Stat;
using UnityEngine;
using System;
namespace CallaDex.Items.Category7
{
    public static class Item_61_EyeOfProphecy
    {
        public const int Id = 61;
        public const string ItemName = "GalvoNix_61_EyeOfProphecy";

        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "\uc608\uc9c0\uc548",
                itemDescription = "스킬 쿨다운 속도가 40% 증가합니다.\n스킬로 적 처치 시 모든 스킬의 남은 쿨타임이 40% 감소하며, 모험가·보스에게 스킬 치명타 적중 시 15% 감소합니다. (보스 쿨타임: 3초)",
                itemLore = "마법처럼 미래를 보여 주는 건 아니다. 이 눈은 시야에 들어온 모든 것을 분석해 앞으로 다가올 찰나의 순간을 예측해 주는 계산기에 가깝다",

                rarity = Rarity.Legendary,
                prefabKeyword1 = Inscription.Key.Cyclops,
                prefabKeyword2 = Inscription.Key.Wisdom,
                obtainable = true,
                needUnlock = false,

                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                stats = new Values(),

                extraComponents = new Type[] { typeof(Item_61_Behavior) }
            };
        }
    }

    public class Item_61_Behavior : ItemBehaviorBase
    {
        private Values _passiveStat;
        /// <summary>
        /// Time.time after which the critical-hit cut may fire again; kills never read it.
        /// </summary>
        private float _bossNextAvailableTime = 0f;

        /// <summary>
        /// Added to SkillCooldownSpeed as a PercentPoint value while the item is equipped.
        /// </summary>
        private const double PassiveCooldownSpeed = 0.40;
        private const float KillCooldownReductionPercent = 0.40f;
        private const float BossCritCooldownReductionPercent = 0.15f;
        private const float BossCooldown = 3.0f;

        protected override void Awake()
        {
            base.Awake();
            // Built once, so the same instance is attached on equip and detached on unequip.
            _passiveStat = new Values(
                new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, PassiveCooldownSpeed)
            );
        }

        protected override void OnEquipped()
        {
            // Opens the critical-hit gate on equip.
            _bossNextAvailableTime = 0f;
            AttachStatBonus(_passiveStat);

            if (Owner != null)
            {
                Owner.onKilled += HandleOnKilled;
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onKilled -= HandleOnKilled;
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "EyeOfProphecy_BossCd");
            }

            DetachStatBonus(_passiveStat);
        }

        /// <summary>
        /// Non-skill kills are ignored. With no gate, each skill kill cuts what remains, so three
        /// kills in a row take 10 s to 6, then 3.6, then 2.16.
        /// </summary>
        private void HandleOnKilled(ITarget target, ref Damage damage)
        {
            if (damage.motionType != Damage.MotionType.Skill) return;

            ReduceAllSkillCooldowns(KillCooldownReductionPercent);
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // Only hits with skill motion that are critical go on to the target check.
            if (gaveDamage.motionType != Damage.MotionType.Skill || !gaveDamage.critical) return;

            if (target == null || target.character == null) return;
            var type = target.character.type;
            // Only adventurer and boss characters qualify; every other type is ignored.
            if (type != Character.Type.Adventurer && type != Character.Type.Boss) return;

            float now = Time.time;

            if (now >= _bossNextAvailableTime)
            {
                // The gate advances only when the cut actually fires, and the icon's three-second
                // duration matches it.
                _bossNextAvailableTime = now + BossCooldown;
                ReduceAllSkillCooldowns(BossCritCooldownReductionPercent);

                var sprite = IconLoader.GetSprites(Item_61_EyeOfProphecy.Id);
                CustomBuffHud.ShowBuff(Owner, "EyeOfProphecy_BossCd", sprite.miniIcon, BossCooldown);
            }
        }

        /// <summary>
        /// Cuts a fraction of the remaining time, not of the full cooldown: 5 s left with 0.15
        /// becomes 4.25 s. Skills that are already ready are skipped, and every slot is visited,
        /// not just two.
        /// </summary>
        private void ReduceAllSkillCooldowns(float percent)
        {
            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            if (weapon == null || weapon.currentSkills == null) return;

            foreach (var skillInfo in weapon.currentSkills)
            {
                if (skillInfo?.action?.cooldown?.time != null)
                {
                    Characters.Cooldowns.Time cd = skillInfo.action.cooldown.time;
                    if (cd.remainTime > 0)
                    {
                        cd.ReduceCooldown(cd.remainTime * percent);
                    }
                }
            }
        }
    }
}
