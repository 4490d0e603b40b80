/*
 * Loads as a BepInEx plugin: when Unity calls Awake, it applies every Harmony patch in its
 * assembly and then appends item definitions to the shared CustomItems.CustomItems.Items
 * collection, which the CustomItems dependency reads. Awake runs the whole flow in order: it
 * stores the logger in a static field, patches, registers, then logs the collection size. Items in
 * categories 1 through 8 each supply one definition through Create. Each category 9 item supplies
 * a base and an upgraded definition through CreateBase and CreateUpgraded, so ninety definitions
 * are added in all.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using CustomItems;
using CallaDex.Core;
using CallaDex.Items.Category1;
using CallaDex.Items.Category2;
using CallaDex.Items.Category3;
using CallaDex.Items.Category4;
using CallaDex.Items.Category5;
using CallaDex.Items.Category6;
using CallaDex.Items.Category7;
using CallaDex.Items.Category8;
using CallaDex.Items.Category9;

namespace CallaDex
{
    /// <summary>
    /// The GUID, name and version constants below feed this attribute. BepInEx identifies the
    /// plugin by its GUID, so changing that string makes the loader treat this as a different
    /// plugin.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("CustomItems", "1.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also reused as the Harmony instance id in Awake, so the patches applied by this plugin
        /// are grouped under the same identifier.
        /// </summary>
        public const string PluginGuid = "com.galvonix.skulcustomitems";
        public const string PluginName = "CallaDex";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Static so item classes elsewhere in the assembly can log through Plugin.Log. It stays
        /// null until Awake assigns it, so nothing should log through it before the plugin has
        /// woken.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// Runs once when Unity initialises the plugin component. Patches are applied before items
        /// are registered, so any patched game code is already in place when the item definitions
        /// are built and added.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Log.LogInfo("[CallaDex] Initializing 100% CallaDex...");

            // 1. Apply Harmony Patches
            var harmony = new Harmony(PluginGuid);
            // PatchAll with no arguments scans the calling assembly for classes marked with
            // Harmony patch attributes and applies each of them. An exception thrown here would
            // end Awake before any item is registered.
            harmony.PatchAll();

            // 2. Register Categories 1 through 9
            RegisterCustomItems();

            // Reports the size of the whole shared collection, which is not limited to the entries
            // this method added.
            Log.LogInfo($"[{PluginName}] Successfully registered items. Total CustomItems count: {CustomItems.CustomItems.Items.Count}");
        }

        /// <summary>
        /// Adds definitions in a fixed order, category by category and by item number. Nothing here
        /// checks whether an item is already present, so calling this method a second time would
        /// add every definition again.
        /// </summary>
        private void RegisterCustomItems()
        {
            // Category 1 (Item_01 ~ Item_09)
            CustomItems.CustomItems.Items.Add(Item_01_FadedWatchCase.Create());
            CustomItems.CustomItems.Items.Add(Item_02_Hesed.Create());
            CustomItems.CustomItems.Items.Add(Item_03_Defilement.Create());
            CustomItems.CustomItems.Items.Add(Item_04_NyxDivergence.Create());
            CustomItems.CustomItems.Items.Add(Item_05_Bipolarity.Create());
            CustomItems.CustomItems.Items.Add(Item_06_GrudgeLedger.Create());
            CustomItems.CustomItems.Items.Add(Item_07_Overheat.Create());
            CustomItems.CustomItems.Items.Add(Item_08_SuperluminalCapacitor.Create());
            CustomItems.CustomItems.Items.Add(Item_09_PerpetualServomotor.Create());

            // Category 2 (Item_10 ~ Item_18)
            CustomItems.CustomItems.Items.Add(Item_10_FourLeafClover.Create());
            CustomItems.CustomItems.Items.Add(Item_11_Resolve.Create());
            CustomItems.CustomItems.Items.Add(Item_12_OnceABlessing.Create());
            CustomItems.CustomItems.Items.Add(Item_13_CloseCombatTactics.Create());
            CustomItems.CustomItems.Items.Add(Item_14_Equality.Create());
            CustomItems.CustomItems.Items.Add(Item_15_GatheringRancor.Create());
            CustomItems.CustomItems.Items.Add(Item_16_FeatherOfProof.Create());
            CustomItems.CustomItems.Items.Add(Item_17_BurnedWhite.Create());
            CustomItems.CustomItems.Items.Add(Item_18_ClearMirrorWater.Create());

            // Category 3 (Item_19 ~ Item_27)
            CustomItems.CustomItems.Items.Add(Item_19_PhysicalInterferenceBarrier.Create());
            CustomItems.CustomItems.Items.Add(Item_20_BloodCollectorPack.Create());
            CustomItems.CustomItems.Items.Add(Item_21_RenoirGabardineCoat.Create());
            CustomItems.CustomItems.Items.Add(Item_22_TornBloodBag.Create());
            CustomItems.CustomItems.Items.Add(Item_23_TearsDrop.Create());
            CustomItems.CustomItems.Items.Add(Item_24_UltraTenacity.Create());
            CustomItems.CustomItems.Items.Add(Item_25_TenacityPill.Create());
            CustomItems.CustomItems.Items.Add(Item_26_BudgetKCorpAmpoule.Create());
            CustomItems.CustomItems.Items.Add(Item_27_FragileArtillery.Create());

            // Category 4 (Item_28 ~ Item_36)
            CustomItems.CustomItems.Items.Add(Item_28_HighElasticSteelShoes.Create());
            CustomItems.CustomItems.Items.Add(Item_29_HarpoonProstheticLeg.Create());
            CustomItems.CustomItems.Items.Add(Item_30_GreenElytra.Create());
            CustomItems.CustomItems.Items.Add(Item_31_LegStrengthWu.Create());
            CustomItems.CustomItems.Items.Add(Item_32_ScarletMoths.Create());
            CustomItems.CustomItems.Items.Add(Item_33_ShadowGat.Create());
            CustomItems.CustomItems.Items.Add(Item_34_FierceTigerShot.Create());
            CustomItems.CustomItems.Items.Add(Item_35_HauntedShoes.Create());
            CustomItems.CustomItems.Items.Add(Item_36_DarkClouds.Create());

            // Category 5 (Item_37 ~ Item_45)
            CustomItems.CustomItems.Items.Add(Item_37_MirrorFlower.Create());
            CustomItems.CustomItems.Items.Add(Item_38_IntertwinedTime.Create());
            CustomItems.CustomItems.Items.Add(Item_39_ResonantVibration.Create());
            CustomItems.CustomItems.Items.Add(Item_40_ForcedEntanglement.Create());
            CustomItems.CustomItems.Items.Add(Item_41_ToTheBoundKing.Create());
            CustomItems.CustomItems.Items.Add(Item_42_Kaleidoscope.Create());
            CustomItems.CustomItems.Items.Add(Item_43_EnemyBreakthrough.Create());
            CustomItems.CustomItems.Items.Add(Item_44_PieceOfFate.Create());
            CustomItems.CustomItems.Items.Add(Item_45_TheSeventhMagicBullet.Create());

            // Category 6 (Item_46 ~ Item_54)
            CustomItems.CustomItems.Items.Add(Item_46_BurningIntellect.Create());
            CustomItems.CustomItems.Items.Add(Item_47_MidwinterNightsNightmare.Create());
            CustomItems.CustomItems.Items.Add(Item_48_HeatedHammer.Create());
            CustomItems.CustomItems.Items.Add(Item_49_WholeBloodFlask.Create());
            CustomItems.CustomItems.Items.Add(Item_50_MillenniumHearth.Create());
            CustomItems.CustomItems.Items.Add(Item_51_ApproachingRuin.Create());
            CustomItems.CustomItems.Items.Add(Item_52_VividHues.Create());
            CustomItems.CustomItems.Items.Add(Item_53_SwordMarkAfterimage.Create());
            CustomItems.CustomItems.Items.Add(Item_54_BloodMist.Create());

            // Category 7 (Item_55 ~ Item_63)
            CustomItems.CustomItems.Items.Add(Item_55_CustomMade.Create());
            CustomItems.CustomItems.Items.Add(Item_56_GearWheel.Create());
            CustomItems.CustomItems.Items.Add(Item_57_RefractingGlassTube.Create());
            CustomItems.CustomItems.Items.Add(Item_58_OverchargedBattery.Create());
            CustomItems.CustomItems.Items.Add(Item_59_DuelManual3.Create());
            CustomItems.CustomItems.Items.Add(Item_60_SpecialContract.Create());
            CustomItems.CustomItems.Items.Add(Item_61_EyeOfProphecy.Create());
            CustomItems.CustomItems.Items.Add(Item_62_AcceleratingFuture.Create());
            CustomItems.CustomItems.Items.Add(Item_63_DesperateHunger.Create());

            // Category 8 (Item_64 ~ Item_72)
            CustomItems.CustomItems.Items.Add(Item_64_ForcedWeight.Create());
            CustomItems.CustomItems.Items.Add(Item_65_CannedIceCream.Create());
            CustomItems.CustomItems.Items.Add(Item_66_RebateToken.Create());
            CustomItems.CustomItems.Items.Add(Item_67_SharpNeedleAndThread.Create());
            CustomItems.CustomItems.Items.Add(Item_68_ImplicitContractRenewal.Create());
            CustomItems.CustomItems.Items.Add(Item_69_MarkOfTheNeedleKing.Create());
            CustomItems.CustomItems.Items.Add(Item_70_RedTangledCobweb.Create());
            CustomItems.CustomItems.Items.Add(Item_71_BongiDoll.Create());
            CustomItems.CustomItems.Items.Add(Item_72_Wealth.Create());

            // Category 9 (Item_73 ~ Item_81)
            CustomItems.CustomItems.Items.Add(Item_73_EntranceBoombox.CreateBase());
            // Category 9 items register two entries each, the base form immediately followed by
            // its upgraded form. This block therefore adds eighteen definitions for nine items.
            CustomItems.CustomItems.Items.Add(Item_73_EntranceBoombox.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_74_AngelsCut.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_74_AngelsCut.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_75_CatSteps.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_75_CatSteps.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_76_DirectiveTerminal.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_76_DirectiveTerminal.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_77_CocoonCrying.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_77_CocoonCrying.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_78_MasterOfBlackBeasts.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_78_MasterOfBlackBeasts.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_79_LuensMask.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_79_LuensMask.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_80_UnstableManifestation.CreateBase());
            CustomItems.CustomItems.Items.Add(Item_80_UnstableManifestation.CreateUpgraded());
            CustomItems.CustomItems.Items.Add(Item_81_SealedSword.CreateBase());
            // Leaving out an upgraded entry would leave that definition unregistered while its
            // base form still appears.
            CustomItems.CustomItems.Items.Add(Item_81_SealedSword.CreateUpgraded());
        }
    }
}
