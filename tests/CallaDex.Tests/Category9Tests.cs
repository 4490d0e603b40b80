using CallaDex.Core;
using Characters;
using Characters.Stat;
using UnityEngine;
using Xunit;

namespace CallaDex.Tests
{
    public class Category9Tests
    {
        private static void EnterMap() =>
            Singletons.Singleton<Services.Service>.Instance.levelManager.EnterMap(new Level.Map());

        [Theory]
        [InlineData("GalvoNix_73_EntranceBoombox", 12.0, 10f, 1.20, 1.0)]
        [InlineData("GalvoNix_73_EntranceBoombox_2", 25.0, 20f, 1.55, 0.85)]
        public void BoomboxShieldOnMapEntryGivesAttackUntilItExpiresAndUndoesOnDiscard(
            string name, double shield, float seconds, double attack, double taking)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            EnterMap();
            Assert.Equal(shield, player.health.shield.amount, 3);
            Assert.Equal(attack, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(attack, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(taking, player.stat.GetFinal(Kind.TakingDamage), 3);

            StandInLoop.Run(seconds + 0.5f);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            EnterMap();
            player.playerComponents.inventory.item.Discard(item);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }
    }
}
