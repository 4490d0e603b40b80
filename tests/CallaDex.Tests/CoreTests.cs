/*
 * Checks shared plug-in pieces on a player from Game: an item that converts attack while held, the
 * custom buff HUD with its timed and untimed entries, and the health helper's keep-alive option.
 * Time moves only through StandInLoop.
 */
using CallaDex.Core;
using Characters.Stat;
using UnityEngine;
using Xunit;

namespace CallaDex.Tests
{
    public class CoreTests
    {
        [Fact]
        public void BipolarityConvertsAttackWhileHeldAndUndoesItOnDiscard()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_05_Bipolarity");
            // One second of running gives the item time to switch on its attack bonus before it is
            // read.
            StandInLoop.Run(1f);
            Assert.Equal(1.25, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.25, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.True(player.GetComponent<BuffHudView>().buffs.ContainsKey("Bipolarity_Active"));

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void TimedBuffEndsByItselfAndUntimedStaysUntilHidden()
        {
            var player = Game.Player();
            // A one-second entry with number 3, and an untimed entry (duration 0) that stays until
            // hidden.
            CustomBuffHud.ShowBuff(player, "timed", null, 1f, 3);
            CustomBuffHud.ShowBuff(player, "kept", null, 0f);
            var hud = player.GetComponent<BuffHudView>();
            Assert.Equal(3, hud.buffs["timed"].number);

            StandInLoop.Run(0.5f);
            // Showing it again at 0.5 seconds resets its timer to one second and updates the
            // number, so it is still there at 1.3 seconds and gone by 1.7.
            CustomBuffHud.ShowBuff(player, "timed", null, 1f, 4);
            StandInLoop.Run(0.8f);
            Assert.Equal(4, hud.buffs["timed"].number);
            StandInLoop.Run(0.4f);
            Assert.False(hud.buffs.ContainsKey("timed"));
            Assert.True(hud.buffs.ContainsKey("kept"));

            CustomBuffHud.HideBuff(player, "kept");
            Assert.Empty(hud.buffs);
        }

        [Fact]
        public void TakeHealthKillsOnlyWithoutKeepAlive()
        {
            var player = Game.Player();
            // With keep-alive, 500 damage stops at 1 health; without it the player dies.
            SafeHealthHelper.TakeHealth(player, 500, true);
            Assert.Equal(1.0, player.health.currentHealth);
            SafeHealthHelper.TakeHealth(player, 500, false);
            Assert.True(player.health.dead);
        }
    }
}
