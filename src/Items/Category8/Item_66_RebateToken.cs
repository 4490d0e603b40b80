/*
 * Defines an item that permanently raises attack each time another destructible item is discarded.
 * Create builds the item reference and attaches Item_66_Behavior. That behavior registers itself
 * in a static map keyed by owner, so the Discard patch can find it through NotifyItemDiscarded.
 * Each discard adds a stack, up to 15, and UpdateBonus swaps the old stat bonus for one sized to
 * the current stack count.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Items;
using Characters.Player;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_66_RebateToken
    {
        public const int Id = 66;
        public const string ItemName = "GalvoNix_66_RebateToken";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = System.Guid.NewGuid().ToString();

            reference.itemName = "리베이트 토큰";
            reference.itemDescription = "아이템을 파괴(분해)할 때마다 물리공격력 및 마법공격력이 영구적으로 4% 증가합니다.\n(최대 15회, 60% 증가)";
            reference.itemLore = "20%가 얼마나 안터지는지 알려주는 에깊";

            reference.rarity = Rarity.Rare;
            reference.prefabKeyword1 = Inscription.Key.Rage;
            reference.prefabKeyword2 = Inscription.Key.Oppression;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new System.Type[] { typeof(Item_66_Behavior) };
            return reference;
        }
    }

    public class Item_66_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Keyed by the owner's instance ID; a second copy equipped by the same owner replaces the
        /// first copy's entry.
        /// </summary>
        private static readonly Dictionary<int, Item_66_Behavior> _instancesByOwner = new Dictionary<int, Item_66_Behavior>();
        private const int MaxStacks = 15;
        private const double AttackPerStack = 0.04;

        private Stat.Values _currentBonus;
        private int _stacks = 0;

        public static void NotifyItemDiscarded(ItemInventory inventory, Item item)
        {
            if (inventory == null || item == null || !item.destructible) return;

            // The owning character is found by searching up from the inventory's object.
            var character = inventory.GetComponentInParent<Character>();
            if (character == null) return;

            int id = character.GetInstanceID();
            if (_instancesByOwner.TryGetValue(id, out var behavior) && behavior != null)
            {
                // Discarding the token itself adds no stack.
                if (item == behavior.Item) return; // Don't trigger for self (though rebate token shouldn't be equipped and discarded normally)
                behavior.OnItemDiscarded();
            }
        }

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                _instancesByOwner[Owner.GetInstanceID()] = this;
            }
            // Stacks are reset on unequip, not on equip, so a freshly equipped token starts at
            // zero and UpdateBonus attaches nothing.
            UpdateBonus();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                // Only this copy's own entry is removed; one pointing at another copy stays.
                if (_instancesByOwner.TryGetValue(Owner.GetInstanceID(), out var registered) && registered == this)
                {
                    _instancesByOwner.Remove(Owner.GetInstanceID());
                }
                CustomBuffHud.HideBuff(Owner, "RebateToken_Buff");
            }

            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            // Stacks are lost on unequip, so re-equipping starts from zero.
            _stacks = 0;
        }

        public void OnItemDiscarded()
        {
            // At 15 stacks, further discards change nothing.
            if (_stacks < MaxStacks)
            {
                _stacks = System.Math.Min(MaxStacks, _stacks + 1);
                UpdateBonus();
            }
        }

        private void UpdateBonus()
        {
            // The previous bonus is detached before a new one is built, so bonuses never
            // accumulate across updates.
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            if (_stacks > 0 && Owner != null && Owner.stat != null)
            {
                // E.g. 5 stacks give 5 × 0.04 = 0.20 percent points to each attack kind, and 15
                // stacks give the cap of 0.60.
                double bonus = _stacks * AttackPerStack;
                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, bonus),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, bonus)
                );

                AttachStatBonus(_currentBonus);

                IconSpriteSet sprites = IconLoader.GetSprites(Item_66_RebateToken.Id);
                CustomBuffHud.ShowBuff(Owner, "RebateToken_Buff", sprites.miniIcon, 0f, _stacks);
            }
        }
    }
}
