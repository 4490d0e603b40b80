/*
 * Rewards hits landed from behind a target. Each back attack gains 0.30 critical chance, and a
 * back attack that turns out critical grants 0.25 critical damage for 3 seconds. The same
 * IsBackAttack test runs twice per hit: once in the pre-damage hook to raise the chance, and once
 * in the post-damage hook to check the crit. The crit-damage bonus follows a refresh-only timer
 * pattern: one stat instance built in Awake, a flag against double attachment, and a countdown in
 * OnUpdate that ends in RemoveCritDamageBuff.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_12_OnceABlessing
    {
        public const int Id = 12;
        public const string ItemName = "GalvoNix_12_OnceABlessing";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "축복이었던";
            item.itemDescription = "적의 등 뒤에서 공격 시 치명타 확률이 30% 증가하며, 후방 공격이 치명타로 적중하면 3초간 치명타 데미지가 25% 증가합니다.";
            item.itemLore = "꽃잎다발 조합용 기프트다 그외 특별한 점은 없다";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)30;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)19;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_12_Behavior) };
            return item;
        }
    }

    public class Item_12_Behavior : ItemBehaviorBase
    {
        private const float CritDamageBuffDuration = 3f;

        /// <summary>
        /// Built once and reused, so each detach matches its attach exactly.
        /// </summary>
        private Characters.Stat.Values _critDamageBonus;
        private bool _critDamageAttached = false;
        private float _buffRemainTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            _critDamageBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.CriticalDamage, 0.25)
            });
        }

        protected override void OnEquipped()
        {
            // Clears any leftover bonus and icon before hooking the events.
            RemoveCritDamageBuff();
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
            RemoveCritDamageBuff();
        }

        protected override void OnUpdate()
        {
            if (_critDamageAttached)
            {
                // Chronometer delta if available, else Unity's frame delta.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _buffRemainTimer -= dt;
                if (_buffRemainTimer <= 0f)
                {
                    RemoveCritDamageBuff();
                }
            }
        }

        private bool IsBackAttack(Characters.ITarget target)
        {
            // Needs target.character for its facing direction; positions come from the transforms.
            if (target == null || target.character == null || Owner == null)
            {
                return false;
            }

            // Uses only the sign of the horizontal offset; vertical position is ignored.
            int dir = Math.Sign(Owner.transform.position.x - target.transform.position.x);
            
            // Example: owner at x = 2 and target at x = 5 gives -1, so the owner is on the left,
            // and a target looking Right faces away from it, which counts as a back attack.
            if (dir == -1 && target.character.lookingDirection == Characters.Character.LookingDirection.Right)
            {
                return true;
            }
            else if (dir == 1 && target.character.lookingDirection == Characters.Character.LookingDirection.Left)
            {
                return true;
            }

            // Equal x gives 0, so a target at the same horizontal position is never hit from
            // behind.
            return false;
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (IsBackAttack(target))
            {
                // Additive: with the ranged item's 0.25 also applying, the total is +0.55.
                damage.criticalChance += 0.30;
            }
            return false;
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Characters.Damage originalDamage, in Characters.Damage gaveDamage, double damageDealt)
        {
            // A critical hit from the front grants nothing.
            if (IsBackAttack(target) && gaveDamage.critical)
            {
                ApplyCritDamageBuff();
            }
        }

        private void ApplyCritDamageBuff()
        {
            // Each qualifying crit restarts the full 3 seconds, while the stat itself is attached
            // only once.
            _buffRemainTimer = CritDamageBuffDuration;
            if (!_critDamageAttached)
            {
                AttachStatBonus(_critDamageBonus);
                _critDamageAttached = true;
            }
            var sprites = IconLoader.GetSprites(Item_12_OnceABlessing.Id);
            CustomBuffHud.ShowBuff(Owner, "OnceABlessing_Backstab", sprites.miniIcon, CritDamageBuffDuration, 0);
        }

        private void RemoveCritDamageBuff()
        {
            _buffRemainTimer = 0f;
            if (_critDamageAttached)
            {
                DetachStatBonus(_critDamageBonus);
                _critDamageAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "OnceABlessing_Backstab");
            }
        }
    }
}
