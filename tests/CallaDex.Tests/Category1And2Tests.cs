/*
 * Each test builds a fresh player with Game.Player, equips one item by its key with Game.Equip and
 * then drives it with started actions, attached stat values, hits and time advanced through
 * StandInLoop. The checks read final stats through GetFinal, damage figures returned by Attack,
 * and entries in the player's BuffHudView. Several tests end by discarding the item through the
 * inventory and checking that stats return to 1.0. The helpers keep the setup short: Act makes a
 * typed action, Hit deals a 10-damage basic hit by default, and HasBuff looks up a buff key.
 */
using CallaDex.Core;
using Characters;
using Characters.Stat;
using UnityEngine;
using Xunit;
using Action = Characters.Actions.Action;

namespace CallaDex.Tests
{
    public class Category1And2Tests
    {
        /// <summary>
        /// The null-conditional makes a character without a BuffHudView read as having no buff,
        /// because null compared with true is false, so it does not throw.
        /// </summary>
        private static bool HasBuff(Character c, string key) => c.GetComponent<BuffHudView>()?.buffs.ContainsKey(key) == true;

        /// <summary>
        /// A bare Action with only its type set, on its own GameObject, is enough for StartAction
        /// to tell attacks, skills and dashes apart.
        /// </summary>
        private static Action Act(Action.Type type)
        {
            var a = new GameObject("Action").AddComponent<Action>();
            a.type = type;
            return a;
        }

        /// <summary>
        /// Returns what Attack reports, so tests compare damage directly. Defaulting to 10 makes
        /// factors easy to read: 13.5 means 10 × 1.35.
        /// </summary>
        private static double Hit(Character p, Character e, Damage.MotionType m = Damage.MotionType.Basic, double dmg = 10)
            => p.Attack(e, new Damage(p, dmg, m));

        [Fact]
        public void FadedWatchCaseGivesSpeedAndAlternationBuffsThenUndoesOnDiscard()
        {
            var p = Game.Player();
            var item = Game.Equip(p, "GalvoNix_01_FadedWatchCase");
            // Equipping alone lifts BasicAttackSpeed to 1.1; the alternation bonus comes on top of
            // this and lapses by itself later, leaving the 1.1 in place.
            Assert.Equal(1.1, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            p.StartAction(Act(Action.Type.Attack));
            // A one-second gap between the attack and the skill still counts as alternation: right
            // after the skill, attack speed reads 1.3.
            StandInLoop.Run(1f);
            p.StartAction(Act(Action.Type.Skill));
            Assert.Equal(1.3, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            p.StartAction(Act(Action.Type.Attack));
            Assert.Equal(1.3, p.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            // After 3.2 s both timed bonuses have lapsed, and the speeds fall back to the
            // equip-only 1.1 and 1.0.
            StandInLoop.Run(3.2f);
            Assert.Equal(1.1, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.SkillCooldownSpeed), 3);

            // A fresh skill-then-attack pair just before Discard puts both timed bonuses back on,
            // so the checks show that discarding removes active buffs as well as the permanent
            // 1.1, and leaves the buff view empty.
            p.StartAction(Act(Action.Type.Skill));
            p.StartAction(Act(Action.Type.Attack));
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Empty(p.GetComponent<BuffHudView>().buffs);
        }

        [Fact]
        public void HesedAddsExtraBonusOnlyWhileAttacksAreBalanced()
        {
            var p = Game.Player();
            var item = Game.Equip(p, "GalvoNix_02_Hesed");
            Assert.Equal(1.4, p.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.True(HasBuff(p, "Hesed_Balance"));
            // A constant +2 on PhysicalAttackDamage pulls it away from MagicAttackDamage. One step
            // lets the item react, after which MagicAttackDamage reads 1.15 and Hesed_Balance is
            // gone.
            var skew = new Values(new Value(Category.Constant, Kind.PhysicalAttackDamage, 2));
            p.stat.AttachValues(skew);
            StandInLoop.Step(0.1f);
            Assert.Equal(1.15, p.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.False(HasBuff(p, "Hesed_Balance"));
            // The skew is detached before Discard, so the final 1.0 reflects only the item's
            // removal.
            p.stat.DetachValues(skew);
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }

        [Fact]
        public void DefilementAmplifiesFirstHitAfterIdleThenCoolsDown()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            Game.Equip(p, "GalvoNix_03_Defilement");
            // The Ready buff shows only after one step has run following the equip.
            StandInLoop.Step(0.1f);
            Assert.True(HasBuff(p, "Defilement_Ready"));
            // The first hit is 10 × 1.35 = 13.5; a hit made right after it gets no bonus.
            Assert.Equal(13.5, Hit(p, e), 3);
            Assert.Equal(10, Hit(p, e), 3);
            // At 2 s after the amplified hit the bonus is still off, and by 5.5 s it is back, so
            // it recharges somewhere between the two.
            StandInLoop.Run(2f);
            Assert.Equal(10, Hit(p, e), 3);
            StandInLoop.Run(3.5f);
            Assert.Equal(13.5, Hit(p, e), 3);
        }

        [Fact]
        public void NyxDivergenceAmplifiesSkillCastWhileAllSkillsWereReady()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            var skill = Game.Skill(p, 5f);
            Game.Equip(p, "GalvoNix_04_NyxDivergence");
            Assert.True(HasBuff(p, "NyxDivergence_Ready"));
            // The cooldown is consumed before StartAction, yet the cast still counts as made while
            // all skills were ready: skill-motion hits read 10 × 1.3 = 13, while basic hits stay
            // at 10.
            skill.cooldown.time.Consume();
            p.StartAction(skill);
            Assert.Equal(13, Hit(p, e, Damage.MotionType.Skill), 3);
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Basic), 3);
            // Once the action ends and one step passes, the Ready buff is gone and skill hits are
            // plain. It returns after Run(5f), the cooldown the skill was given.
            p.EndAction(skill);
            StandInLoop.Step(0.1f);
            Assert.False(HasBuff(p, "NyxDivergence_Ready"));
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Skill), 3);
            StandInLoop.Run(5f);
            Assert.True(HasBuff(p, "NyxDivergence_Ready"));
        }

        [Fact]
        public void GrudgeLedgerStacksOnFiveBasicHitsAndResetsOnOtherTarget()
        {
            var p = Game.Player();
            Character e = Game.Enemy(), other = Game.Enemy();
            Game.Equip(p, "GalvoNix_06_GrudgeLedger");
            // Ten one-damage basic hits on one target give two stacks, one per five hits.
            for (int i = 0; i < 10; i++) Hit(p, e, dmg: 1);
            Assert.Equal(2, p.GetComponent<BuffHudView>().buffs["GrudgeLedger_Vengeance"].number);
            // With two stacks a skill hit becomes 13, a factor of 1.3.
            Assert.Equal(13, Hit(p, e, Damage.MotionType.Skill), 3);
            // A single basic hit on another enemy clears the buff entirely, not just the count
            // toward the next stack.
            Hit(p, other, dmg: 1);
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Skill), 3);
            Assert.False(HasBuff(p, "GrudgeLedger_Vengeance"));
        }

        [Fact]
        public void OverheatAddsCritChanceAndTurnsExcessIntoCritDamage()
        {
            var p = Game.Player();
            var item = Game.Equip(p, "GalvoNix_07_Overheat");
            Assert.Equal(1.1, p.stat.GetFinal(Kind.CriticalChance), 3);
            Assert.False(HasBuff(p, "Overheat_Burst"));
            // A +1.2 PercentPoint crit chance pushes the total past what the item converts. Half a
            // second later CriticalDamage reads 1.6 and Overheat_Burst shows 30.
            var crit = new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 1.2));
            p.stat.AttachValues(crit);
            StandInLoop.Run(0.5f);
            Assert.Equal(1.6, p.stat.GetFinal(Kind.CriticalDamage), 3);
            Assert.Equal(30, p.GetComponent<BuffHudView>().buffs["Overheat_Burst"].number);
            // After Discard, CriticalChance is 2.2: the base 1.0 plus the attached 1.2. So the
            // item's 0.1 is gone while the test's own value stays.
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.CriticalDamage), 3);
            Assert.Equal(2.2, p.stat.GetFinal(Kind.CriticalChance), 3);
        }

        [Fact]
        public void SuperluminalCapacitorAmplifiesSkillsByHalfTheSpeedBonusesCapped()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            var item = Game.Equip(p, "GalvoNix_08_SuperluminalCapacitor");
            Assert.Equal(1.5, p.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // The speed bonuses total 0.3 + 0.2 = 0.5, and half of that turns a 10 skill hit into
            // 12.5. Basic hits stay at 10.
            var speed = new Values(new Value(Category.PercentPoint, Kind.SkillAttackSpeed, 0.3), new Value(Category.PercentPoint, Kind.ChargingSpeed, 0.2));
            p.stat.AttachValues(speed);
            Assert.Equal(12.5, Hit(p, e, Damage.MotionType.Skill), 3);
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Basic), 3);
            // Another +1.0 ChargingSpeed brings the total to 1.5, whose half would be 0.75, yet
            // the skill hit reads only 14, so the bonus stops at 0.4.
            p.stat.AttachValues(new Values(new Value(Category.PercentPoint, Kind.ChargingSpeed, 1.0)));
            Assert.Equal(14, Hit(p, e, Damage.MotionType.Skill), 3);
            // The speed values are still attached after Discard, so a plain 10 shows the item
            // alone produced the amplification.
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Skill), 3);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }

        [Fact]
        public void PerpetualServomotorStacksOnAlternatingHitsAndResetsOnRepeat()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            Game.Equip(p, "GalvoNix_09_PerpetualServomotor");
            // These three hits alternate basic, skill, basic; the fourth alternating hit then
            // reads 11.8.
            Hit(p, e, Damage.MotionType.Basic);
            Hit(p, e, Damage.MotionType.Skill);
            Hit(p, e, Damage.MotionType.Basic);
            Assert.Equal(11.8, Hit(p, e, Damage.MotionType.Skill), 3);
            // The fifth hit repeats the skill motion and still reads 12.4, but it clears
            // Servomotor_Buff, so the next basic hit is a plain 10.
            Assert.Equal(12.4, Hit(p, e, Damage.MotionType.Skill), 3);
            Assert.False(HasBuff(p, "Servomotor_Buff"));
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Basic), 3);
            // After 5.2 s with no hits, a skill hit is plain as well.
            StandInLoop.Run(5.2f);
            Assert.Equal(10, Hit(p, e, Damage.MotionType.Skill), 3);
        }

        [Fact]
        public void FourLeafCloverForcesCritAfterFourPlainHits()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            Game.Equip(p, "GalvoNix_10_FourLeafClover");
            // The fourth plain hit still deals 10 but arms FourLeafClover_Crit. The fifth is
            // forced to crit, 10 × 1.5 = 15, and the count restarts, so one more plain hit leaves
            // the stack at 1.
            for (int i = 0; i < 3; i++) Hit(p, e);
            Assert.Equal(10, Hit(p, e), 3);
            Assert.True(HasBuff(p, "FourLeafClover_Crit"));
            Assert.Equal(15, Hit(p, e), 3);
            Assert.Equal(10, Hit(p, e), 3);
            Assert.Equal(1, p.GetComponent<BuffHudView>().buffs["FourLeafClover_Stack"].number);
        }

        [Fact]
        public void ResolveSpeedsUpForThreeSecondsAfterHittingEnemyAtHalfHealth()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            var item = Game.Equip(p, "GalvoNix_11_Resolve");
            // The 40-damage hit alone leaves MovementSpeed at 1.0; the 10-damage hit after it
            // triggers 1.3 movement and 1.2 attack speed.
            Hit(p, e, dmg: 40);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.MovementSpeed), 3);
            Hit(p, e);
            Assert.Equal(1.3, p.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(1.2, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            StandInLoop.Run(3.2f);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.MovementSpeed), 3);
            // A hit is made just before Discard, so the last check runs with the trigger freshly
            // met.
            Hit(p, e);
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.BasicAttackSpeed), 3);
        }

        [Fact]
        public void OnceABlessingRaisesCritFromBehindAndCritDamageAfterBackCrit()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            p.stat.AttachValues(new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 0.7)));
            Game.Equip(p, "GalvoNix_12_OnceABlessing");
            // With the enemy at x = 5 facing right, this hit reads 15, a crit. CriticalDamage then
            // rises to 1.25 for a time shorter than 3.2 s.
            e.transform.position = new Vector3(5, 0);
            e.lookingDirection = Character.LookingDirection.Right;
            Assert.Equal(15, Hit(p, e), 3);
            Assert.Equal(1.25, p.stat.GetFinal(Kind.CriticalDamage), 3);
            StandInLoop.Run(3.2f);
            Assert.Equal(1.0, p.stat.GetFinal(Kind.CriticalDamage), 3);
        }

        [Fact]
        public void CloseCombatTacticsAmplifiesHitsOnNearEnemiesOnly()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            Game.Equip(p, "GalvoNix_13_CloseCombatTactics");
            // At x = 4 the hit is amplified to 11.8, while at 4.5 it is plain, so the range limit
            // lies between the two.
            e.transform.position = new Vector3(4, 0);
            Assert.Equal(11.8, Hit(p, e), 3);
            e.transform.position = new Vector3(4.5f, 0);
            Assert.Equal(10, Hit(p, e), 3);
        }

        [Fact]
        public void EqualityRaisesCritChanceOnFarEnemies()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            var crit = new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 0.75));
            p.stat.AttachValues(crit);
            Game.Equip(p, "GalvoNix_14_Equality");
            // Placed at x = 6, the enemy takes a 15 crit with only 0.75 chance attached before the
            // equip.
            e.transform.position = new Vector3(6, 0);
            Assert.Equal(15, Hit(p, e), 3);
        }

        [Fact]
        public void GatheringRancorRaisesCritDamageByEnemyLostHealthCapped()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            p.stat.AttachValues(new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 1.0)));
            Game.Equip(p, "GalvoNix_15_GatheringRancor");
            // Each reading is a 10-damage crit, so 15.8 and 17.4 mean factors of 1.58 and 1.74.
            // The last hit uses 1 damage, so 1.86 reads as the factor itself.
            Assert.Equal(15, Hit(p, e), 3);
            e.health.currentHealth = 80;
            Assert.Equal(15.8, Hit(p, e), 3);
            e.health.currentHealth = 35;
            Assert.Equal(17.4, Hit(p, e), 3);
            e.health.currentHealth = 5;
            Assert.Equal(1.86, Hit(p, e, dmg: 1), 3);
        }

        [Fact]
        public void FeatherOfProofAmplifiesAndShieldsWhileOneEnemyRemains()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            // Level.Map.Instance is static, so the finally resets it to null; without that, later
            // tests would see this map and its enemy list.
            var map = new Level.Map();
            map.waveContainer.enemies.Add(e);
            Level.Map.Instance = map;
            try
            {
                Game.Equip(p, "GalvoNix_16_FeatherOfProof");
                Assert.True(HasBuff(p, "FeatherOfProof_Duel"));
                Assert.Equal(12.5, Hit(p, e), 3);
                // During the duel the player deals 12.5 and takes 7.5 from a 10-damage hit.
                Assert.Equal(7.5, Hit(e, p), 3);
                // A second enemy ends the damage bonus at once, while the buff is only gone after
                // 0.3 s of running.
                map.waveContainer.enemies.Add(Game.Enemy());
                Assert.Equal(10, Hit(p, e), 3);
                StandInLoop.Run(0.3f);
                Assert.False(HasBuff(p, "FeatherOfProof_Duel"));
            }
            finally { Level.Map.Instance = null; }
        }

        [Fact]
        public void BurnedWhiteStopsCritsAndAmplifiesByCritChance()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            p.stat.AttachValues(new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 1.0)));
            Game.Equip(p, "GalvoNix_17_BurnedWhite");
            // With crit chance raised, the hit reads 17 rather than a crit's 15, and
            // BurnedWhite_Amp shows 70.
            Assert.Equal(17, Hit(p, e), 3);
            Assert.Equal(70, p.GetComponent<BuffHudView>().buffs["BurnedWhite_Amp"].number);
        }

        [Fact]
        public void ClearMirrorWaterRaisesCritDamageAndCutsPlainHits()
        {
            var p = Game.Player();
            var e = Game.Enemy();
            var item = Game.Equip(p, "GalvoNix_18_ClearMirrorWater");
            // Plain hits are cut to 7; once crit chance is raised, the crit reads 17.75, against
            // 15 after Discard.
            Assert.Equal(7, Hit(p, e), 3);
            var crit = new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 1.0));
            p.stat.AttachValues(crit);
            Assert.Equal(17.75, Hit(p, e), 3);
            p.playerComponents.inventory.item.Discard(item);
            Assert.Equal(15, Hit(p, e), 3);
        }
    }
}
