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

        private static Character Enemy(Character.Type type = Character.Type.Normal)
        {
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            enemy.type = type;
            return enemy;
        }

        private static double Hit(Character attacker, Character target, double amount) =>
            attacker.Attack(target, new Damage(attacker, amount, Damage.MotionType.Basic));

        [Theory]
        [InlineData("GalvoNix_74_AngelsCut", 1.15, 3f, "AngelsCut_Buff")]
        [InlineData("GalvoNix_74_AngelsCut_2", 1.35, 5f, "CaskSpirits_Buff")]
        public void AngelsCutKillGivesSpeedForItsTimeAndUndoesOnDiscard(string name, double speed, float seconds, string buff)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            Hit(player, Enemy(), 100000);
            Assert.Equal(speed, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(speed, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.True(player.GetComponent<BuffHudView>().buffs.ContainsKey(buff));

            StandInLoop.Run(seconds + 0.3f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);

            Hit(player, Enemy(), 100000);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void CaskSpiritsTriggersOnTenthBossHitAndAmplifiesDamageOnlyWhileActive()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_74_AngelsCut_2");
            var boss = Enemy(Character.Type.Boss);
            for (int i = 0; i < 5; i++) Hit(player, Enemy(), 1);
            for (int i = 0; i < 9; i++) Hit(player, boss, 1);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(9, player.GetComponent<BuffHudView>().buffs["CaskSpirits_Hits"].number);

            Assert.Equal(1.0, Hit(player, boss, 1), 3);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(11.5, Hit(player, boss, 10), 3);
            StandInLoop.Run(5.3f);
            Assert.Equal(10.0, Hit(player, boss, 10), 3);
        }

        [Theory]
        [InlineData("GalvoNix_75_CatSteps", 1.20, 0.15, 0, 0.0)]
        [InlineData("GalvoNix_75_CatSteps_2", 1.35, 0.25, 1, 0.35)]
        public void CatStepsGivesBonusOnlyInTheAirAndUndoesOnDiscard(string name, double speed, double crit, int airJumps, double critDamage)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            Assert.Equal(airJumps, player.movement.airJumpCount);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            Assert.Equal(speed, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(crit, player.stat.Get(Category.PercentPoint, Kind.CriticalChance), 3);
            Assert.Equal(critDamage, player.stat.Get(Category.PercentPoint, Kind.CriticalDamage), 3);

            player.movement.isGrounded = true;
            StandInLoop.Step(0.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(0, player.movement.airJumpCount);
            Assert.Equal(0.0, player.stat.Get(Category.PercentPoint, Kind.CriticalChance), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }
    }
}
