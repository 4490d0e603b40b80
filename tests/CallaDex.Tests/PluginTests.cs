/*
 * Loads the game, then checks that ninety distinctly named custom items exist and that exactly
 * five methods are patched, each listing the plugin's GUID among its patch owners.
 */
using System.Linq;
using HarmonyLib;
using Xunit;

namespace CallaDex.Tests
{
    public class PluginTests
    {
        [Fact]
        public void AwakeRegistersNinetyItemsAndAppliesEveryPatch()
        {
            Game.Load();
            var names = CustomItems.CustomItems.Items.Select(r => r.name).ToList();
            Assert.Equal(90, names.Count);
            Assert.Equal(90, names.Distinct().Count());
            // Ids 73 to 81 make nine ids, so eighteen names are checked: exactly one with the _2
            // suffix and one without per id.
            for (int id = 73; id <= 81; id++)
            {
                Assert.Single(names, n => n.StartsWith($"GalvoNix_{id}_") && !n.EndsWith("_2"));
                Assert.Single(names, n => n.StartsWith($"GalvoNix_{id}_") && n.EndsWith("_2"));
            }

            var patched = Harmony.GetAllPatchedMethods().ToList();
            Assert.Equal(5, patched.Count);
            foreach (var method in patched)
                Assert.Contains(Harmony.GetPatchInfo(method).Owners, o => o == Plugin.PluginGuid);
        }
    }
}
