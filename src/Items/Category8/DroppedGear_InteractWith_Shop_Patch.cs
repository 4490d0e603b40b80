/*
 * Detects successful shop purchases by comparing the gold balance before and after
 * DroppedGear.InteractWith, then reports each one to Item_65_Behavior.
 */
using HarmonyLib;
using Level;
using UnityEngine;
using Data;

namespace CallaDex.Items.Category8
{
    [HarmonyPatch(typeof(DroppedGear), "InteractWith")]
    public static class DroppedGear_InteractWith_Shop_Patch
    {
        // We need to detect if the purchase was successful.

        [HarmonyPrefix]
        public static void Prefix(DroppedGear __instance, out int __state)
        {
            // Harmony passes __state from Prefix to Postfix, carrying the gold balance from before
            // the interaction.
            __state = Data.GameData.Currency.gold != null ? Data.GameData.Currency.gold.balance : 0;
        }

        [HarmonyPostfix]
        public static void Postfix(DroppedGear __instance, Characters.Character character, int __state)
        {
            if (__instance != null && __instance.price > 0 && character != null)
            {
                int currentGold = Data.GameData.Currency.gold != null ? Data.GameData.Currency.gold.balance : 0;
                // Only a drop counts, e.g. 300 before and 240 after; an interaction that leaves
                // gold unchanged, or gear with no price, reports nothing.
                if (currentGold < __state)
                {
                    // Gold decreased, purchase successful!
                    Item_65_Behavior.NotifyShopPurchase(character);
                }
            }
        }
    }
}
