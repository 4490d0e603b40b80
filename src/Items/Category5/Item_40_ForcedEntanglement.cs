/*
 * Defines a rare item that reacts to each weapon swap in two ways. It cuts the remaining cooldown
 * of every skill on the inventory's next weapon by two seconds, and it grants 35% extra basic
 * attack speed for five seconds. The swap handler makes the cooldown cut and then calls
 * ApplyAttackSpeedBuff. OnUpdate counts _buffTimer down and calls RemoveAttackSpeedBuff when it
 * runs out. _bonusAttached records whether the stat package is on, so attaching and detaching each
 * happen once.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Characters.Stat;
using Characters.Player;
using Characters.Gear.Weapons;
using GameResources;
using Level;
using Services;
using Singletons;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public static class Item_40_ForcedEntanglement
    {
        public const int Id = 40;
        public const string ItemName = "GalvoNix_40_ForcedEntanglement";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "강제 얽힘 시퀀스 장치",
                itemDescription = "교대 시 대기 상태로 전환된 스컬의 모든 스킬 남은 쿨타임이 2초 감소하고, 교대 직후 5초간 공격속도가 35% 증가합니다.",
                itemLore = "솔직히 안써본 에깊",
                rarity = Rarity.Rare,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Type,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Dimension,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(new Value[] { }),
                extraComponents = new System.Type[] { typeof(Item_40_Behavior) }
            };
            return item;
        }
    }

    public class Item_40_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 5f;
        private const float CooldownReduction = 2f;

        private Values _attackSpeedBonus;
        /// <summary>
        /// Seconds left on the attack speed buff; counted down only while _bonusAttached is true.
        /// </summary>
        private float _buffTimer = 0f;
        /// <summary>
        /// Prevents attaching the same Values twice when swaps come faster than the buff expires.
        /// </summary>
        private bool _bonusAttached = false;

        protected override void Awake()
        {
            base.Awake();
            _attackSpeedBonus = new Values(
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.35)
            );
        }

        protected override void OnEquipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap += HandleSwap;
            }
        }

        protected override void OnUnequipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap -= HandleSwap;
            }
            RemoveAttackSpeedBuff();
        }

        private void HandleSwap()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;

            // The skills of weaponInv.next are reduced, not those of current. A missing weapon or
            // skill list skips the cut, but the buff is still applied.
            if (weaponInv != null && weaponInv.next != null && weaponInv.next.currentSkills != null)
            {
                List<SkillInfo> skills = weaponInv.next.currentSkills;
                for (int i = 0; i < skills.Count; i++)
                {
                    SkillInfo skillInfo = skills[i];
                    if (skillInfo != null && skillInfo.action != null && skillInfo.action.cooldown != null && skillInfo.action.cooldown.time != null)
                    {
                        skillInfo.action.cooldown.time.ReduceCooldown(CooldownReduction);
                    }
                }
            }

            ApplyAttackSpeedBuff();
        }

        private void ApplyAttackSpeedBuff()
        {
            // Each swap resets the timer to the full duration rather than adding to it. Swapping
            // at 0s and again at 3s ends the buff at 8s, and the bonus stays at a single +35%.
            _buffTimer = BuffDuration;
            if (!_bonusAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_attackSpeedBonus);
                _bonusAttached = true;
            }

            IconSpriteSet sprites = IconLoader.GetSprites(Item_40_ForcedEntanglement.Id);
            CustomBuffHud.ShowBuff(Owner, "ForcedEntanglement_AtkSpd", sprites.miniIcon, BuffDuration);
        }

        private void RemoveAttackSpeedBuff()
        {
            _buffTimer = 0f;
            if (_bonusAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_attackSpeedBonus);
                _bonusAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ForcedEntanglement_AtkSpd");
            }
        }

        protected override void OnUpdate()
        {
            if (_bonusAttached)
            {
                // Chronometer.global's delta is used when it exists, with Unity's frame time as
                // the fallback.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _buffTimer -= dt;
                if (_buffTimer <= 0f)
                {
                    // Reaching zero or below detaches the bonus, clears the flag and hides the HUD
                    // entry, which also stops further countdown ticks.
                    RemoveAttackSpeedBuff();
                }
            }
        }
    }
}
