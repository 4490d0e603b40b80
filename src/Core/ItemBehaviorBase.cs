using Characters;
using Characters.Gear.Items;
using UnityEngine;

namespace CallaDex.Core
{
    /// <summary>
    /// Base of every item's effect, a component on the item's GameObject. Each frame it follows
    /// the item's owner: OnEquipped runs once when the item comes into a character's inventory,
    /// OnUpdate every frame while it stays, and OnUnequipped once when it leaves or is destroyed.
    /// </summary>
    public abstract class ItemBehaviorBase : MonoBehaviour
    {
        /// <summary>The game item on this GameObject.</summary>
        public Item Item { get; private set; }

        /// <summary>The character holding the item, or null while it is not held.</summary>
        public Character Owner { get; private set; }

        protected virtual void Awake()
        {
            Item = GetComponent<Item>();
        }

        private void Update()
        {
            Character holder = Item != null ? Item.owner : null;
            if (holder != Owner)
            {
                Unequip();
                if (holder != null)
                {
                    Owner = holder;
                    OnEquipped();
                }
            }
            if (Owner != null)
            {
                OnUpdate();
            }
        }

        private void OnDestroy()
        {
            Unequip();
        }

        private void Unequip()
        {
            if (Owner == null) return;
            OnUnequipped();
            Owner = null;
        }

        protected virtual void OnEquipped() { }

        protected virtual void OnUpdate() { }

        protected virtual void OnUnequipped() { }

        /// <summary>Adds the values to the owner's stats.</summary>
        protected void AttachStatBonus(Characters.Stat.Values values)
        {
            if (Owner != null && Owner.stat != null && values != null)
            {
                Owner.stat.AttachValues(values);
            }
        }

        /// <summary>Takes the values back off the owner's stats.</summary>
        protected void DetachStatBonus(Characters.Stat.Values values)
        {
            if (Owner != null && Owner.stat != null && values != null)
            {
                Owner.stat.DetachValues(values);
            }
        }
    }
}
