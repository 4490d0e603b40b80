/*
 * Gives the player a flat essence cooldown speed bonus while the item is equipped. Each time the
 * essence in slot 0 is used, it also cuts the remaining cooldown of every skill on the current
 * weapon by 1.5 seconds. Equipping attaches the stat bonus and listens to the essence inventory,
 * so that on every change the use handler moves onto whichever essence now sits in slot 0.
 * _boundQuintessence links these steps: it records which essence holds the subscription, so that
 * subscription can be removed before rebinding and on unequip.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Characters.Stat;
using Characters.Player;
using Characters.Gear.Quintessences;
using Characters.Gear.Weapons;
using GameResources;
using Level;
using Services;
using Singletons;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public class Item_38_Behavior : ItemBehaviorBase
    {
        private Values _passiveBonus;
        /// <summary>
        /// The essence whose onUse event currently carries HandleQuintessenceUse; null when nothing
        /// is bound.
        /// </summary>
        private Quintessence _boundQuintessence;

        protected override void Awake()
        {
            base.Awake();
            _passiveBonus = new Values(new Value(Category.PercentPoint, Kind.EssenceCooldownSpeed, 0.30));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null)
            {
                inv.onChanged += HandleQuintessenceChanged;
            }
            RebindQuintessence();
        }

        protected override void OnUnequipped()
        {
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null)
            {
                inv.onChanged -= HandleQuintessenceChanged;
            }
            UnbindQuintessence();
            DetachStatBonus(_passiveBonus);
        }

        private void HandleQuintessenceChanged()
        {
            RebindQuintessence();
        }

        private void RebindQuintessence()
        {
            // Unbinding first keeps at most one subscription alive, so repeated change events or a
            // swapped essence do not make one use fire the handler twice.
            UnbindQuintessence();
            QuintessenceInventory inv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.quintessence : null;
            if (inv != null && inv.items != null && inv.items.Count > 0)
            {
                // Only slot 0 is watched; with an empty inventory the item keeps just its passive
                // bonus.
                _boundQuintessence = inv.items[0];
                if (_boundQuintessence != null)
                {
                    _boundQuintessence.onUse += HandleQuintessenceUse;
                }
            }
        }

        private void UnbindQuintessence()
        {
            if (_boundQuintessence != null)
            {
                _boundQuintessence.onUse -= HandleQuintessenceUse;
                _boundQuintessence = null;
            }
        }

        private void HandleQuintessenceUse()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv == null || weaponInv.current == null || weaponInv.current.currentSkills == null)
            {
                return;
            }

            List<SkillInfo> skills = weaponInv.current.currentSkills;
            for (int i = 0; i < skills.Count; i++)
            {
                SkillInfo skillInfo = skills[i];
                if (skillInfo != null && skillInfo.action != null && skillInfo.action.cooldown != null && skillInfo.action.cooldown.time != null)
                {
                    // Applied to each skill of the current weapon; skills lacking a cooldown timer
                    // are skipped by the null checks above.
                    skillInfo.action.cooldown.time.ReduceCooldown(1.5f);
                }
            }
        }
    }
}
