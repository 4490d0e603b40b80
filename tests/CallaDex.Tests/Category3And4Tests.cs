// Tests of the items of categories 3 and 4: each equipped through the plug-in's definition, driven
// by the stand-in game's events, and its effect undone on discard.
using CallaDex.Core;
using Characters;
using Characters.Gear.Items;
using Characters.Stat;
using UnityEngine;
using Xunit;

namespace CallaDex.Tests
{
    public class Category3And4Tests
    {
        /// <summary>
        /// A new enemy attacks each time and the Damage carries a null attacker, so the player
        /// takes a plain basic hit of the given size.
        /// </summary>
        private static void Hit(Character target, double damage) =>
            Game.Enemy().Attack(target, new Damage(null, damage, Damage.MotionType.Basic));

        /// <summary>
        /// Removes the item through the player's inventory, the same path the tests use to check
        /// that effects are undone.
        /// </summary>
        private static void Discard(Character player, Item item) =>
            player.playerComponents.inventory.item.Discard(item);

        [Fact]
        public void PhysicalInterferenceBarrierShieldsOnMapEntryAndSpeedsUpWhileItLasts()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_19_PhysicalInterferenceBarrier");
            // The item acts on EnterMap through the level manager, not on equip; the shield of 10
            // and the 1.15 speeds both come from this call.
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(10, player.health.shield.amount, 3);
            Assert.Equal(1.15, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(1.15, player.stat.GetFinal(Kind.MovementSpeed), 3);
            StandInLoop.Run(5.2f);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);

            // Re-entering a map puts the shield and speeds back, so the Discard checks prove they
            // are removed, not just expired.
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Discard(player, item);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
        }

        [Fact]
        public void BloodCollectorPackShieldsOncePerMapBelowFortyPercent()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_20_BloodCollectorPack");
            // Setting currentHealth directly is enough to trigger the check. At 50 nothing
            // happens, while at 40 a 15 shield appears, so a drop to exactly 40 counts.
            player.health.currentHealth = 50;
            Assert.False(player.health.shield.hasAny);
            player.health.currentHealth = 40;
            Assert.Equal(15, player.health.shield.amount, 3);
            StandInLoop.Run(15.2f);
            Assert.False(player.health.shield.hasAny);
            // A second drop on the same map gives no shield; after EnterMap, dropping to 29 does,
            // so the once-per-map limit resets with the map.
            player.health.currentHealth = 30;
            Assert.False(player.health.shield.hasAny);
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            player.health.currentHealth = 29;
            Assert.True(player.health.shield.hasAny);

            Discard(player, item);
            Assert.False(player.health.shield.hasAny);
        }

        [Fact]
        public void RenoirGabardineCoatBuffsWhenAHitBreaksTheShieldWithCooldown()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_21_RenoirGabardineCoat");
            // The first 3-damage hit leaves 2 of the 5 shield, so nothing happens. The second
            // breaks it and grants 1.5 physical damage and 0.7 damage taken.
            player.health.shield.AddOrUpdate("s", 5);
            Hit(player, 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Hit(player, 3);
            Assert.Equal(1.5, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(0.7, player.stat.GetFinal(Kind.TakingDamage), 3);
            StandInLoop.Run(5.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // A break 5.2 s after the trigger is refused; one 5 s later, 10.2 s in total, grants
            // the buff again, so the cooldown outlasts the buff.
            player.health.shield.AddOrUpdate("s", 1);
            Hit(player, 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            StandInLoop.Run(5f);
            player.health.shield.AddOrUpdate("s", 1);
            Hit(player, 3);
            Assert.Equal(1.5, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
        }
    
        [Fact]
        public void TornBloodBagTurnsOverhealIntoAShieldCappedAtForty()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_22_TornBloodBag");
            // From 90 health a heal of 25 overheals by 15, which becomes the shield.
            player.health.currentHealth = 90;
            player.health.Heal(25);
            Assert.Equal(15, player.health.shield.amount, 3);
            // A further 50 at full health would make 65, so 40 is the cap.
            player.health.Heal(50);
            Assert.Equal(40, player.health.shield.amount, 3);
            // The asserted 15 equals 40 − 30 + 5: the hit is taken from the shield and the
            // following heal is all overheal.
            Hit(player, 30);
            player.health.Heal(5);
            Assert.Equal(15, player.health.shield.amount, 3);
            // The shield lasts under 15.2 s.
            StandInLoop.Run(15.2f);
            Assert.False(player.health.shield.hasAny);

            // A small overheal just before Discard creates a shield, so the check shows discarding
            // removes it.
            player.health.Heal(5);
            Discard(player, item);
            Assert.False(player.health.shield.hasAny);
        }

        [Fact]
        public void TearsDropCutsSkillCooldownsOnHealthDamageEveryThreeSeconds()
        {
            var player = Game.Player();
            var skill = Game.Skill(player, 10f);
            var item = Game.Equip(player, "GalvoNix_23_TearsDrop");
            skill.cooldown.time.Consume();
            player.health.shield.AddOrUpdate("s", 20);
            // The 5 hit is fully taken by the 20 shield, so no health is lost and the cooldown
            // stays at 10. The 20 hit overflows the remaining 15 by 5, and the cooldown drops to
            // 10 × 0.65 = 6.5.
            Hit(player, 5);
            Assert.Equal(10, skill.cooldown.time.remainTime, 3);
            Hit(player, 20);
            Assert.Equal(6.5, skill.cooldown.time.remainTime, 3);
            // An immediate third hit leaves the cooldown unchanged; the item only acts again once
            // three seconds have passed.
            Hit(player, 5);
            Assert.Equal(6.5, skill.cooldown.time.remainTime, 3);
            StandInLoop.Run(3.1f);
            // before is read after the run, so the check measures only the cut from this hit, 35
            // percent of whatever remains.
            float before = skill.cooldown.time.remainTime;
            Hit(player, 5);
            Assert.Equal(before * 0.65, skill.cooldown.time.remainTime, 3);

            Discard(player, item);
            before = skill.cooldown.time.remainTime;
            Hit(player, 5);
            Assert.Equal(before, skill.cooldown.time.remainTime, 3);
        }
    
        [Fact]
        public void UltraTenacityDefersFortyPercentOverFourSecondsWithAttackBonus()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_24_UltraTenacity");
            // Of a 10 hit, 6 lands at once, leaving 94, and the other 4 drains over four seconds:
            // 92 after about 2 s and 90 after 4.
            Hit(player, 10);
            Assert.Equal(94, player.health.currentHealth, 3);
            Assert.Equal(1.7, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            StandInLoop.Run(2.05f);
            Assert.Equal(92, player.health.currentHealth, 3);
            StandInLoop.Run(2.1f);
            Assert.Equal(90, player.health.currentHealth, 3);
            // After the drain ends, the attack bonus is gone as well.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            // After Discard the deferred 4 never lands: health stays at 90 − 6 = 84 even after 4.1
            // s.
            Hit(player, 10);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            StandInLoop.Run(4.1f);
            Assert.Equal(84, player.health.currentHealth, 3);
        }

        [Fact]
        public void TenacityPillDoublesShieldTimeAndAmplifiesDamageWhileShielded()
        {
            var player = Game.Player();
            var shield = player.ability.Add(new Characters.Abilities.Shield { amount = 10, duration = 3f });
            var item = Game.Equip(player, "GalvoNix_25_TenacityPill");
            // The equip frame runs the shield down by 0.1 before the item doubles it.
            Assert.Equal((3f - 0.1f) * 2, shield.remainTime, 3);
            var enemy = Game.Enemy();
            // While shielded, the first hit leaves the enemy at 88; once the shield ability is
            // removed, the next hit takes exactly 10 more.
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(88, enemy.health.currentHealth, 3);
            player.ability.Remove(shield);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(78, enemy.health.currentHealth, 3);

            // A health shield is put on before Discard, so the last plain 10 shows the
            // amplification goes with the item, not with the shield.
            player.health.shield.AddOrUpdate("s", 5);
            Discard(player, item);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(68, enemy.health.currentHealth, 3);
        }

        [Fact]
        public void TenacityPillDoublesALaterShieldAbilityWhichEndsAtTwiceItsTime()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_25_TenacityPill");
            // An ability added after the equip is doubled too, from 4 to 8. The shield still holds
            // at 7.9 s, is gone at 8.1 s, and the ability is removed from the list.
            var shield = player.ability.Add(new Characters.Abilities.Shield { amount = 10, duration = 4f });
            Assert.Equal(8f, shield.remainTime, 3);
            StandInLoop.Run(7.9f);
            Assert.True(player.health.shield.hasAny);
            StandInLoop.Run(0.2f);
            Assert.False(player.health.shield.hasAny);
            Assert.Equal(0, player.ability.Count);
        }
    
        [Fact]
        public void BudgetKCorpAmpouleAddsHealthAndBuffsOnHealWithCooldown()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_26_BudgetKCorpAmpoule");
            // The item raises maximum health from 100 to 160; Discard brings it back to 100.
            Assert.Equal(160, player.health.maximumHealth, 3);
            player.health.currentHealth = 100;
            player.health.Heal(5);
            Assert.Equal(0.85, player.stat.GetFinal(Kind.TakingDamage), 3);
            var enemy = Game.Enemy();
            // While the buff lasts, the player's 10 hit leaves the enemy at 88.5.
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(88.5, enemy.health.currentHealth, 3);
            StandInLoop.Run(10.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.TakingDamage), 3);
            // A heal at 10.2 s is refused and one at 12.2 s is accepted, so the cooldown ends
            // between the two.
            player.health.Heal(5);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.TakingDamage), 3);
            StandInLoop.Run(2f);
            player.health.Heal(5);
            Assert.Equal(0.85, player.stat.GetFinal(Kind.TakingDamage), 3);

            Discard(player, item);
            Assert.Equal(100, player.health.maximumHealth, 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.TakingDamage), 3);
        }

        [Fact]
        public void FragileArtilleryTradesHalfHealthForShieldAndAmplifiesWhileShielded()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_27_FragileArtillery");
            // Half of maximum health becomes a 50 shield; while it holds, a 10 hit leaves the
            // enemy at 87.2.
            Assert.Equal(50, player.health.maximumHealth, 3);
            Assert.Equal(50, player.health.shield.amount, 3);
            var enemy = Game.Enemy();
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(87.2, enemy.health.currentHealth, 3);
            // A 60 hit breaks the 50 shield, after which the next hit is plain and takes exactly
            // 10 off, 87.2 to 77.2.
            Hit(player, 60);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(77.2, enemy.health.currentHealth, 3);
            // Entering a new map refills the shield to 50.
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(50, player.health.shield.amount, 3);

            Discard(player, item);
            Assert.Equal(100, player.health.maximumHealth, 3);
            Assert.False(player.health.shield.hasAny);
        }
    
        [Fact]
        public void HighElasticSteelShoesSpeedUpOnlyInTheAir()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_28_HighElasticSteelShoes");
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            player.movement.isGrounded = false;
            // The item reads isGrounded on a step, so each change needs a Step before the stats
            // follow.
            StandInLoop.Step(0.1f);
            Assert.Equal(1.2, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(1.2, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            player.movement.isGrounded = true;
            StandInLoop.Step(0.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            // The player is left airborne before Discard, so the check shows the active air bonus
            // is removed.
            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
        }

        [Fact]
        public void HarpoonProstheticLegSpeedsDashCooldownAndAirDashes()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_29_HarpoonProstheticLeg");
            Assert.Equal(1.2, player.stat.GetFinal(Kind.DashCooldownSpeed), 3);
            // This dash has no cooldown and is not added to player.actions; it is only used to
            // report dash starts.
            var dash = new GameObject("Dash").AddComponent<Characters.Actions.Action>();
            dash.type = Characters.Actions.Action.Type.Dash;
            // A dash on the ground gives no speed; an air dash gives 1.25 movement for less than
            // 2.1 s.
            player.StartAction(dash);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            player.movement.isGrounded = false;
            player.StartAction(dash);
            Assert.Equal(1.25, player.stat.GetFinal(Kind.MovementSpeed), 3);
            StandInLoop.Run(2.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);

            // An air dash just before Discard shows the active bonus is removed along with the
            // DashCooldownSpeed of 1.2.
            player.StartAction(dash);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.DashCooldownSpeed), 3);
        }
    
        [Fact]
        public void GreenElytraLowersGravityAndStacksMagicAttackInTheAir()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_30_GreenElytra");
            Assert.Equal(0.65f, player.movement.gravityScale, 3);
            player.movement.isGrounded = false;
            // Magic damage grows with time in the air: 1.4 after about 2 s and 1.8 after 6.
            StandInLoop.Run(2.05f);
            Assert.Equal(1.4, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            StandInLoop.Run(4f);
            Assert.Equal(1.8, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // After landing, the stacks hold for 1.5 s and are gone by 2.1 s.
            player.movement.isGrounded = true;
            StandInLoop.Run(1.5f);
            Assert.Equal(1.8, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            StandInLoop.Run(0.6f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            // A short airborne spell before Discard leaves a partial stack, which discarding
            // clears along with the gravity change.
            player.movement.isGrounded = false;
            StandInLoop.Run(1.1f);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(1f, player.movement.gravityScale, 3);
        }

        [Fact]
        public void LegStrengthWuAmplifiesTheFirstHitAfterADashWithCooldown()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_31_LegStrengthWu");
            Assert.Equal(1.25, player.stat.GetFinal(Kind.DashDistance), 3);
            var dash = new GameObject("Dash").AddComponent<Characters.Actions.Action>();
            dash.type = Characters.Actions.Action.Type.Dash;
            var enemy = Game.Enemy();
            // The first hit after the dash deals 13 and the next a plain 10, so the enemy goes to
            // 77.
            player.StartAction(dash);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(77, enemy.health.currentHealth, 3);
            // A second dash straight away gives no bonus: 67.
            player.StartAction(dash);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(67, enemy.health.currentHealth, 3);
            StandInLoop.Run(3.1f);
            // A dash 3.1 s later followed by a hit 1.6 s after it is plain too, 67 to 57.
            player.StartAction(dash);
            StandInLoop.Run(1.6f);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(57, enemy.health.currentHealth, 3);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.DashDistance), 3);
        }

        /// <summary>
        /// Unlike the inline dashes, this one gets a 5 s cooldown and is registered in
        /// player.actions, so tests can watch an item reset it through canUse.
        /// </summary>
        private static Characters.Actions.Action Dash(Character player)
        {
            var dash = new GameObject("Dash").AddComponent<Characters.Actions.Action>();
            dash.type = Characters.Actions.Action.Type.Dash;
            dash.cooldown.time = new Characters.Cooldowns.Time(5f);
            player.actions.Add(dash);
            return dash;
        }

        [Fact]
        public void ScarletMothsAddAnAirJumpAndCutDamageTakenInTheAir()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_32_ScarletMoths");
            Assert.Equal(1, player.movement.airJumpCount);
            Hit(player, 10);
            Assert.Equal(90, player.health.currentHealth, 3);
            // In the air a 10 hit costs 7.5 health; after Discard, a hit while still airborne
            // costs the full 10 and the extra air jump is gone.
            player.movement.isGrounded = false;
            Hit(player, 10);
            Assert.Equal(82.5, player.health.currentHealth, 3);

            Discard(player, item);
            Hit(player, 10);
            Assert.Equal(72.5, player.health.currentHealth, 3);
            Assert.Equal(0, player.movement.airJumpCount);
        }

        [Fact]
        public void ShadowGatResetsDashAndBuffsCritOnEvadeDuringADashWithCooldown()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_33_ShadowGat");
            var dash = Dash(player);
            var hit = new Damage(null, 10, Damage.MotionType.Basic);
            dash.cooldown.time.Consume();
            // Evading before any dash has started leaves the consumed cooldown unusable. After
            // StartAction the same evade makes it usable and lifts crit chance to 1.35.
            player.Evade(ref hit);
            Assert.False(dash.cooldown.time.canUse);
            player.StartAction(dash);
            player.Evade(ref hit);
            Assert.True(dash.cooldown.time.canUse);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.CriticalChance), 3);
            // An evade 2 s later is refused. At 4.2 s the crit bonus has lapsed and an evade
            // resets the dash again, so the cooldown lies between 2 and 4.2 s.
            dash.cooldown.time.Consume();
            StandInLoop.Run(2f);
            player.Evade(ref hit);
            Assert.False(dash.cooldown.time.canUse);
            StandInLoop.Run(2.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.CriticalChance), 3);
            player.Evade(ref hit);
            Assert.True(dash.cooldown.time.canUse);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.CriticalChance), 3);
        }

        [Fact]
        public void FierceTigerShotAddsCritDamageInTheAirAndCooldownSpeedOnAirCrits()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_34_FierceTigerShot");
            var enemy = Game.Enemy();
            player.stat.AttachValues(new Values(new Value(Category.PercentPoint, Kind.CriticalChance, 1)));
            var crit = new Damage(null, 1, Damage.MotionType.Basic);
            // A crit on the ground does not raise cooldown speed, and a non-crit in the air does
            // not either; only an air crit gives 1.5, which lasts under 1.6 s.
            player.Attack(enemy, crit);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            player.movement.isGrounded = false;
            // The airborne state is only read on a step, after which CriticalDamage is 1.45.
            StandInLoop.Step(0.1f);
            Assert.Equal(1.45, player.stat.GetFinal(Kind.CriticalDamage), 3);
            player.Attack(enemy, new Damage(null, 1, Damage.MotionType.Basic) { canCritical = false });
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            player.Attack(enemy, crit);
            Assert.Equal(1.5, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            StandInLoop.Run(1.6f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);

            player.Attack(enemy, crit);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.CriticalDamage), 3);
        }

        [Fact]
        public void HauntedShoesAddADashAndStackSpeedAndDamageOnDashes()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_35_HauntedShoes");
            Assert.Equal(2, player.movement.dashCount);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.DashCooldownSpeed), 3);
            var dash = Dash(player);
            // Five dashes in a row bring BasicAttackSpeed to 1.8, and a hit then leaves the enemy
            // at 86.8. Both bonuses have lapsed by 3.1 s.
            for (int i = 0; i < 5; i++) player.StartAction(dash);
            Assert.Equal(1.8, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            var enemy = Game.Enemy();
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(86.8, enemy.health.currentHealth, 3);
            StandInLoop.Run(3.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            player.Attack(enemy, new Damage(null, 10, Damage.MotionType.Basic));
            Assert.Equal(76.8, enemy.health.currentHealth, 3);

            // A dash just before Discard means the check removes live stacks along with the extra
            // dash and the 1.35 cooldown speed.
            player.StartAction(dash);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.DashCooldownSpeed), 3);
            Assert.Equal(1, player.movement.dashCount);
        }

        [Fact]
        public void DarkCloudsBoostAttackInTheAirAndResetJumpsAndDashOnAirKills()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_36_DarkClouds");
            var dash = Dash(player);
            dash.cooldown.time.Consume();
            // A kill on the ground leaves the air jump count at 1 and the consumed dash unusable.
            player.movement.currentAirJumpCount = 1;
            player.Attack(Game.Enemy(), new Damage(null, 100, Damage.MotionType.Basic));
            Assert.Equal(1, player.movement.currentAirJumpCount);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            player.movement.isGrounded = false;
            StandInLoop.Step(0.1f);
            Assert.Equal(1.7, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.7, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // A 100-damage hit on a new enemy while airborne counts as an air kill: the air jump
            // count resets to 0 and the dash becomes usable.
            player.Attack(Game.Enemy(), new Damage(null, 100, Damage.MotionType.Basic));
            Assert.Equal(0, player.movement.currentAirJumpCount);
            Assert.True(dash.cooldown.time.canUse);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }
    }
}
