/*
 * Drives each category-nine custom item through its trigger, its timed expiry and its discard,
 * checking stats, dealt damage, shields, statuses and HUD buff entries on a player built by Game.
 * Small helpers are shared: EnterMap loads an empty map, Enemy makes a bare target, Hit sends
 * basic-motion damage and returns what Attack reports, and Inflict applies a status through the
 * enemy's status component. Time only passes through StandInLoop, so each timed effect is checked
 * by running a little past its length. Most tests end by discarding the item and expecting stats
 * back at 1.0 and an empty buff HUD.
 */
using CallaDex.Core;
using Characters;
using Characters.Stat;
using UnityEngine;
using Xunit;

namespace CallaDex.Tests
{
    public class Category9Tests
    {
        /// <summary>
        /// Loads a fresh empty map through the level manager singleton; tests use it to fire
        /// map-entry triggers or to check that an effect ends on map load.
        /// </summary>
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
            // The map-entry trigger is what grants the shield and the attack bonus, so equipping
            // alone is not enough for the asserts below.
            EnterMap();
            Assert.Equal(shield, player.health.shield.amount, 3);
            Assert.Equal(attack, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(attack, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // The second variant also lowers damage taken (0.85); the first leaves it at 1.0.
            Assert.Equal(taking, player.stat.GetFinal(Kind.TakingDamage), 3);

            // Runs half a second past the shield's length so the expiry has surely happened; the
            // attack bonus must end together with the shield.
            StandInLoop.Run(seconds + 0.5f);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            // Re-entering grants a fresh shield, so the discard below is checked against an active
            // effect rather than one that already ran out.
            EnterMap();
            player.playerComponents.inventory.item.Discard(item);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        /// <summary>
        /// A bare character whose type defaults to Normal; CaskSpirits passes Boss to test its
        /// boss-only counter.
        /// </summary>
        private static Character Enemy(Character.Type type = Character.Type.Normal)
        {
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            enemy.type = type;
            return enemy;
        }

        /// <summary>
        /// Sends basic-motion damage and returns the value Attack reports, which the damage asserts
        /// compare against the raw amount (for example 10 in, 11.5 out means a 15% amplification).
        /// </summary>
        private static double Hit(Character attacker, Character target, double amount) =>
            attacker.Attack(target, new Damage(attacker, amount, Damage.MotionType.Basic));

        [Theory]
        [InlineData("GalvoNix_74_AngelsCut", 1.15, 3f, "AngelsCut_Buff")]
        [InlineData("GalvoNix_74_AngelsCut_2", 1.35, 5f, "CaskSpirits_Buff")]
        public void AngelsCutKillGivesSpeedForItsTimeAndUndoesOnDiscard(string name, double speed, float seconds, string buff)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            // 100000 damage is only meant to kill the target outright, which is the trigger for
            // the speed buff.
            Hit(player, Enemy(), 100000);
            Assert.Equal(speed, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(speed, player.stat.GetFinal(Kind.MovementSpeed), 3);
            // The upgraded variant shows its buff under the CaskSpirits_Buff key rather than
            // AngelsCut_Buff.
            Assert.True(player.GetComponent<BuffHudView>().buffs.ContainsKey(buff));

            StandInLoop.Run(seconds + 0.3f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);

            // A second kill re-arms the buff so that discarding is tested while it is active.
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
            // Hits on normal enemies must not advance the counter, so after nine boss hits it
            // reads 9, not 14.
            for (int i = 0; i < 5; i++) Hit(player, Enemy(), 1);
            for (int i = 0; i < 9; i++) Hit(player, boss, 1);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(9, player.GetComponent<BuffHudView>().buffs["CaskSpirits_Hits"].number);

            // The tenth boss hit starts the effect but is not amplified itself, returning 1.0 for
            // 1 damage.
            Assert.Equal(1.0, Hit(player, boss, 1), 3);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.MovementSpeed), 3);
            // While active, 10 damage becomes 11.5, an amplification of 1.15.
            Assert.Equal(11.5, Hit(player, boss, 10), 3);
            // 5.3 seconds passes the effect's length (5 seconds for the upgraded item in the first
            // theory), after which damage is back to 10.0.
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
            // The upgraded variant adds one air jump on equip; discarding must bring the count
            // back to 0.
            Assert.Equal(airJumps, player.movement.airJumpCount);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            // Leaving the ground only takes effect after a step, so each change of isGrounded is
            // followed by StandInLoop.Step.
            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            Assert.Equal(speed, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // Critical chance and critical damage are read as percent-point values, so 0.15 means
            // fifteen points, not a multiplier.
            Assert.Equal(crit, player.stat.Get(Category.PercentPoint, Kind.CriticalChance), 3);
            Assert.Equal(critDamage, player.stat.Get(Category.PercentPoint, Kind.CriticalDamage), 3);

            player.movement.isGrounded = true;
            StandInLoop.Step(0.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            // Goes airborne again so the discard is tested while the in-air bonus is active.
            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(0, player.movement.airJumpCount);
            Assert.Equal(0.0, player.stat.Get(Category.PercentPoint, Kind.CriticalChance), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Theory]
        [InlineData("GalvoNix_76_DirectiveTerminal", 1.25, 1.0, 1.0, 1.30, 4f)]
        [InlineData("GalvoNix_76_DirectiveTerminal_2", 1.55, 1.35, 1.65, 1.65, 5f)]
        public void DirectiveTerminalBasicHitSoonAfterSkillGivesAttackForItsTimeAndUndoesOnDiscard(
            string name, double cooldown, double cast, double physical, double magic, float seconds)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            // The cooldown and cast speed bonuses are passive and apply straight after equipping;
            // the first variant leaves cast speed at 1.0.
            Assert.Equal(cooldown, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(cast, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
            Hit(player, Enemy(), 1);
            // A basic hit with no skill used beforehand does not trigger the attack bonus.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            player.StartAction(Game.Skill(player, 5f));
            // 2.9 seconds after starting the skill is still soon enough for a later basic hit to
            // trigger the bonus.
            StandInLoop.Run(2.9f);
            // A skill-motion hit does not trigger it; only the basic hits that follow do.
            player.Attack(Enemy(), new Damage(player, 1, Damage.MotionType.Skill));
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Hit(player, Enemy(), 1);
            // A second basic hit in the window must not stack the bonus beyond its single value
            // checked below.
            Hit(player, Enemy(), 1);
            // The first variant raises only magic attack (physical stays 1.0, magic 1.30); the
            // second raises both to 1.65.
            Assert.Equal(physical, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(magic, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            StandInLoop.Run(seconds + 0.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // By now the window after the skill has passed, so a basic hit no longer re-triggers
            // the bonus.
            Hit(player, Enemy(), 1);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            player.StartAction(Game.Skill(player, 5f));
            Hit(player, Enemy(), 1);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Theory]
        [InlineData("GalvoNix_77_CocoonCrying", 1.12, 0.0)]
        [InlineData("GalvoNix_77_CocoonCrying_2", 1.28, 0.2)]
        public void CocoonCryingBasicHitsPoisonAndPoisonedTargetsTakeMoreUntilDiscard(string name, double amp, double crit)
        {
            // Seeds Unity's random source so the poison roll sequence, and so the number of hits
            // needed below, is the same on every run.
            UnityEngine.Random.source = new System.Random(77);
            var player = Game.Player();
            var item = Game.Equip(player, name);
            var enemy = Enemy();
            double multiplier = 0, chance = 0;
            // Records the percent multiplier and critical chance of every outgoing damage at
            // priority 100, so later asserts read the values of the most recent hit.
            player.onGiveDamage.Add(100, (ITarget t, ref Damage d) => { multiplier = d.percentMultiplier; chance = d.criticalChance; return false; });
            // Twenty skill hits must never poison; only basic hits can.
            for (int i = 0; i < 20; i++) player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            Assert.False(enemy.status.poisoned);
            int hits = 0;
            while (!enemy.status.poisoned && hits++ < 200) Hit(player, enemy, 1);
            Assert.True(enemy.status.poisoned);
            // The hit that applies the poison is not amplified, so its recorded multiplier is
            // still 1.0.
            Assert.Equal(1.0, multiplier, 3);

            player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            Assert.Equal(amp, multiplier, 3);
            // The first variant adds no critical chance (0.0); the upgraded one adds 0.2 against
            // poisoned targets.
            Assert.Equal(crit, chance, 3);
            player.playerComponents.inventory.item.Discard(item);
            Hit(player, enemy, 1);
            Assert.Equal(1.0, multiplier, 3);
            // After discarding, a hit on the still-poisoned enemy records 1.0 and 0.0, so the
            // effect is fully undone.
            Assert.Equal(0.0, chance, 3);
        }

        [Theory]
        [InlineData("GalvoNix_78_MasterOfBlackBeasts", 1.25, 8, 0.85, 3f, 10.0)]
        [InlineData("GalvoNix_78_MasterOfBlackBeasts_2", 1.50, 6, 0.70, 2f, 12.0)]
        public void BlackBeastsEveryNthBasicHitCutsCoolingSkillsThenRestsAndUndoesOnDiscard(
            string name, double speed, int hits, float left, float rest, double dealt)
        {
            var player = Game.Player();
            // Keeps the skill's cooldown timer; Consume starts it, and its remaining time is read
            // after Equip, whose 0.1-second step has already ticked it.
            var cooldown = Game.Skill(player, 10f).cooldown.time;
            cooldown.Consume();
            var item = Game.Equip(player, name);
            float full = cooldown.remainTime;
            var enemy = Enemy();
            Assert.Equal(speed, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // Hits-1 skill hits and hits-1 basic hits must leave the cooldown untouched; skill
            // hits do not count toward the Nth basic hit.
            for (int i = 1; i < hits; i++) player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            for (int i = 1; i < hits; i++) Hit(player, enemy, 1);
            Assert.Equal(full, cooldown.remainTime, 3);

            Hit(player, enemy, 1);
            // The Nth basic hit scales the remaining cooldown by left; if full were 10, the first
            // variant would leave 8.5.
            Assert.Equal(full * left, cooldown.remainTime, 3);
            // The dealt value is 10.0 for the first variant and 12.0 for the upgraded one, which
            // amplifies the hit after the cut.
            Assert.Equal(dealt, Hit(player, enemy, 10), 3);
            for (int i = 0; i < hits; i++) Hit(player, enemy, 1);
            // During the rest period a further full count of basic hits must not cut the cooldown
            // again.
            Assert.Equal(full * left, cooldown.remainTime, 3);

            StandInLoop.Run(rest + 0.1f);
            for (int i = 0; i < hits; i++) Hit(player, enemy, 1);
            // After the rest the timer has run down rest+0.1 seconds, then the next cut scales it
            // again; with full 10 and the first variant, (8.5-3.1)*0.85 = 4.59.
            Assert.Equal((full * left - rest - 0.1f) * left, cooldown.remainTime, 3);
            StandInLoop.Run(4.2f);
            // Another 4.2 seconds later, the upgraded amplification has ended and 10 damage deals
            // 10.0.
            Assert.Equal(10.0, Hit(player, enemy, 10), 3);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        /// <summary>
        /// Applies a status of the given kind to the enemy with the player as its source, the
        /// trigger that the LuensMask and SealedSword tests count.
        /// </summary>
        private static void Inflict(Character player, Character enemy, CharacterStatus.Kind kind) =>
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(kind));

        [Theory]
        [InlineData("GalvoNix_79_LuensMask", 1.35, 0.3, true)]
        [InlineData("GalvoNix_79_LuensMask", 1.35, 0.4, false)]
        [InlineData("GalvoNix_79_LuensMask_2", 1.75, 0.6, true)]
        public void LuensMaskGivesAttackAndWoundsOnSkillHitsByChance(string name, double attack, double roll, bool wounds)
        {
            var player = Game.Player();
            var item = Game.Equip(player, name);
            Assert.Equal(attack, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // Swaps Random's source for one that always rolls the given value, so the wound chance
            // gives a fixed result: the base item wounds on a 0.3 roll but not on 0.4, and the
            // upgrade wounds on 0.6.
            Random.source = new Rolls(roll);
            var enemy = Enemy();
            Hit(player, enemy, 1);
            // Basic hits never wound, whatever the roll.
            Assert.False(enemy.status.wounded);
            player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            // Restores an unseeded source so the fixed roll cannot leak into later code or tests.
            Random.source = new System.Random();
            Assert.Equal(wounds, enemy.status.wounded);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
        }

        /// <summary>
        /// A random source whose NextDouble always returns the value it was built with; no other
        /// method is overridden.
        /// </summary>
        private class Rolls : System.Random
        {
            private readonly double _value;
            public Rolls(double value) { _value = value; }
            public override double NextDouble() => _value;
        }

        [Fact]
        public void LuensMaskUpgradedAmplifiesBleedingTargetForFiveSecondsOrUntilMapLoad()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_79_LuensMask_2");
            var enemy = Enemy();
            Inflict(player, enemy, CharacterStatus.Kind.Bleed);
            // Against a bleeding target 10 damage becomes 12.5 (1.25), while a target that is not
            // bleeding takes a plain 10.0.
            Assert.Equal(12.5, Hit(player, enemy, 10), 3);
            Assert.Equal(10.0, Hit(player, Enemy(), 10), 3);
            // 5.1 seconds passes the five-second window, so the same enemy no longer takes extra
            // damage and the buff leaves the HUD.
            StandInLoop.Run(5.1f);
            Assert.Equal(10.0, Hit(player, enemy, 10), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);

            Inflict(player, enemy, CharacterStatus.Kind.Bleed);
            // Loading a map ends the amplification even though the bleed was just applied.
            EnterMap();
            Assert.Equal(10.0, Hit(player, enemy, 10), 3);
            Inflict(player, enemy, CharacterStatus.Kind.Bleed);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(10.0, Hit(player, enemy, 10), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void UnstableManifestationAmplifiesPerMasterpieceUpToFiveAndUndoesOnDiscard()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_80_UnstableManifestation");
            var inventory = player.playerComponents.inventory.item;
            // The asserts fit 4% per stack: 10.4 is one stack, 11.2 is three after one masterpiece
            // item, and 12.0 with five stacks shows the cap even after more items.
            Assert.Equal(10.4, Hit(player, Enemy(), 10), 3);
            var masterpiece = new CustomItems.CustomItemReference
            {
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.masterpiece,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.masterpiece,
            };
            inventory.TryEquip(masterpiece.CreateItem());
            Assert.Equal(11.2, Hit(player, Enemy(), 10), 3);
            inventory.TryEquip(masterpiece.CreateItem());
            inventory.TryEquip(masterpiece.CreateItem());
            Assert.Equal(12.0, Hit(player, Enemy(), 10), 3);
            Assert.Equal(5, player.GetComponent<BuffHudView>().buffs["UnstableManifestation_Amp"].number);

            inventory.Discard(item);
            Assert.Equal(10.0, Hit(player, Enemy(), 10), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void UnstableManifestationUpgradedAmplifiesAlwaysAndGivesCritDamageWhileOneEnemyRemains()
        {
            // The map and its two enemies are set up before the player so that the enemy count is
            // known when the item checks it.
            var map = new Level.Map();
            var last = Enemy();
            var other = Enemy();
            map.waveContainer.enemies.Add(last);
            map.waveContainer.enemies.Add(other);
            Singletons.Singleton<Services.Service>.Instance.levelManager.EnterMap(map);
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_80_UnstableManifestation_2");
            // The upgraded item amplifies every hit by 1.30 (10 becomes 13.0), with no critical
            // damage bonus while two enemies remain.
            Assert.Equal(13.0, Hit(player, last, 10), 3);
            Assert.Equal(0.0, player.stat.Get(Category.PercentPoint, Kind.CriticalDamage), 3);

            // Killing the other enemy leaves one; after a 0.3-second run the critical damage bonus
            // of 0.45 points is in place.
            Hit(player, other, 100000);
            StandInLoop.Run(0.3f);
            Assert.Equal(0.45, player.stat.Get(Category.PercentPoint, Kind.CriticalDamage), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(0.0, player.stat.Get(Category.PercentPoint, Kind.CriticalDamage), 3);
            Assert.Equal(10.0, Hit(player, last, 10), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void SealedSwordStacksAttackPerAilmentUpToFourForSixSecondsAndUndoesOnDiscard()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_81_SealedSword");
            var enemy = Enemy();
            // The item gives 1.45 magic attack on its own; each ailment adds 0.15 to both physical
            // and magic attack.
            Assert.Equal(1.45, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Inflict(player, enemy, CharacterStatus.Kind.Stun);
            Assert.Equal(1.15, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.60, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // Five more ailments, including a repeated Stun, on top of the first; physical attack
            // stops at 1.60, four stacks of 0.15, so the cap is four.
            foreach (var kind in new[] { CharacterStatus.Kind.Stun, CharacterStatus.Kind.Burn, CharacterStatus.Kind.Wound, CharacterStatus.Kind.Poison })
                Inflict(player, enemy, kind);
            Assert.Equal(1.60, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // After 6.1 seconds every stack has ended, leaving only the passive 1.45 magic attack.
            StandInLoop.Run(6.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.45, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            // Inflicted on a new enemy so that the discard below is tested with a stack active.
            Inflict(player, Enemy(), CharacterStatus.Kind.Stun);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void SealedSwordUpgradedAmplifiesPerAilmentAndSpeedsSkillsForEightSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_81_SealedSword_2");
            var enemy = Enemy();
            Assert.Equal(1.90, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Inflict(player, enemy, CharacterStatus.Kind.Stun);
            // Any ailment gives skill cooldown speed 1.40 for the eight-second window.
            Assert.Equal(1.40, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            // Amplification fits 8% per ailment: one stack turns 10 into 10.8, and five ailments
            // capped at four stacks give 13.2.
            Assert.Equal(10.8, Hit(player, enemy, 10), 3);
            for (int i = 0; i < 4; i++) Inflict(player, enemy, CharacterStatus.Kind.Burn);
            Assert.Equal(13.2, Hit(player, enemy, 10), 3);
            StandInLoop.Run(8.1f);
            Assert.Equal(10.0, Hit(player, enemy, 10), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);

            Inflict(player, enemy, CharacterStatus.Kind.Stun);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Empty(player.GetComponent<BuffHudView>().buffs);
        }
    }
}
