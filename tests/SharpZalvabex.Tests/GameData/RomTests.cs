/*
 * Checks catalog-wide edits: formula tags and variables renamed everywhere they are referenced,
 * thumbnail job notifications, tag editing and pruning, source events found from spots and maps,
 * item enhancement, job level-ups, tag-filtered skill lists and copying layouts to a new
 * resolution. Each test fills a fresh catalog, runs one operation, then asserts that each
 * reference moved or stayed as expected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.GameData;
using Mellero.Common.Rom;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;
using Event = Mellero.Common.Rom.Event;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SharpZalvabex.Tests.GameData
{
    // Catalog.sInstance is shared: tests that set it must not run at once.
    public class RomTests
    {
        /// <summary>
        /// Wraps an int in an IntAttr for building command attribute lists.
        /// </summary>
        static Script.IntAttr Int(int value) => new Script.IntAttr { value = value };

        [Fact]
        public void FormulaTagRenamedAcrossTheDatabaseIsFoundAndResolvedUnderItsNewName()
        {
            var catalog = NewCatalog();
            var gs = catalog.getGameSettings();
            var crit = new Formula { name = "crit", Text = "a.atk * 3" };
            gs.FormulaList.Add(crit);
            gs.RawEscapePercentFormula = "#crit";
            // This reference is written with spaces inside and around it, and it is rewritten
            // below as well.
            var cast = Add(new Cast { RawFormula = "# crit " });
            // "#critical2" shares a prefix with the old name but is a separate tag, so the rename
            // must leave it alone.
            var other = Add(new Cast { RawFormula = "#critical2" });
            var damage = new ConsumptionValueFormulaEffectParam(Guid.Empty, ConsumptionValueFormulaEffectParam.FormulaEffectType.Damage, false) { RawFormula = "#crit" };
            Add(new NItem()).EffectParamSettings.EffectParamList.Add(damage);
            // A battle heal with formula recovery (attribute 5 is 2) keeps its formula in attribute 11.
            var heal = new Script.Command { type = Script.Command.FuncType.BTL_HEAL };
            // Attributes 0 to 10 are ints, with attribute 5 set to 2. The formula string is then
            // added as attribute 11.
            heal.attrList.AddRange(Enumerable.Range(0, 11).Select(i => Int(i == 5 ? 2 : 0)));
            heal.attrList.Add(new Script.StringAttr { value = "#crit" });
            Add(new Script()).commands.Add(heal);

            Formula.ReplaceTagNameAll(catalog, new Dictionary<string, string> { { "crit", "critical" } });
            // ReplaceTagNameAll rewrites the references only; the formula's own Name is set here
            // so that the references resolve.
            crit.Name = "critical";

            // Every reference, including the spaced one, is rewritten to exactly "#critical".
            Assert.Equal(new[] { "#critical", "#critical", "#critical", "#critical" },
                new[] { gs.RawEscapePercentFormula, cast.RawFormula, damage.RawFormula, heal.attrList[11].GetString() });
            Assert.Equal("#critical2", other.RawFormula);
            Assert.True(Formula.IsTagNameUsed(catalog, "critical"));
            Assert.False(Formula.IsTagNameUsed(catalog, "crit"));
            // Through the new tag, both the cast and the damage effect resolve to the formula
            // text.
            Assert.Equal("a.atk * 3", cast.formula);
            Assert.Equal("a.atk * 3", damage.Formula);
        }

        [Fact]
        public void VariableRenamedLeavesALocalOfTheSameNameAloneAndAnIndexBindsTheEventsOwnLocal()
        {
            var catalog = NewCatalog();
            // The template text also names the variable and is renamed along with it.
            var ev = Add(new Event { templateInfo = "name:gold\n" });
            ev.addNewSheet(catalog, "page", Script.Trigger.TALK);
            var global = new Script.VariableAttr("gold");
            var local = new Script.LocalVariableAttr("gold");
            var text = new Script.StringAttr { value = @"You have \$[gold] G" };
            // The array index points at the global variable by name, so it is renamed too.
            var element = new Script.ArrayVariableAttr { value = "bag", pointer = new Script.VariableAttr("gold") };
            catalog.getItemFromGuid<Script>(ev.FirstSheet.script).commands.Add(new Script.Command { attrList = { global, local, text, element } });
            var cond = new Event.Condition { type = Event.Condition.Type.COND_TYPE_VARIABLE, name = "gold" };
            ev.FirstSheet.condList.Add(cond);
            var entry = new VariableDefs.Entry { type = VariableDefs.VarType.DOUBLE, name = "gold" };
            // Before the rename the global variable counts as used. Afterwards, the old name does
            // not.
            Assert.True(VariableUtils.isVariableUsing(catalog, entry));

            VariableUtils.replaceVariableName(catalog, entry, "coins");

            // The global attr, the escaped name in the text, the array pointer, the sheet
            // condition and the template all change to "coins". The local attr keeps "gold".
            Assert.Equal(new[] { "coins", "gold", @"You have \$[coins] G", "coins", "coins", "name:coins\n" },
                new[] { global.value, local.value, text.value, element.pointer.GetString(), cond.name, ev.templateInfo });
            Assert.False(VariableUtils.isVariableUsing(catalog, entry));

            // An index of 65536 and more is bound to the event's own local, not another event's.
            foreach (var owner in new[] { ("pace", Guid.NewGuid()), ("idle", ev.guId) })
                catalog.getGameSettings().varDefs.addEntry(new VariableDefs.Entry { type = VariableDefs.VarType.DOUBLE | VariableDefs.VarType.ATTR_LOCAL, id = 100, name = owner.Item1, evGuid = owner.Item2 });
            // 65636 is 65536 + 100, so it refers to local id 100.
            var ifVar = new Script.Command { type = Script.Command.FuncType.IFVARIABLE, attrList = { Int(65636) } };
            catalog.getItemFromGuid<Script>(ev.FirstSheet.script).commands.Add(ifVar);
            cond.index = 65636;
            VariableUtils.bindAttrsForTemplateConverted(catalog, ev);
            // Binding replaces the int attr with a LocalVariableAttr and sets the condition's
            // name, both to "idle", this event's local.
            Assert.Equal(new[] { "idle", "idle" }, new[] { ((Script.LocalVariableAttr)ifVar.attrList[0]).value, cond.name });
        }

        [Fact]
        public void ThumbnailRedoneAfterAForcedOneNotifiesWhenItsJobEnds()
        {
            var jobs = new List<THUMBNAILMAKERNOTIFY>();
            // The static hook is swapped so that thumbnail requests only record their completion
            // callbacks, which the test then runs by hand.
            RomItem.createThumbnailFunction = (ref System.Drawing.Bitmap bmp, RomItem item, bool force, THUMBNAILMAKERNOTIFY done) => jobs.Add(done);
            try
            {
                var rom = new NItem();
                int notified = 0;
                rom.forceInvalidateThumbnail(null);
                jobs[0]();
                // A normal invalidation after the forced job has finished queues a second job.
                // Running that job calls the callback exactly once.
                rom.invalidateThumbnail(() => notified++);
                jobs[1]();
                Assert.Equal(1, notified);
            }
            finally
            {
                // The hook is static, so it is reset even when an assertion fails.
                RomItem.createThumbnailFunction = null;
            }
        }

        [Fact]
        public void TagsAreAddedRenamedAndUnusedOnesPruned()
        {
            NewCatalog();
            var sword = Add(new NItem());
            var bow = Add(new NItem());
            var tags = new TagDataManager();
            tags.AddTag(sword, "edge");
            // "edge" and "#edge" name the same tag.
            tags.AddTag(bow, "#edge");
            tags.AddTag(bow, "ranged");
            tags.AddTag(new MenuSettings.MenuItem(), "button");

            tags.RenameTag(typeof(NItem), "edge", "blade");
            tags.RemoveTag(bow, "ranged");

            // Tags are stored as a space-led list of hash-prefixed names.
            Assert.Equal(" #blade", sword.tags);
            Assert.Equal(new[] { "#blade" }, TagDataManager.ParseTag(bow.tags, false));
            // "ranged" is gone from the NItem tag list after it was removed from its only item.
            Assert.Equal(new[] { "#blade" }, tags.GetInfoListByType(typeof(NItem)).Select(x => x.name));
            // Menu item tags are never pruned.
            Assert.Equal(new[] { "#button" }, tags.GetInfoListByType(typeof(MenuSettings.MenuItem)).Select(x => x.name));
            // A name is matched as it is written, and only as a whole tag.
            var lib = new NItem { tags = " #c++-old #c++" };
            tags.RenameTag(lib, "c++", "cpp");
            // The "+" signs are matched literally, and "c++-old" is not a whole-tag match, so only
            // "#c++" changes.
            Assert.Equal(" #c++-old #cpp", lib.tags);
        }

        [Fact]
        public void EventMadeForACastIsFoundFromItsSpotAndItsMap()
        {
            var catalog = NewCatalog();
            var cast = Add(new Cast { graphic = Guid.NewGuid() });
            var ev = cast.getSourceEvent(catalog);
            // The first call creates the event, and a second call returns that same event.
            Assert.Same(ev, cast.getSourceEvent(catalog));
            // The event belongs to the cast, uses its graphic, talks, and is listed among the
            // game's source events.
            Assert.Equal(new[] { cast.guId, cast.guId, cast.graphic }, new[] { ev.ParentGuid, ev.CastGuid, ev.FirstSheet.graphic });
            Assert.Equal(Script.Trigger.TALK, ev.FirstSheet.trigger);
            Assert.Contains(ev.guId, catalog.getGameSettings().sourceEvents);

            var spot = new Script.SpotAttr { mapGuid = Guid.NewGuid(), id = 4 };
            catalog.getItemFromGuid<Script>(ev.FirstSheet.script).commands.Add(new Script.Command { type = Script.Command.FuncType.PLMOVE, attrList = { spot } });
            var map = Add(new Map());
            map.events.Add(new Map.EventRef { guId = ev.guId });

            Assert.Equal(new[] { ev }, EventUtil.getEventListToSpot(catalog, new Script.SpotAttr { mapGuid = spot.mapGuid, id = 4 }));
            // Spots match on both map and id, so id 5 finds nothing.
            Assert.Empty(EventUtil.getEventListToSpot(catalog, new Script.SpotAttr { mapGuid = spot.mapGuid, id = 5 }));
            Assert.Equal(new[] { spot }, EventUtil.getSpotAttrList(catalog, map.events[0]));
            // The map whose event refs list the event is found from the event.
            Assert.Same(map, EventUtil.getMapIncludeEvent(catalog, ev));
            // Common events are not looked at.
            catalog.getGameSettings().commonEvents.Add(ev.guId);
            Assert.Empty(EventUtil.getEventListToSpot(catalog, spot));
        }

        [Fact]
        public void ItemEnhancementRaisesItsStatusEffectPriceAndCritical()
        {
            var catalog = NewCatalog();
            var atk = catalog.getGameSettings().GetCastStatusParamInfo("atk").guId;
            var ring = Add(new NItem());
            // A new item starts with nine effect parameters.
            Assert.Equal(9, ring.EffectParamSettings.EffectParamList.Count);

            ring.Enhance((int)EnhancedCategoryType.change, (int)EnhancedChangeType.attack, true, 5);
            // Adds 50% of the 5 already there, truncated to 2.
            ring.AdvancedEnhance(atk, 50, true, (int)EnhancedSameParamOperation.add);
            // The price index is the enum distance from level within the basic category. Adding 30
            // to a price of 1 gives 31.
            ring.Enhance((int)EnhancedCategoryType.basic, EnhancedBaseParamType.price - EnhancedBaseParamType.level, true, 30);
            // The weapon category lists the weapon's attribute attack, then critical.
            ring.Enhance((int)EnhancedCategoryType.weapon, 1, true, 10);

            Assert.Equal(7, ring.Attack);
            Assert.Equal(7, ring.EffectParamSettings.GetStatusChangeEffectParam(atk).ChangeParam);
            Assert.Equal(31, ring.price);
            Assert.Equal(10, ring.Critical);
        }

        [Fact]
        public void JobLevelsUpByExperienceWithItsGrowthStatusSkillsAndConditions()
        {
            var catalog = NewCatalog();
            var skill = Add(new NSkill());
            var poison = Add(new Condition());
            var job = Add(new Job());
            // Fills the job's status table with the game's status ids and keys.
            job.StatusParam.Normalize(GameSettings.StatusIDs, GameSettings.StatusKeys, true);
            job.availableSkills.Add(new SkillInfo { skill = skill.guId, level = 2 });
            job.AvailableConditionList.Add(new AvailableConditionInfo { condition = poison.guId, level = 3 });
            job.AvailableConditionList.Add(new AvailableConditionInfo { condition = poison.guId, level = 2, Enabled = false });
            var member = new CastJob { rom = job, level = 1, paramPercent = 100 };
            member.statusValue.InitializeStatus(catalog.getGameSettings(), job.StatusParam, 1);
            var skills = new List<NSkill>();
            var conditions = new List<Condition>();

            // Growth rate 2: 20 reaches level 2, 60 level 3, 120 level 4.
            member.AddExp(60, catalog, skills, conditions);

            Assert.Equal(3, member.level);
            Assert.Equal(new[] { skill }, skills);
            // The skill learnt at 2 and the enabled poison entry at 3 are reported. The disabled
            // level-2 entry is not.
            Assert.Equal(new[] { poison }, conditions);
            // Max HP grows 30, +5, +5.05.
            Assert.Equal(40, member.maxHitpoint);
            Assert.Equal(40, member.calcMaxHitPoint());
            member.paramPercent = 50;
            // paramPercent 50 halves the computed maximum to 20.
            Assert.Equal(20, member.calcMaxHitPoint());
            // Without an experience table the level stays.
            job.levelUpExpList = null;
            member.AddExp(60, catalog, skills, conditions);
            // The test expects the level to stay at 3 and exp to read 0.
            Assert.Equal(new[] { 3, 0 }, new[] { member.level, member.exp });
        }

        [Fact]
        public void SkillsOfATaggedEntryAreTheRomsWithEveryTagAndNoneOfTheMinusOnes()
        {
            NewCatalog();
            var fire = new NSkill { tags = "#magic #fire" };
            var ice = new NSkill { tags = "#magic #ice" };
            var cast = new Cast();
            // The tag entry takes skills with every "#magic" tag and none marked "-#fire". fire is
            // also listed on its own, at level 3.
            cast.AvailableSkillInfoList.Add(new AvailableSkillInfo { TargetTags = "#magic -#fire", level = 5 });
            cast.AvailableSkillInfoList.Add(new AvailableSkillInfo { skill = fire.guId, level = 3 });

            // The "#melee" skill lacks "#magic" and must be left out.
            var learnt = cast.GetAvailableSkillInfoAllList(new List<RomItem> { fire, ice, new NSkill { tags = "#melee" } });

            // fire appears once, at its explicit level 3. ice comes from the tag entry at 5. The
            // results are ordered by level so the comparison does not depend on result order.
            Assert.Equal(new[] { (fire.guId, 3), (ice.guId, 5) }, learnt.Select(x => (x.skill, x.level)).OrderBy(x => x.level));
            // Items are expanded from the cast's own item list.
            var potion = new NItem { tags = "#magic" };
            cast.AvailableItemInfoList.Add(new AvailableItemInfo { TargetTags = "#magic", level = 2 });
            // For item entries, the item's id is returned in the skill field.
            Assert.Equal(new[] { (potion.guId, 2) }, cast.GetAvailableItemInfoAllList(new List<RomItem> { potion }).Select(x => (x.skill, x.level)));
            // A system tag is tested against the item's kind.
            Assert.Equal(new[] { true, false }, new[] { new NItem { UsageWeapon = true }, new NItem() }.Select(x => x.IsMatchSystemTags(new FilterTagProperty("weapons"))));
        }

        [Fact]
        public void LayoutCopiedToANewResolutionScalesItsMenuAndFollowsItsLinks()
        {
            var catalog = NewCatalog();
            var layouts = catalog.getLayoutProperties();
            var menu = new MenuSettings { resolution = new Vector2(640, 480) };
            var button = new MenuSettings.MenuItem { position = new Vector2(320, 240), size = new Vector2(64, 48), image = Guid.NewGuid(), openMenu = menu.guId };
            // The button is nested as a sub-item and opens its own menu, so the copy has to relink
            // it.
            menu.items.Add(new MenuSettings.MenuItem { subItems = { button } });
            var node = new LayoutProperties.LayoutNode { Name = "shop_640x480", MenuSettings = menu, NodeType = LayoutProperties.LayoutNode.NodeTypes.UserResource };
            layouts.UserLayoutNodes.Add(node);
            var system = new LayoutProperties.LayoutNode { Name = "title", MenuSettings = new MenuSettings(), NodeType = LayoutProperties.LayoutNode.NodeTypes.SystemResource };
            layouts.SystemLayoutNodes.Add(system);
            var open = new Script.GuidAttr { value = node.Guid };
            // A script attribute points at the layout node, so the copy has to repoint it.
            Add(new Script()).commands.Add(new Script.Command { attrList = { open } });

            layouts.CreateLayoutNodeWithResolution(new Vector2(1280, 720), true, true, false, false);

            var copy = layouts.UserLayoutNodes[1];
            var moved = copy.MenuSettings.items[0].subItems[0];
            Assert.Equal("shop_1280x720", copy.Name);
            // The scale is 1280/640 = 2 across and 720/480 = 1.5 down: 320→640, 240→360, 64→128,
            // 48→72.
            Assert.Equal(new[] { 640f, 360f, 128f, 72f }, new[] { moved.position.X, moved.position.Y, moved.size.X, moved.size.Y });
            // The source menu's button is left unmoved.
            Assert.Equal(320f, button.position.X);
            Assert.Equal(copy.MenuSettings.guId, moved.openMenu);
            // The button's link now targets the copied menu, and the script attribute now targets
            // the copied node.
            Assert.Equal(copy.Guid, open.value);
            Assert.Contains(button.image, copy.GetUsingResourceGuids());
            // A system layout is replaced by a copy that keeps its ids; with systemOnly no user copy is made.
            var sys = Assert.Single(layouts.SystemLayoutNodes);
            Assert.NotSame(system, sys);
            Assert.Equal(new[] { system.Guid, system.MenuSettings.guId }, new[] { sys.Guid, sys.MenuSettings.guId });
            layouts.CreateLayoutNodeWithResolution(new Vector2(800, 600), true, true, false, true);
            // With systemOnly, no user copy is made, so the count stays at 2.
            Assert.Equal(2, layouts.UserLayoutNodes.Count);
        }
    }
}
