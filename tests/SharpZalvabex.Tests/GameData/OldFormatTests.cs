/*
 * Checks the converters from older record types to current ones. A Hero becomes an ally Cast and a
 * Monster an enemy Cast, through constructors that take the catalog. An Item becomes an NItem and
 * a Skill an NSkill. Each converted record keeps the old record's guId.
 */
using System;
using System.Collections.Generic;
using Mellero.Common.Rom;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;

namespace SharpZalvabex.Tests.GameData
{
    public class OldFormatTests
    {
        [Fact]
        public void OldHeroBecomesAnAllyCastWithItsStatsEquipmentAndSkills()
        {
            var catalog = NewCatalog();
            Guid sword = Guid.NewGuid(), ring = Guid.NewGuid(), fire = Guid.NewGuid(), item = Guid.NewGuid();
            // poisonDamegePercent 0 is expected to become a reduction of 100, and moveForward true
            // to become MoveForwardType.YES.
            var hero = new Hero { guId = Guid.NewGuid(), name = "Ann", level = 5, poisonDamegePercent = 0, moveForward = true };
            hero.hpParam.start = 50;
            hero.equipments.weapon = sword;
            // Only accessory slot 1 is set, so the Cast's list holds Guid.Empty in slot 0.
            hero.equipments.accessory[1] = ring;
            // fixEquipments[0] true maps to FIX, while the unset slot 1 maps to NOT_FIX.
            hero.fixEquipments[0] = true;
            // The pair's false becomes the enabled flag of the single available item.
            hero.availableItemsList.Add(new KeyValuePair<Guid, bool>(item, false));
            hero.skillLearnLevelsList.Add(new SkillInfo { skill = fire, level = 3 });

            // The catalog is passed so the conversion can add records to it, such as the talk
            // event checked at the end.
            var cast = new Cast(hero, catalog);

            Assert.Equal(CastType.ALLY, cast.casttype);
            Assert.Equal(hero.guId, cast.guId);
            Assert.Equal(hero.guId, cast.srcGuid);
            Assert.Equal(5, cast.level);
            Assert.Equal(50, cast.hpParam.start);
            Assert.Equal(100, cast.poisonDamageReductionPercentParam.start);
            Assert.Equal(Cast.MoveForwardType.YES, cast.moveForward);
            Assert.Equal(sword, cast.equipWeapon);
            Assert.Equal(new[] { Guid.Empty, ring }, cast.equipAccessory);
            Assert.Equal(Cast.EquipFixType.FIX, cast.equipFixed[0]);
            Assert.Equal(Cast.EquipFixType.NOT_FIX, cast.equipFixed[1]);
            Assert.False(Assert.Single(cast.availableItems).enabled);
            var skill = Assert.Single(cast.availableSkills);
            Assert.Equal(fire, skill.skill);
            Assert.Equal(3, skill.level);
            // The level-up exp list is filled to Hero.MAX_LEVEL entries.
            Assert.Equal(Mellero.Common.GameData.Hero.MAX_LEVEL, cast.levelUpExpList.Count);
            // A hero without an event gets a talk event made for it.
            Assert.IsType<Event>(catalog.getItemFromGuid(cast.EventRef));
        }

        [Fact]
        public void OldMonsterBecomesAnEnemyCastKeepingOnlyDropsThatNameAnItem()
        {
            var catalog = NewCatalog();
            Guid potion = Guid.NewGuid(), picture = Guid.NewGuid();
            // graphic is expected to map to face, hitpoint to hpParam and attack to powerParam.
            var monster = new Monster { guId = Guid.NewGuid(), graphic = picture, hitpoint = 80, attack = 12, exp = 7, money = 30 };
            // Drop A has a percent but no item and is left out; B's 25.5 percent is expected as
            // 25, with the fraction dropped.
            monster.dropItemB = potion;
            monster.dropItemBPercent = 25.5f;
            monster.dropItemAPercent = 90;
            monster.actionList.Add(new Monster.ActionPattern { turn = 2, action = ActionType.GUARD });

            var cast = new Cast(monster, catalog);

            Assert.Equal(CastType.ENEMY, cast.casttype);
            Assert.Equal(picture, cast.face);
            Assert.Equal(80, cast.hpParam.start);
            Assert.Equal(12, cast.powerParam.start);
            Assert.Equal(7, cast.exp);
            Assert.Equal(30, cast.money);
            var drop = Assert.Single(cast.dropItems);
            Assert.Equal(potion, drop.item);
            Assert.Equal(25, drop.percent);
            var action = Assert.Single(cast.battleActions);
            Assert.Equal(ActionType.GUARD, action.type);
            Assert.Equal(2, action.turn);
        }

        [Fact]
        public void OldItemKeepsItsKindAndValues()
        {
            NewCatalog();
            Guid slash = Guid.NewGuid();
            var sword = new Item { guId = Guid.NewGuid(), name = "Sword", type = ItemType.WEAPON, price = 120 };
            sword.weapon.attack = 15;
            sword.weapon.effect = slash;
            // A shield maps to UsageArmor with EquipPos.SHIELD, and an expendable to Consumption
            // with EquipPos.NONE.
            var shield = new Item { type = ItemType.SHIELD };
            shield.equipable.defense = 6;
            var potion = new Item { type = ItemType.EXPENDABLE };
            potion.expendable.hitpoint = 40;

            var weapon = new NItem(sword);
            Assert.Equal(sword.guId, weapon.guId);
            Assert.Equal(ItemType.WEAPON, weapon.srcItemType);
            Assert.True(weapon.UsageWeapon);
            Assert.True(weapon.IsDamage);
            Assert.False(weapon.UsageArmor);
            Assert.Equal(120, weapon.price);
            Assert.Equal(15, weapon.weapon.attack);
            // The weapon's effect wins over the expendable part's, on both sides.
            Assert.Equal(slash, weapon.expendable.effect);

            var armor = new NItem(shield);
            Assert.True(armor.UsageArmor);
            Assert.Equal(NItem.EquipPos.SHIELD, armor.equipType);
            Assert.Equal(6, armor.equipable.defense);

            var expendable = new NItem(potion);
            Assert.True(expendable.Consumption);
            Assert.Equal(NItem.EquipPos.NONE, expendable.equipType);
            Assert.Equal(40, expendable.expendable.hitpoint);
        }

        [Fact]
        public void OldSkillKeepsItsOptionsAndBothEffects()
        {
            NewCatalog();
            var old = new Skill { guId = Guid.NewGuid(), name = "Heal" };
            old.option.consumptionMagicpoint = 4;
            // Options and both effects carry over separately: the friend effect keeps hitpoint 30,
            // and the enemy effect keeps hitRate 80 with hitpoint 0.
            old.option.availableInField = false;
            old.friendEffect.hitpoint = 30;
            old.enemyEffect.hitRate = 80;

            var skill = new NSkill(old);

            Assert.Equal(old.guId, skill.guId);
            Assert.Equal(4, skill.OptionData.consumptionMagicpoint);
            Assert.False(skill.OptionData.availableInField);
            Assert.Equal(30, skill.FriendEffect.hitpoint);
            Assert.Equal(0, skill.EnemyEffect.hitpoint);
            Assert.Equal(80, skill.EnemyEffect.hitRate);
        }
    }
}
