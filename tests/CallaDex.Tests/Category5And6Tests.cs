/*
 * Tests item effects through the game's own player, inventory, stat and status objects. Each test
 * builds a fresh player with Game.Player and equips a named item with Game.Equip. It then fires
 * the item's trigger (skull swaps, essence use, skill starts, status applications, hits, or
 * simulated time through StandInLoop) and asserts final stat multipliers, cooldown remaining
 * times, returned damage or buff entries. Most tests end by discarding the item while an effect is
 * live and checking that every touched value is back at its baseline. That way removal is covered
 * alongside the effect itself.
 */
using CallaDex.Core;
using Characters;
using Characters.Actions;
using Characters.Gear.Items;
using Characters.Gear.Quintessences;
using Characters.Gear.Weapons;
using Characters.Stat;
using UnityEngine;
using Xunit;

namespace CallaDex.Tests
{
    public class Category5And6Tests
    {
        /// <summary>
        /// Looks up BuffHudView before reading its buffs, so a character without that view counts
        /// as having no buff instead of throwing. Both calls fetch the same component.
        /// </summary>
        private static bool HasBuff(Character c, string key) => c.GetComponent<BuffHudView>() != null && c.GetComponent<BuffHudView>().buffs.ContainsKey(key);

        /// <summary>
        /// Removes the item through the player's item inventory. Tests call it and then assert that
        /// the item's stats and buffs are back at their baselines.
        /// </summary>
        private static void Discard(Character c, Item item) => c.playerComponents.inventory.item.Discard(item);

        /// <summary>
        /// Builds a bare weapon whose only set field is its category and equips it into the given
        /// slot. Tests call it again on a slot already in use to change the pair's category mix,
        /// and the assertions that follow read the new mix.
        /// </summary>
        private static Weapon Skull(Character c, int slot, Weapon.Category category)
        {
            var w = new GameObject("Skull").AddComponent<Weapon>();
            w.category = category;
            c.playerComponents.inventory.weapon.Equip(slot, w);
            return w;
        }

        [Fact]
        public void MirrorFlowerGivesAttackOnlyWithSkullsOfDifferentTypes()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_37_MirrorFlower");
            // The 1.25 swap cooldown speed needs no skulls; it is in place as soon as the item is
            // equipped.
            Assert.Equal(1.25, player.stat.GetFinal(Kind.SwapCooldownSpeed), 3);
            Skull(player, 0, Weapon.Category.Power);
            Skull(player, 1, Weapon.Category.Power);
            // Two Power skulls share a type, so no attack bonus applies and the multiplier stays
            // at 1.0.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Skull(player, 1, Weapon.Category.Speed);
            // Replacing slot 1 with a Speed skull makes the two types differ. That brings magic
            // attack to 1.25 and adds the bonus buff.
            Assert.Equal(1.25, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.True(HasBuff(player, "MirrorFlower_Bonus"));

            // Discarding while the differing pair is still equipped must remove both the
            // conditional bonus and the flat swap cooldown speed.
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SwapCooldownSpeed), 3);
            Assert.False(HasBuff(player, "MirrorFlower_Bonus"));
        }

        [Fact]
        public void IntertwinedTimeCutsSkillCooldownsWhenEssenceIsUsed()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_38_IntertwinedTime");
            // Essence cooldown speed reaches 1.3 from equipping alone.
            Assert.Equal(1.3, player.stat.GetFinal(Kind.EssenceCooldownSpeed), 3);
            var skill = Game.Skill(player, 5f);
            var essence = new GameObject("Essence").AddComponent<Quintessence>();
            player.playerComponents.inventory.quintessence.Equip(essence);
            // Consume starts the 5 second cooldown, and no time passes before the essence use, so
            // any change to remainTime comes from the item.
            skill.cooldown.time.Consume();
            essence.Use();
            // The value goes from 5 to 3.5, a cut of 1.5 seconds from one essence use.
            Assert.Equal(3.5f, skill.cooldown.time.remainTime, 3);

            Discard(player, item);
            // A second essence use after the discard leaves 3.5 unchanged, which shows the essence
            // hook left with the item.
            essence.Use();
            Assert.Equal(3.5f, skill.cooldown.time.remainTime, 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.EssenceCooldownSpeed), 3);
        }
        [Fact]
        public void ResonantVibrationGivesTheSharedTypesBonus()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_39_ResonantVibration");
            Skull(player, 0, Weapon.Category.Balance);
            Skull(player, 1, Weapon.Category.Balance);
            // Two Balance skulls share a type, giving skill cooldown speed 1.45.
            Assert.Equal(1.45, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Skull(player, 1, Weapon.Category.Speed);
            // Balance with Speed shares no type, so the bonus falls back to 1.0 while the item is
            // still equipped.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Skull(player, 0, Weapon.Category.Speed);
            // Two Speed skulls give the Speed bonus instead, movement speed 1.25, so the bonus
            // follows whichever type is shared.
            Assert.Equal(1.25, player.stat.GetFinal(Kind.MovementSpeed), 3);

            // Discarding with the shared Speed pair equipped must clear the movement bonus and its
            // buff entry.
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.False(HasBuff(player, "ResonantVibration_Buff"));
        }

        [Fact]
        public void ForcedEntanglementCutsStandbySkullCooldownsAndSpeedsAttacksForFiveSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_40_ForcedEntanglement");
            var skill = Game.Skill(player, 5f);
            // The skill's 5 second cooldown is started before the swap so that the cut shows on
            // remainTime.
            skill.cooldown.time.Consume();
            Skull(player, 1, Weapon.Category.Speed);
            // NextWeapon(true) forces the swap, which triggers the item without waiting on a swap
            // cooldown.
            player.playerComponents.inventory.weapon.NextWeapon(true);
            // No time passes between the swap and this check, so 5 to 3 is exactly a 2 second cut.
            Assert.Equal(3f, skill.cooldown.time.remainTime, 3);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // Running 5.2 seconds outlasts the five second attack speed buff, which ends back at
            // 1.0.
            StandInLoop.Run(5.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);

            // A second forced swap restarts the buff, so the discard that follows must end a live
            // buff rather than an expired one.
            player.playerComponents.inventory.weapon.NextWeapon(true);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
        }
        [Fact]
        public void ToTheBoundKingGivesMagicAttackPerTenSecondsOfEssenceCooldown()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_41_ToTheBoundKing");
            var essence = new GameObject("Essence").AddComponent<Quintessence>();
            // The 35 second cooldown is set before the essence is equipped, so the value is in
            // place as soon as it enters the inventory.
            essence.cooldown.time = new Characters.Cooldowns.Time(35f);
            player.playerComponents.inventory.quintessence.Equip(essence);
            // 35 seconds holds three whole ten-second steps. A result of 1.3 means 10 percent per
            // step, with the leftover 5 seconds not counted.
            Assert.Equal(1.3, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            // The discard must drop the magic attack bonus and remove its buff entry.
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.False(HasBuff(player, "ToTheBoundKing_Buff"));
        }

        [Fact]
        public void KaleidoscopeSumsSkullRaritiesUpToTheCap()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_42_Kaleidoscope");
            // A Rare skull plus a skull left at its default rarity sum to physical attack 1.4.
            Skull(player, 0, Weapon.Category.Power).rarity = Rarity.Rare;
            Skull(player, 1, Weapon.Category.Power);
            Assert.Equal(1.4, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // A single Legendary weapon object goes into both slots, so the same object is counted
            // once per slot.
            var legendary = new GameObject("Skull").AddComponent<Weapon>();
            legendary.rarity = Rarity.Legendary;
            player.playerComponents.inventory.weapon.Equip(0, legendary);
            player.playerComponents.inventory.weapon.Equip(1, legendary);
            // Two Legendary slots reach magic attack 2.2, the cap this test is named for.
            Assert.Equal(2.2, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }
        [Fact]
        public void EnemyBreakthroughRefundsHalfTheSwapCooldownAfterTwoSkills()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_43_EnemyBreakthrough");
            Assert.Equal(1.3, player.stat.GetFinal(Kind.SwapCooldownSpeed), 3);
            var weapons = player.playerComponents.inventory.weapon;
            Skull(player, 0, Weapon.Category.Power);
            Skull(player, 1, Weapon.Category.Speed);
            // A 10 second swap cooldown is set before the forced swap, and the two Skill-type
            // action starts below trigger the refund.
            weapons.SetSwapCooldown(10f);
            weapons.NextWeapon(true);
            // This is a bare action typed as a skill. It is never added to player.actions; only
            // starting it twice matters here.
            var skill = new GameObject("Skill").AddComponent<Action>();
            skill.type = Action.Type.Skill;
            player.StartAction(skill);
            player.StartAction(skill);
            // Four seconds suffice only if the refund happened. At speed 1.3 they clear about 5.2
            // seconds of cooldown, more than the 5 left after halving 10 but far less than the
            // full 10.
            StandInLoop.Run(4f);
            Assert.True(weapons.swapReady);

            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SwapCooldownSpeed), 3);
        }
        [Fact]
        public void PieceOfFateAmplifiesDamageAfterEssenceUseAndGivesAttackWhileItCools()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_44_PieceOfFate");
            Assert.Equal(1.5, player.stat.GetFinal(Kind.EssenceCooldownSpeed), 3);
            var essence = new GameObject("Essence").AddComponent<Quintessence>();
            essence.cooldown.time = new Characters.Cooldowns.Time(10f);
            player.playerComponents.inventory.quintessence.Equip(essence);
            // Using the 10 second essence starts its cooldown, and one 0.1 second step lets the
            // triggered effects take hold before the checks.
            essence.Use();
            StandInLoop.Step(0.1f);
            // While the essence cools, physical attack is 1.6 and a 10 damage basic hit returns
            // 12.5, a 25 percent amplification.
            Assert.Equal(1.6, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            Assert.Equal(12.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            // After 6.9 seconds in total the cooldown has ended (10 seconds at speed 1.5 is about
            // 6.67), so the attack bonus is gone. The hit still returns 12.5, so the amplification
            // outlasts the cooldown.
            StandInLoop.Run(6.8f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(12.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            // At 8.1 seconds in total the amplification has ended as well and the hit is a plain
            // 10.
            StandInLoop.Run(1.2f);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);

            // The essence is used again so that the discard happens while its effects are live.
            // All three checks after it must read the baselines.
            essence.Use();
            StandInLoop.Step(0.1f);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.EssenceCooldownSpeed), 3);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
        }
        [Fact]
        public void SeventhMagicBulletBlocksUnforcedSwapsAndAmplifiesDamage()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_45_TheSeventhMagicBullet");
            var weapons = player.playerComponents.inventory.weapon;
            Skull(player, 0, Weapon.Category.Power);
            Skull(player, 1, Weapon.Category.Speed);
            // With the swap cooldown reset, a refused swap can only come from the item, not from a
            // swap still cooling.
            weapons.ResetSwapCooldown();
            // An unforced swap returns false and leaves slot 0 current.
            Assert.False(weapons.NextWeapon());
            Assert.Equal(0, weapons.currentIndex);
            // A forced swap still succeeds. Afterwards skill cooldown speed is 1.4 and basic hits
            // are amplified from 10 to 12.5.
            Assert.True(weapons.NextWeapon(true));
            Assert.Equal(1.4, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            Assert.Equal(12.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);

            Discard(player, item);
            // Once the item is gone, the unforced swap is allowed again and hits are back to 10.
            Assert.True(weapons.NextWeapon());
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
        }

        /// <summary>
        /// Deals ten base damage as a basic hit, so any result other than 10 comes from an item.
        /// </summary>
        private static Damage Hit(Character player) => new Damage(player, 10, Damage.MotionType.Basic);

        [Fact]
        public void BurningIntellectRaisesMagicAttackAndCriticalChanceOnBurningTargets()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_46_BurningIntellect");
            Assert.Equal(1.15, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            double chance = -1;
            // At priority 100 this handler copies the critical chance of every outgoing damage
            // into chance. Because chance starts at -1, a later reading of 0 proves the handler
            // ran.
            player.onGiveDamage.Add(100, (ITarget t, ref Damage d) => { chance = d.criticalChance; return false; });
            var enemy = Game.Enemy();
            player.Attack(enemy, Hit(player));
            // Against an enemy that is not burning, no critical chance is added.
            Assert.Equal(0, chance, 3);
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Burn));
            player.Attack(enemy, Hit(player));
            // Once the enemy burns, the damage carries a 0.2 critical chance.
            Assert.Equal(0.2, chance, 3);

            Discard(player, item);
            // No simulated time has passed since the burn, so the 0 here comes from the discard,
            // not from the burn ending.
            player.Attack(enemy, Hit(player));
            Assert.Equal(0, chance, 3);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }

        [Fact]
        public void MidwinterNightmareKeepsAFreezeForOneMoreHitOncePerEightSeconds()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_47_MidwinterNightsNightmare");
            var enemy = Game.Enemy();
            // A 20 second freeze ensures the freeze is still running when the hits land.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Freeze) { duration = 20f });
            player.Attack(enemy, Hit(player));
            // The first hit keeps the freeze on the enemy.
            Assert.True(enemy.status.freezed);
            player.Attack(enemy, Hit(player));
            // The second hit breaks it, so only one extra hit is kept.
            Assert.False(enemy.status.freezed);

            // Running 8.1 seconds passes the eight second limit, so a fresh freeze with the
            // default duration is kept through a hit again.
            StandInLoop.Run(8.1f);
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Freeze));
            player.Attack(enemy, Hit(player));
            Assert.True(enemy.status.freezed);
        }
        [Fact]
        public void HeatedHammerStunsAPoisonedEnemyOnTheSixthBasicHit()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_48_HeatedHammer");
            var enemy = Game.Enemy();
            // The 30 second poison stays on through every later step, including the 10.1 second
            // run.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison) { duration = 30f });
            // Five basic hits on the poisoned enemy leave it unstunned; the sixth stuns it.
            for (int i = 0; i < 5; i++) player.Attack(enemy, Hit(player));
            Assert.False(enemy.status.stuned);
            player.Attack(enemy, Hit(player));
            Assert.True(enemy.status.stuned);

            Discard(player, item);
            // Running 10.1 seconds lets the stun and any target cooldown lapse while the poison is
            // still active. Six more hits with no stun therefore show that only the discard
            // stopped it.
            StandInLoop.Run(10.1f);
            for (int i = 0; i < 6; i++) player.Attack(enemy, Hit(player));
            Assert.False(enemy.status.stuned);
        }

        [Fact]
        public void WholeBloodFlaskAmplifiesBleedByTheTargetsMissingHealth()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_49_WholeBloodFlask");
            var enemy = Game.Enemy();
            // Setting the target to 50 health gives it missing health for the item to scale with.
            enemy.health.currentHealth = 50;
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Bleed));
            // With the item, the bleed takes 13 health, from 50 to 37.
            Assert.Equal(37, enemy.health.currentHealth, 3);

            Discard(player, item);
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Bleed));
            // Without the item, the same bleed takes 10, from 37 to 27, so the item added 3 at
            // these health values.
            Assert.Equal(27, enemy.health.currentHealth, 3);
        }
        [Fact]
        public void MillenniumHearthStacksSkillCooldownSpeedPerBurnForFiveSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_50_MillenniumHearth");
            var enemy = Game.Enemy();
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Burn));
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Burn));
            // Two burn applications give 1.3, which is 15 percent each.
            Assert.Equal(1.3, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            StandInLoop.Run(5.1f);
            // Running 5.1 seconds outlasts the five second stacks.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);

            // A burn just before the discard creates a live stack that the discard must remove.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Burn));
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
        }

        [Fact]
        public void ApproachingRuinAmplifiesDamageOnAnImmuneTargetForFiveSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_51_ApproachingRuin");
            var enemy = Game.Enemy();
            // The unstoppable enemy refuses the crowd control and Apply returns false; that
            // refusal is the trigger.
            enemy.status.unstoppable.value = true;
            Assert.False(enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Crowd_Control)));
            // For the next five seconds, a 10 damage hit returns 12.5.
            Assert.Equal(12.5, player.Attack(enemy, Hit(player)), 3);
            StandInLoop.Run(5.1f);
            Assert.Equal(10, player.Attack(enemy, Hit(player)), 3);

            // The enemy is still unstoppable, so this ailment fires the same trigger just before
            // the discard, which must still leave hits at 10.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.StatusAilment));
            Discard(player, item);
            Assert.Equal(10, player.Attack(enemy, Hit(player)), 3);
        }
        [Fact]
        public void VividHuesExtendsARefreshedPoisonAndSpeedsAttacksForFourSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_52_VividHues");
            var enemy = Game.Enemy();
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            // Refreshing an existing poison is the trigger. remainTime ends at 5.5 and attack
            // speed rises to 1.25.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            Assert.Equal(5.5f, enemy.status.poison.remainTime, 3);
            Assert.Equal(1.25, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // Running 4.1 seconds ends the four second attack speed buff while the 5.5 second
            // poison is still on.
            StandInLoop.Run(4.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.True(enemy.status.poisoned);

            // Refreshing again gives the discard a live buff to remove.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.False(HasBuff(player, "VividHues_Buff"));
        }

        [Fact]
        public void SwordMarkAfterimageAmplifiesDamagePerStateFromTwoStates()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_53_SwordMarkAfterimage");
            var enemy = Game.Enemy();
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Burn));
            // One state (burn) gives no amplification.
            Assert.Equal(10, player.Attack(enemy, Hit(player)), 3);
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison));
            // Burn plus poison, two states, amplify a 10 damage hit to 13.
            Assert.Equal(13, player.Attack(enemy, Hit(player)), 3);

            Discard(player, item);
            Assert.Equal(10, player.Attack(enemy, Hit(player)), 3);
        }
        [Fact]
        public void BloodMistStacksPhysicalAttackPerBleedAndHealsEveryTenth()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_54_BloodMist");
            // Setting the player to 50 health leaves room to see the heal.
            player.health.currentHealth = 50;
            var bleed = new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Bleed);
            var first = Game.Enemy();
            var second = Game.Enemy();
            // The ten bleeds are split five on each of two enemies, so no single target takes more
            // than five.
            for (int i = 0; i < 5; i++) { first.status.Apply(player, bleed); second.status.Apply(player, bleed); }
            // Ten bleeds give physical attack 1.9, and the tenth heals 2, from 50 to 52.
            Assert.Equal(1.9, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(52, player.health.currentHealth, 3);
            // Running 6.1 seconds ends the stacks.
            StandInLoop.Run(6.1f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            // One more bleed creates a live stack right before the discard.
            first.status.Apply(player, bleed);
            Discard(player, item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.False(HasBuff(player, "BloodMist_Buff"));
        }
        [Fact]
        public void PerMapAndPerTargetLimitsHoldUntilTheNextMapLoads()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_54_BloodMist");
            Game.Equip(player, "GalvoNix_52_VividHues");
            player.health.currentHealth = 50;
            var enemy = Game.Enemy();
            var bleed = new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Bleed);
            // The conditional makes a new enemy on every fifth application, giving twelve enemies
            // with five bleeds each.
            for (int i = 0; i < 60; i++) (i % 5 == 0 ? enemy = Game.Enemy() : enemy).status.Apply(player, bleed);
            // Sixty bleeds would give six heals of 2 and reach 62 if uncapped. Reading 60 means
            // healing on this map stops after 10.
            Assert.Equal(60, player.health.currentHealth, 3);
            var poison = new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison);
            var target = Game.Enemy();
            // Five poison applications on one target leave remainTime at 4, not the extended 5.5,
            // so the per-target extension limit has been reached.
            for (int i = 0; i < 5; i++) target.status.Apply(player, poison);
            Assert.Equal(4f, target.status.poison.remainTime, 3);

            // Entering a new map resets both limits. Ten more bleeds then heal 2 (60 to 62), and
            // the next refresh extends the poison to 5.5.
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            for (int i = 0; i < 10; i++) (i % 5 == 0 ? enemy = Game.Enemy() : enemy).status.Apply(player, bleed);
            Assert.Equal(62, player.health.currentHealth, 3);
            target.status.Apply(player, poison);
            Assert.Equal(5.5f, target.status.poison.remainTime, 3);
        }
        [Fact]
        public void HeatedHammerDropsHitsDuringTheTargetCooldownAndCountsHitsOfABasicAttackAction()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_48_HeatedHammer");
            var enemy = Game.Enemy();
            // A 60 second poison covers the whole test.
            enemy.status.Apply(player, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Poison) { duration = 60f });
            // These six 1 damage hits set off the stun, and with it the per-target cooldown.
            for (int i = 0; i < 6; i++) player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Basic));
            StandInLoop.Run(4.1f);
            // Hits that land 4.1 seconds later fall inside that cooldown and are dropped rather
            // than counted, so six more still give no stun.
            for (int i = 0; i < 6; i++) player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Basic));
            Assert.False(enemy.status.stuned);

            StandInLoop.Run(6f);
            // The action's type is left at its default, which this test relies on counting as a
            // basic attack. By now 10.1 seconds have passed, so the cooldown is over.
            var basic = new GameObject("Basic").AddComponent<Action>();
            player.StartAction(basic);
            // Hits tagged Skill still count while the basic attack action is running: five leave
            // no stun, and the sixth stuns.
            for (int i = 0; i < 5; i++) player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            Assert.False(enemy.status.stuned);
            player.Attack(enemy, new Damage(player, 1, Damage.MotionType.Skill));
            Assert.True(enemy.status.stuned);
        }
    }
}
