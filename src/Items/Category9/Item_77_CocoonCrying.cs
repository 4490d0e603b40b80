/*
 * Builds the two item records for id 77 and the behaviours that run while either record is
 * equipped. CreateBase and CreateUpgraded fill a CustomItemReference with texts, sprites and an
 * empty stat block, and name the behaviour type in extraComponents. Each behaviour subscribes to
 * two owner hooks on equip and removes them on unequip. The ref-Damage hook raises damage against
 * targets whose status reports poisoned. The dealt-damage hook may poison the target after a basic
 * attack, so a newly applied poison boosts later hits, not the hit that applied it.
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
    public static class Item_77_CocoonCrying
    {
        public const int Id = 77;
        public const string BaseName = "GalvoNix_77_CocoonCrying";
        public const string UpgradedName = "GalvoNix_77_CocoonCrying_2";

        /// <summary>기본형 - 미약</summary>
        public static CustomItemReference CreateBase()
        {
            // The false flag selects the base icon set, and CreateUpgraded passes true for the
            // same id.
            var sprites = IconLoader.GetSprites(Id, false);

            CustomItemReference reference = new CustomItemReference();
            reference.name = BaseName;
            // A new GUID is generated on every call, so two calls give records with different guid
            // values.
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "고치의 울음소리 - 미약";
            reference.itemDescription = "기본공격 적중 시 15% 확률로 적을 중독 상태로 만듭니다.\n중독된 적에게 입히는 데미지가 12% 증폭됩니다.";
            reference.itemLore = "고치 안에서 소리가 들려온다";
            reference.rarity = Rarity.Rare;
            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Berserk;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            // The stat block stays empty, and every effect of this item comes from the behaviour
            // type listed in extraComponents.
            reference.stats = new Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_77_Behavior) };

            return reference;
        }

        /// <summary>강화형 - 악성</summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);

            CustomItemReference reference = new CustomItemReference();
            reference.name = UpgradedName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "고치의 울음소리 - 악성";
            reference.itemDescription = "기본공격 적중 시 30% 확률로 적을 중독 상태로 만듭니다.\n중독된 적에게 입히는 모든 피해가 28% 증폭되며, 중독 상태의 적을 공격할 때 치명타 확률이 20% 증가합니다.";
            reference.itemLore = "일부러! 일부러! 알고 그러는 거지!!!";
            reference.rarity = Rarity.Rare;
            reference.prefabKeyword1 = Inscription.Key.mokaShock;
            reference.prefabKeyword2 = Inscription.Key.Berserk;
            reference.obtainable = false;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_77_Upgraded_Behavior) };

            return reference;
        }
    }

    public class Item_77_Behavior : ItemBehaviorBase
    {
        private const float PoisonChance = 0.15f;
        /// <summary>
        /// Applied by multiplication: a percentMultiplier of 1.0 becomes 1.12, and one already
        /// raised to 1.2 becomes 1.344.
        /// </summary>
        private const double DamageAmp = 1.12;  // 12% 증폭

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                // OnUnequipped removes the same method group, so both subscriptions are undone by
                // delegate equality.
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
            }
        }

        /// <summary>
        /// Runs for every motion type, not only basic attacks. It changes the damage only when
        /// target, character and status are all non-null and status reports poisoned.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // 중독된 적에게 입히는 피해 증폭
            if (target != null && target.character != null
                && target.character.status != null 
                && target.character.status.poisoned)
            {
                damage.percentMultiplier *= DamageAmp;
            }
            // Returns false on every path, and its only effect is the change made through the ref
            // parameter.
            return false;
        }

        /// <summary>
        /// The motion type is read from gaveDamage, so only hits whose dealt damage is a basic
        /// attack can poison.
        /// </summary>
        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 기본공격만
            if (gaveDamage.motionType != Damage.MotionType.Basic)
                return;
            
            // 대상 유효성 검사
            if (target == null || target.character == null
                || target.character.status == null)
                return;

            // UnityEngine.Random.value lies in [0, 1], so the roll succeeds about 15% of the time.
            // Each qualifying call rolls independently, with no cooldown between rolls.
            if (UnityEngine.Random.value < PoisonChance)
            {
                target.character.status.Apply(Owner, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            }
        }
    }

    public class Item_77_Upgraded_Behavior : ItemBehaviorBase
    {
        private const float PoisonChance = 0.30f;  // 30% 확률
        private const double DamageAmp = 1.28;      // 28% 증폭
        private const double ExtraCritChance = 0.2; // 20% 추가 치명타 확률

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
            }
        }

        /// <summary>
        /// The bonuses depend on the same poisoned check. The multiplier goes from 1.0 to 1.28, and
        /// 0.2 is added to whatever criticalChance the damage already carries.
        /// </summary>
        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            // - 중독된 적에게 입히는 피해 증폭 (28%)
            // - 중독된 적 공격 시 치명타 증가 (20%)
            if (target != null && target.character != null
                && target.character.status != null
                && target.character.status.poisoned)
            {
                // 중독된 적 대상 피해 증가 (28%)
                damage.percentMultiplier *= DamageAmp;

                // 치명타 추가 20%
                damage.criticalChance += ExtraCritChance;
            }
            return false;
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            // 기본공격만
            if (gaveDamage.motionType != Damage.MotionType.Basic)
                return;
            
            // 대상 유효성 검사
            if (target == null || target.character == null
                || target.character.status == null)
                return;

            // Poison is applied with the owner as source after this hit's damage is dealt, so the
            // poisoned bonus in HandleOnGiveDamage starts with the next hit.
            if (UnityEngine.Random.value < PoisonChance)
            {
                target.character.status.Apply(Owner, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            }
        }
    }
}
