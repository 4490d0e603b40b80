/*
 * Builds the legendary item with id 26 and its behavior: a permanent +60 health bonus plus a 10
 * second buff started by healing, with a 12 second cooldown. On equip, the health bonus is
 * attached and onHealed and onGiveDamage handlers are added. A heal above zero after the cooldown
 * has ended calls TriggerBuff. TriggerBuff sets the cooldown, attaches a -15% TakingDamage bonus,
 * shows the icon and restarts CBuffTimer. While _buffActive is set, outgoing damage's
 * percentMultiplier is scaled by 1.15. CBuffTimer or OnUnequipped removes the bonus and the icon.
 */
using System.Collections;
using UnityEngine;
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_26_BudgetKCorpAmpoule
    {
        public const int Id = 26;
        public const string ItemName = "GalvoNix_26_BudgetKCorpAmpoule";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id, false);

            CustomItems.CustomItemReference item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "보급형 K사 앰플";
            item.itemDescription = "최대 체력이 60 증가합니다.\n체력을 회복할 때마다 10초간 모든 피해가 15% 증폭되고 받는 피해가 15% 감소합니다. (쿨타임: 12초)";
            item.itemLore = "9장 조력자 고트";
            item.rarity = Rarity.Legendary;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)1;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)14;
            item.obtainable = true;
            item.needUnlock = false;

            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Stat.Values();

            item.extraComponents = new System.Type[]
            {
                typeof(Item_26_Behavior)
            };

            return item;
        }
    }

    /// <summary>
    ///  - 최대 체력 60 증가 (Constant/Health 60.0)
    ///  - 체력 회복 시 10초간 모든 피해 15% 증폭 및 받는 피해 15% 감소
    ///  - 발동 시 12초 쿨타임 부여
    ///  - 획득 시 즉시 HP 60.0이 붙으며 분실 시 제거해야 하므로 AttachStatBonus 활용
    /// </summary>
    public class Item_26_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 10f;
        /// <summary>
        /// The cooldown starts at trigger and is 2 seconds longer than the buff, so the buff
        /// normally ends before the next heal can start it again.
        /// </summary>
        private const float CooldownDuration = 12f;

        private Stat.Values _passiveBonus;
        private Stat.Values _buffTakingDamageBonus;

        /// <summary>
        /// Guards the TakingDamage bonus so it is attached at most once while the buff is active.
        /// </summary>
        private bool _buffActive = false;
        private float _cooldownTimer = 0f;
        private Coroutine _buffCoroutine = null;

        protected override void Awake()
        {
            base.Awake();
            // Constant category adds a flat 60 to Health.
            _passiveBonus = new Stat.Values(new Stat.Value(Stat.Category.Constant, Stat.Kind.Health, 60f));
            // A PercentPoint of -0.15 on TakingDamage is the 15% cut in damage received.
            _buffTakingDamageBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.TakingDamage, -0.15));
        }

        protected override void OnEquipped()
        {
            // Attached on each equip and detached in OnUnequipped, so the health bonus is present
            // only while the item is equipped.
            AttachStatBonus(_passiveBonus);
            _cooldownTimer = 0f;
            _buffActive = false;

            if (Owner != null)
            {
                if (Owner.health != null)
                {
                    Owner.health.onHealed += HandleOnHealed;
                }
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveBonus);

            if (Owner != null)
            {
                if (Owner.health != null)
                {
                    Owner.health.onHealed -= HandleOnHealed;
                }
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "KCorp_Active");
            }

            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
                _buffCoroutine = null;
            }

            DeactivateBuff();
        }

        protected override void OnUpdate()
        {
            float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;
            if (_cooldownTimer > 0f)
            {
                // The timer may go below zero; HandleOnHealed only checks whether it is above 0,
                // so the sign is all that matters.
                _cooldownTimer -= dt;
            }
        }

        private void HandleOnHealed(double healed, double overHealed)
        {
            // Heals that restore nothing, for example at full health, do not trigger the buff.
            if (healed <= 0.0) return;

            if (_cooldownTimer > 0f)
            {
                return;
            }

            TriggerBuff();
        }

        private void TriggerBuff()
        {
            _cooldownTimer = CooldownDuration;

            if (_buffCoroutine != null)
            {
                // An earlier timer is stopped so it cannot end the new buff early.
                StopCoroutine(_buffCoroutine);
            }

            // ActivateBuff shows the icon again with the full 10 seconds, even when the bonus is
            // already attached.
            ActivateBuff();
            _buffCoroutine = StartCoroutine(CBuffTimer(BuffDuration));
        }

        private void ActivateBuff()
        {
            if (!_buffActive)
            {
                AttachStatBonus(_buffTakingDamageBonus);
                _buffActive = true;
            }

            IconSpriteSet sprites = IconLoader.GetSprites(Item_26_BudgetKCorpAmpoule.Id, false);
            CustomBuffHud.ShowBuff(Owner, "KCorp_Active", sprites.miniIcon, BuffDuration, 15);
        }

        private void DeactivateBuff()
        {
            if (_buffActive)
            {
                DetachStatBonus(_buffTakingDamageBonus);
                _buffActive = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "KCorp_Active");
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_buffActive)
            {
                // Tied only to _buffActive, so the 15% amplification starts and ends together with
                // the damage-taken cut.
                damage.percentMultiplier *= 1.15;
            }
            return false;
        }

        private IEnumerator CBuffTimer(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            DeactivateBuff();
            // Clearing the handle after the buff ends keeps TriggerBuff and OnUnequipped from
            // stopping a coroutine that has already finished.
            _buffCoroutine = null;
        }
    }
}
