/*
 * Forwards destructible items to the rebate token before ItemInventory.Discard(Item) runs, so the
 * item and inventory are inspected before the discard takes effect.
 */
using HarmonyLib;
using Characters.Gear.Items;
using Characters.Player;
using Characters.Gear;

namespace CallaDex.Items.Category8
{
    [HarmonyPatch(typeof(ItemInventory), "Discard", new System.Type[] { typeof(Item) })]
    public static class ItemInventory_Discard_Rebate_Patch
    {
        [HarmonyPrefix]
        public static void Prefix(ItemInventory __instance, Item item)
        {
            if (__instance != null && item != null && item.destructible)
            {
                Item_66_Behavior.NotifyItemDiscarded(__instance, item);
            }
        }
    }
}
