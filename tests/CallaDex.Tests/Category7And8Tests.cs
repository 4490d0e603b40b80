/*
 * Tests skill, economy and inscription items on a fresh player from Game.Player. Each test equips
 * a named item, then drives skill starts, attacks, currency changes, shop purchases, map entries
 * or held items. It asserts stat multipliers, cooldown remaining times, damage returns, gold and
 * bone balances, shields and buff HUD counts. Helpers register Skill-type actions on the player,
 * equip a two-skill weapon into slot 0, or equip bare items with a chosen rarity and inscription
 * keys. Currency is reached through Data.GameData rather than the player, so tests that read it
 * set or zero the balance around their checks.
 */
using CallaDex.Core;
using Characters;
using Characters.Gear.Items;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Weapons;
using Characters.Stat;
using UnityEngine;
using Xunit;
using Action = Characters.Actions.Action;

namespace CallaDex.Tests
{
    public class Category7And8Tests
    {
        /// <summary>
        /// Types the action as a skill and adds it to owner.actions. The Weapon helper reuses this,
        /// so each weapon skill is also a player action.
        /// </summary>
        private static Action Skill(Character owner)
        {
            var action = new GameObject("Skill").AddComponent<Action>();
            action.type = Action.Type.Skill;
            owner.actions.Add(action);
            return action;
        }

        [Fact]
        public void CustomMadeGivesCastSpeedAndTwoSecondsOfMoveSpeedAfterASkill()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_55_CustomMade");
            // Skill attack speed 1.25 comes from equipping alone.
            Assert.Equal(1.25, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
            // Starting a skill gives movement speed 1.2, and running 2.2 seconds outlasts its two
            // seconds.
            player.StartAction(Skill(player));
            Assert.Equal(1.2, player.stat.GetFinal(Kind.MovementSpeed), 3);
            StandInLoop.Run(2.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
        }

        [Fact]
        public void GearWheelStacksTwelvePercentPerSkillUpToSixtyForEightSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_56_GearWheel");
            var skill = Skill(player);
            // Six skill starts at 12 percent each would give 72 percent. The reading of 1.6 is the
            // 60 percent cap, and the HUD shows five stacks.
            for (int i = 0; i < 6; i++) player.StartAction(skill);
            Assert.Equal(1.6, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.6, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(5, player.GetComponent<BuffHudView>().buffs["GearWheel_Buff"].number);
            // Running 8.2 seconds outlasts the eight second stacks.
            StandInLoop.Run(8.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // A fresh stack just before the discard must be removed by it.
            player.StartAction(skill);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
        }
    
        /// <summary>
        /// Builds a weapon with two Skill actions, each given its own cooldown Time of the same
        /// length, and equips it in slot 0.
        /// </summary>
        private static Weapon Weapon(Character player, float cooldown)
        {
            var weapon = new GameObject("Weapon").AddComponent<Weapon>();
            for (int i = 0; i < 2; i++)
            {
                var action = Skill(player);
                action.cooldown.time = new Characters.Cooldowns.Time(cooldown);
                weapon.currentSkills.Add(new SkillInfo { action = action });
            }
            player.playerComponents.inventory.weapon.Equip(0, weapon);
            return weapon;
        }

        [Fact]
        public void RefractingGlassTubeCutsTheOtherSkillsCooldownByAQuarterEveryTwoSeconds()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_57_RefractingGlassTube");
            var skills = Weapon(player, 8f).currentSkills;
            // Only skill 1 is cooling, with its full 8 seconds, when skill 0 starts.
            skills[1].action.cooldown.time.Consume();
            player.StartAction(skills[0].action);
            // A quarter of the 8 second cooldown, 2 seconds, is cut: 8 becomes 6.
            Assert.Equal(6f, skills[1].action.cooldown.time.remainTime, 3);
            // Starting skill 0 again with no time passed cuts nothing, because the cut happens at
            // most once every two seconds.
            player.StartAction(skills[0].action);
            Assert.Equal(6f, skills[1].action.cooldown.time.remainTime, 3);
        }

        [Fact]
        public void OverchargedBatterySlowsCooldownsAndAmplifiesSkillHits()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_58_OverchargedBattery");
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            // Skill cooldown speed drops to 0.7 while skill hits rise from 10 to 13.5; basic hits
            // stay at 10.
            Assert.Equal(0.7, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(13.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
        }

        [Fact]
        public void DuelManualAmplifiesAndRefundsTheSecondOfTwoDifferentSkills()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_59_DuelManual3");
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            var skills = Weapon(player, 10f).currentSkills;
            // The first skill of the pair gets nothing, so its hit stays at 10.
            player.StartAction(skills[0].action);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
            // Skill 1's 10 second cooldown is started so that the refund shows on remainTime.
            skills[1].action.cooldown.time.Consume();
            player.StartAction(skills[1].action);
            // A different skill used second gets 3 seconds back (10 to 7), and its hit is
            // amplified to 13.
            Assert.Equal(7f, skills[1].action.cooldown.time.remainTime, 3);
            Assert.Equal(13, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
        }

        [Fact]
        public void DesperateHungerSpendsThreePercentHealthToAmplifyTheSkill()
        {
            var player = Game.Player();
            Game.Equip(player, "GalvoNix_63_DesperateHunger");
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            // Starting a skill spends 3 percent of health, from 100 to 97, and the next skill hit
            // is 13.
            player.StartAction(Skill(player));
            Assert.Equal(97, player.health.currentHealth, 3);
            Assert.Equal(13, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
            // At 1 health, the cost of a skill must not kill the player.
            player.health.currentHealth = 1;
            player.StartAction(Skill(player));
            Assert.False(player.health.dead);
        }

        [Fact]
        public void RebateTokenGainsFourPercentPerDestroyedItemUntilDiscarded()
        {
            var player = Game.Player();
            var token = Game.Equip(player, "GalvoNix_66_RebateToken");
            var inventory = player.playerComponents.inventory.item;
            var other = new GameObject("Other").AddComponent<Item>();
            // Equipping and then discarding another item counts as one destroyed item, worth 4
            // percent on both attack types.
            inventory.TryEquip(other);
            inventory.Discard(other);
            Assert.Equal(1.04, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.04, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            // Discarding the token itself removes what it gained.
            inventory.Discard(token);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
        }

        [Fact]
        public void BongiDollAmplifiesByHeldGoldAndDiscountsTheReroll()
        {
            var player = Game.Player();
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            var gold = Data.GameData.Currency.gold;
            // Gold is zeroed before equipping so the item starts from a known balance.
            gold.balance = 0;
            var item = Game.Equip(player, "GalvoNix_71_BongiDoll");
            // Holding 7000 gold shows five stacks and turns a 10 hit into 12.5, which is 5 percent
            // per stack.
            gold.Earn(7000);
            Assert.Equal(5, player.GetComponent<BuffHudView>().buffs["BongiDoll_Buff"].number);
            Assert.Equal(12.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            // The reroll costs 70 with the item and 100 after it is gone.
            Assert.Equal(70, new Level.BlackMarket.CollectorReroll().cost);

            player.playerComponents.inventory.item.Discard(item);
            // Gold is zeroed again after the discard so the cost check does not depend on gold
            // still held.
            gold.balance = 0;
            Assert.Equal(100, new Level.BlackMarket.CollectorReroll().cost);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
        }

        [Fact]
        public void CannedIceCreamHealsOnAShopPurchaseAndShieldsTheNextMap()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_65_CannedIceCream");
            // 100 gold covers the 50 price, and 90 health leaves room for the heal.
            Data.GameData.Currency.gold.balance = 100;
            player.health.currentHealth = 90;
            var shop = new GameObject("Shop").AddComponent<Level.DroppedGear>();
            shop.price = 50;
            shop.gear = new GameObject("Bought").AddComponent<Item>();
            // Buying the item through the shop heals 5, from 90 to 95.
            shop.InteractWith(player);
            Assert.Equal(95, player.health.currentHealth, 3);

            // Entering the next map after a purchase gives a 20 shield, which is gone after 15.2
            // seconds.
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(20, player.health.shield.amount, 3);
            StandInLoop.Run(15.2f);
            Assert.Equal(0, player.health.shield.amount, 3);

            // After another purchase, the next map gives the 20 shield again, and the discard must
            // clear that live shield.
            shop.InteractWith(player);
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(20, player.health.shield.amount, 3);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(0, player.health.shield.amount, 3);
        }

        [Fact]
        public void SpecialContractOverchargesASkillReadyForFourSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_60_SpecialContract");
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            var skill = Weapon(player, 10f).currentSkills[0].action;
            // Both weapon skills start ready, so after 4.2 seconds unused the HUD shows 2
            // overcharged.
            StandInLoop.Run(4.2f);
            Assert.Equal(2, player.GetComponent<BuffHudView>().buffs["SpecialContract_Overcharged"].number);
            // Using an overcharged skill gives basic attack speed 1.4 and raises skill hits from
            // 10 to 14.5; both end after 4.2 seconds.
            player.StartAction(skill);
            Assert.Equal(1.4, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(14.5, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);
            StandInLoop.Run(4.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Skill)), 3);

            // A discard right after another skill start must still leave basic attack speed at
            // 1.0.
            player.StartAction(skill);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
        }

        [Fact]
        public void EyeOfProphecyCutsRemainingCooldownsOnSkillKillsAndBossCrits()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_61_EyeOfProphecy");
            Assert.Equal(1.4, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            var cd = Weapon(player, 10f).currentSkills[0].action.cooldown.time;
            cd.Consume();
            // This 100 damage skill hit on a fresh character is the kill case, and it cuts the
            // remaining 10 seconds to 6, a 40 percent cut.
            player.Attack(new GameObject("Enemy").AddComponent<Character>(), new Damage(player, 100, Damage.MotionType.Skill));
            Assert.Equal(6f, cd.remainTime, 3);

            var boss = new GameObject("Boss").AddComponent<Character>();
            boss.type = Character.Type.Boss;
            // Two guaranteed critical hits on a boss take 6 down to 5.1. That is a single 15
            // percent cut of the remaining time, not two.
            for (int i = 0; i < 2; i++)
            {
                var crit = new Damage(player, 1, Damage.MotionType.Skill);
                crit.SetGuaranteedCritical(0, true);
                player.Attack(boss, crit);
            }
            Assert.Equal(5.1f, cd.remainTime, 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
        }

        [Fact]
        public void AcceleratingFutureBuffsSkillSpeedsEveryFourthSkillThenLocksForTwelveSeconds()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_62_AcceleratingFuture");
            var skill = Skill(player);
            // The fourth skill start triggers skill cooldown speed 2.2 and skill attack speed 1.6.
            for (int i = 0; i < 4; i++) player.StartAction(skill);
            Assert.Equal(2.2, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            Assert.Equal(1.6, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
            // After 5.2 seconds, the cooldown speed buff has ended.
            StandInLoop.Run(5.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);
            // Four more starts inside the twelve second lock give nothing.
            for (int i = 0; i < 4; i++) player.StartAction(skill);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
            // Seven more seconds make 12.2 since the trigger, past the lock, so four starts fire
            // it again.
            StandInLoop.Run(7f);
            for (int i = 0; i < 4; i++) player.StartAction(skill);
            Assert.Equal(1.6, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.SkillAttackSpeed), 3);
        }

        [Fact]
        public void ForcedWeightPaysForAnUnhurtClearAndBuffsTheNextMap()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_64_ForcedWeight");
            var levels = Services.Service.Instance.levelManager;
            var gold = Data.GameData.Currency.gold;
            // Clearing a battle map unhurt pays 60 gold when the reward is activated.
            levels.EnterMap(new Level.Map { type = Level.Map.Type.Battle });
            int before = gold.balance;
            levels.ActivateMapReward();
            Assert.Equal(before + 60, gold.balance);
            // Entering the next battle map gives 35 percent to both attack types for 15 seconds.
            levels.EnterMap(new Level.Map { type = Level.Map.Type.Battle });
            Assert.Equal(1.35, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(1.35, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            StandInLoop.Run(15.2f);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            // A 5 damage hit on the player with no attacker set counts as being hurt, so the next
            // reward adds no gold.
            new GameObject("Enemy").AddComponent<Character>().Attack(player, new Damage(null, 5, Damage.MotionType.Basic));
            before = gold.balance;
            levels.ActivateMapReward();
            Assert.Equal(before, gold.balance);
            player.playerComponents.inventory.item.Discard(item);
        }

        /// <summary>
        /// Creates a bare item with the given rarity and up to two inscription keys (defaulting to
        /// None) and equips it with TryEquip.
        /// </summary>
        private static Item Held(Character player, Rarity rarity, Inscription.Key key1 = Inscription.Key.None, Inscription.Key key2 = Inscription.Key.None)
        {
            var item = new GameObject("Held").AddComponent<Item>();
            item.rarity = rarity;
            item.keyword1 = key1;
            item.keyword2 = key2;
            player.playerComponents.inventory.item.TryEquip(item);
            return item;
        }

        [Fact]
        public void SharpNeedleAndThreadGivesFivePercentPerTenBonesUpToOneHundredFifty()
        {
            var bone = Data.GameData.Currency.bone;
            // The bone balance is zeroed before the player exists and again at the end of the
            // test.
            bone.balance = 0;
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_67_SharpNeedleAndThread");
            // 87 bones hold eight whole tens, giving eight stacks and 40 percent.
            bone.Earn(87);
            Assert.Equal(1.4, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(8, player.GetComponent<BuffHudView>().buffs["SharpNeedleAndThread_Buff"].number);
            // 287 bones exceed the 150 cap, so only 15 tens count, giving 75 percent.
            bone.Earn(200);
            Assert.Equal(1.75, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            // The 7 bones left are fewer than ten, so the value is back to 1.0.
            bone.Consume(280);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);

            // Fifty bones give live stacks that the discard must clear.
            bone.Earn(50);
            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            bone.balance = 0;
        }

        [Fact]
        public void ImplicitContractRenewalSpeedsUpSixPercentPerActiveInscription()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_68_ImplicitContractRenewal");
            // With no other item held, no inscription is active, so the value stays 1.0.
            Assert.Equal(1.0, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // One item with two keys activates two inscriptions at 6 percent each, giving 1.12 on
            // attack speed, movement speed and skill cooldown speed.
            Held(player, Rarity.Common, Inscription.Key.Rapidity, Inscription.Key.Rage);
            Assert.Equal(1.12, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            Assert.Equal(1.12, player.stat.GetFinal(Kind.MovementSpeed), 3);
            Assert.Equal(1.12, player.stat.GetFinal(Kind.SkillCooldownSpeed), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.MovementSpeed), 3);
        }

        [Fact]
        public void MarkOfTheNeedleKingGivesFifteenPercentPerCountOfTheLargestInscription()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_69_MarkOfTheNeedleKing");
            // Before any other item is held, the value is 1.15, one 15 percent step.
            Assert.Equal(1.15, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Held(player, Rarity.Common, Inscription.Key.Fluctuation);
            Held(player, Rarity.Common, Inscription.Key.Fluctuation);
            // After two Fluctuation items are held, 1.45 is three steps.
            Assert.Equal(1.45, player.stat.GetFinal(Kind.MagicAttackDamage), 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
        }

        [Fact]
        public void RedTangledCobwebGivesAttackAndHealthPerEmptySlotUpToFive()
        {
            var player = Game.Player();
            var item = Game.Equip(player, "GalvoNix_70_RedTangledCobweb");
            // Alone, the cobweb counts five, the cap: 5 × 18 gives 90 percent and 5 × 10 gives 50
            // extra health.
            Assert.Equal(1.9, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            Assert.Equal(150, player.health.maximumHealth, 3);
            // Four held items leave four counted: 72 percent and 140 health.
            for (int i = 0; i < 4; i++) Held(player, Rarity.Common);
            Assert.Equal(1.72, player.stat.GetFinal(Kind.MagicAttackDamage), 3);
            Assert.Equal(140, player.health.maximumHealth, 3);

            player.playerComponents.inventory.item.Discard(item);
            Assert.Equal(1.0, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // Without the cobweb, maximum health is back to 100.
            Assert.Equal(100, player.health.maximumHealth, 3);
        }

        [Fact]
        public void WealthRaisesGoldGainAmplifiesByOtherItemsAndTaxesTheMarket()
        {
            var gold = Data.GameData.Currency.gold;
            gold.balance = 0;
            var player = Game.Player();
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            var item = Game.Equip(player, "GalvoNix_72_Wealth");
            Held(player, Rarity.Legendary);
            Held(player, Rarity.Common);
            // With a Legendary and a Common held, a 10 hit returns 10.6.
            Assert.Equal(10.6, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            // Earning 100 and then entering a map leaves 130.
            gold.Earn(100);
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(130, gold.balance);
            // With a Collector present, entering a map takes 10 percent: 130 × 0.9 = 117.
            var market = new GameObject("Collector").AddComponent<Level.BlackMarket.Collector>();
            Services.Service.Instance.levelManager.EnterMap(new Level.Map());
            Assert.Equal(117, gold.balance);
            // Destroying the Collector keeps it from taking gold later in the test.
            Object.Destroy(market.gameObject);

            player.playerComponents.inventory.item.Discard(item);
            // Without the item, earning 100 adds exactly 100, giving 217.
            gold.Earn(100);
            Assert.Equal(217, gold.balance);
            Assert.Equal(10, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            gold.balance = 0;
        }

        [Fact]
        public void InscriptionAndRarityBonusesStopAtTheirCaps()
        {
            var player = Game.Player();
            var enemy = new GameObject("Enemy").AddComponent<Character>();
            Game.Equip(player, "GalvoNix_68_ImplicitContractRenewal");
            Game.Equip(player, "GalvoNix_69_MarkOfTheNeedleKing");
            var wealth = Game.Equip(player, "GalvoNix_72_Wealth");
            for (int i = 0; i < 3; i++) Held(player, Rarity.Legendary, Inscription.Key.Fluctuation, Inscription.Key.Fluctuation);
            Held(player, Rarity.Legendary, Inscription.Key.Rapidity, Inscription.Key.Rage);
            Held(player, Rarity.Legendary, Inscription.Key.Friend, Inscription.Key.Gold);
            Held(player, Rarity.Legendary, Inscription.Key.Arms, Inscription.Key.Arms);
            // 1.36 is six 6 percent steps, matching the six distinct keys held.
            Assert.Equal(1.36, player.stat.GetFinal(Kind.BasicAttackSpeed), 3);
            // 1.9 is six 15 percent steps from the largest inscription count.
            Assert.Equal(1.9, player.stat.GetFinal(Kind.PhysicalAttackDamage), 3);
            // Six Legendaries under Wealth raise a 10 hit to 13.
            Assert.Equal(13, player.Attack(enemy, new Damage(player, 10, Damage.MotionType.Basic)), 3);
            player.playerComponents.inventory.item.Discard(wealth);
        }
    }
}
