/*
 * Gives a temporary movement-speed and attack-speed buff whenever the owner damages a target at or
 * below half health. The stat bundle is built once in Awake, and that same instance is attached
 * and detached, with a flag preventing double attachment. Each qualifying hit resets a 3-second
 * timer instead of stacking, and OnUpdate counts the timer down only while the buff is on.
 * RemoveBuff is the single path that clears timer, stats and HUD, and it runs on equip, on unequip
 * and on expiry.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_11_Resolve
    {
        public const int Id = 11;
        public const string ItemName = "GalvoNix_11_Resolve";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "결의";
            item.itemDescription = "체력이 50% 이하인 적에게 데미지를 입히면 3초간 이동속도가 30%, 공격속도가 20% 증가합니다.";
            item.itemLore = "시협회 지원 언제나옴??????";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)17;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)10;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_11_Behavior) };
            return item;
        }
    }

    public class Item_11_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 3f;

        /// <summary>
        /// One shared instance, so DetachStatBonus removes exactly what AttachStatBonus added.
        /// </summary>
        private Characters.Stat.Values _buffBonus;
        private bool _buffAttached = false;
        private float _buffRemainTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            // PercentPoint values: 0.3 movement speed and 0.2 basic attack speed.
            _buffBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MovementSpeed, 0.3),
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.BasicAttackSpeed, 0.2)
            });
        }

        protected override void OnEquipped()
        {
            // Starts from a clean state in case an earlier buff or icon lingered.
            RemoveBuff();
            if (Owner != null)
            {
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGaveDamage -= HandleOnGaveDamage;
            }
            RemoveBuff();
        }

        protected override void OnUpdate()
        {
            if (_buffAttached)
            {
                // Uses the global chronometer's delta when it exists, otherwise Unity's frame
                // delta.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _buffRemainTimer -= dt;
                if (_buffRemainTimer <= 0f)
                {
                    RemoveBuff();
                }
            }
        }

        private void ApplyBuff()
        {
            // Refresh, not stack: a hit with 1 s left sets the timer back to 3 s, and the stats
            // stay attached only once.
            _buffRemainTimer = BuffDuration;
            if (!_buffAttached)
            {
                AttachStatBonus(_buffBonus);
                _buffAttached = true;
            }
            var sprites = IconLoader.GetSprites(Item_11_Resolve.Id);
            // The HUD receives the full duration again on every refresh.
            CustomBuffHud.ShowBuff(Owner, "Resolve_Tempo", sprites.miniIcon, BuffDuration, 0);
        }

        private void RemoveBuff()
        {
            _buffRemainTimer = 0f;
            if (_buffAttached)
            {
                DetachStatBonus(_buffBonus);
                _buffAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Resolve_Tempo");
            }
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Characters.Damage originalDamage, in Characters.Damage gaveDamage, double damageDealt)
        {
            // Targets without a character or a health component never trigger the buff.
            if (target == null || target.character == null || target.character.health == null)
            {
                return;
            }

            // Inclusive bound: a target at exactly 0.5 qualifies.
            if (target.character.health.percent <= 0.5)
            {
                ApplyBuff();
            }
        }
    }
}
