/*
 * Keeps the game's variable table (catalog.getGameSettings(true).varDefs) in step with every place
 * a variable is referenced: event sheet scripts and conditions, cast formulas and AI sheets, item
 * and skill formulas, menu layout items and game-wide formulas. Two registration passes add
 * entries. One turns raw numeric indices in known command slots into entries with generated names.
 * The other records named attributes and conditions that the table does not yet define.
 * isVariableUsing and replaceVariableName walk the same referrers in a similar order, one stopping
 * at the first match and the other rewriting matches in place. bindAttrsForTemplateConverted turns
 * one event's index-based slots back into name-based attributes using entries already in the
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.Event;
using static Mellero.Common.Rom.LayoutProperties;
using static Mellero.Common.Rom.MenuSettings;
using static Mellero.Common.Rom.Script;

namespace Mellero.Common
{
    /// <summary>
    /// Holds only static routines and no fields. Each routine fetches the variable table from the
    /// catalog when called, so entries added by one routine are visible to any routine called after
    /// it.
    /// </summary>
    public class VariableUtils
    {
        /// <summary>
        /// Runs the index-registration pass for every event the catalog's filtered list returns.
        /// Every reference found becomes an entry named from noname.
        /// </summary>
        public static void addUsingVariableIndexList(Catalog catalog, String noname)
        {
            foreach (Event ev in catalog.getFilteredItemList(typeof(Event), true))
            {
                addUsingVariableIndexListImpl(catalog, ev, noname);
            }
        }

        /// <summary>
        /// Registers table entries for variable indices stored in specific slots of specific
        /// command types in this event's sheet scripts. Each command's attribute list is walked by
        /// position, following the slot layout of that command type. Slots before the ones of
        /// interest are read only to advance i. The offsets used here are the same as those in
        /// bindAttrsForTemplateConverted.
        /// </summary>
        public static void addUsingVariableIndexListImpl(Catalog catalog, Event ev, String noname)
        {
            VariableDefs vars = catalog.getGameSettings(true).varDefs;
            // Turns one index attribute into a new table entry of the given base type and passes
            // it to vars.addEntry.
            Action<VariableDefs.VarType, Script.IntAttr, Script> parseIndex = delegate (VariableDefs.VarType type, Script.IntAttr attr, Script script)
            {
                // Slots fetched with `as Script.IntAttr` are null when the slot holds another
                // attribute kind, such as a name-based one. Those slots are skipped.
                if (attr == null)
                    return;

                int index = attr.value;

                VariableDefs.Entry entry = new VariableDefs.Entry();
                entry.type = type;

                // An index at or above LOCAL_SWITCH_OFFSET_old is treated as event-local. The
                // entry gets the ATTR_LOCAL flag and this event's guid, and the offset is
                // subtracted from the id. For example, LOCAL_SWITCH_OFFSET_old + 3 becomes local
                // id 3, while a plain 3 stays global id 3.
                bool isLocal = index >= VariableDefs.LOCAL_SWITCH_OFFSET_old;
                if (isLocal)
                {
                    entry.type |= VariableDefs.VarType.ATTR_LOCAL;
                    entry.evGuid = ev.guId;
                    index -= VariableDefs.LOCAL_SWITCH_OFFSET_old;
                }
                // isLocal and the entry's event guid tell getUniqueName which namespace the
                // generated name must be unique in. The false flag and the "_" separator are
                // passed through as given.
                entry.name = vars.getUniqueName(noname, entry.evGuid, isLocal, false, "_");
                entry.id = index;

                vars.addEntry(entry);
            };

            // Each sheet's script is resolved through the catalog by its guid.
            foreach (Event.Sheet sheet in ev.sheetList)
            {
                Script script = catalog.getItemFromGuid(sheet.script) as Script;
                foreach (Script.Command cmd in script.commands)
                {
                    // SPPICTURE layout: slots 0 to 4 are read in order, with slot 4 being the
                    // parameter style. Only when that style equals 2 are slots 5 and 6 registered
                    // as numeric X and Y indices.
                    if (cmd.type == Script.Command.FuncType.SPPICTURE)
                    {
                        int i = 0;

                        Script.IntAttr atPosType = cmd.attrList[i++] as Script.IntAttr;
                        Script.VariableAttr spCatalogName = cmd.attrList[i++] as Script.VariableAttr;
                        Script.IntAttr posType = cmd.attrList[i++] as Script.IntAttr;
                        Script.IntAttr pageType = cmd.attrList[i++] as Script.IntAttr;
                        Script.IntAttr paramStyle = cmd.attrList[i++] as Script.IntAttr;
                        if (paramStyle.value == 2)
                        {
                            Script.IntAttr attrX = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrX, script);
                            Script.IntAttr attrY = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrY, script);
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.SPTEXT)
                    {
                        int i = 0;

                        Script.IntAttr atPosType = cmd.attrList[i++] as Script.IntAttr;
                        Script.VariableAttr spCatalogName = cmd.attrList[i++] as Script.VariableAttr;
                        Script.IntAttr posType = cmd.attrList[i++] as Script.IntAttr;
                        // SPTEXT differs from SPPICTURE only in slot 3, which holds an ARGB colour
                        // instead of a page type. The style stays at slot 4 and the X/Y indices at
                        // slots 5 and 6.
                        Color color = Color.FromArgb(cmd.attrList[i++].GetInt());
                        Script.IntAttr paramStyle = cmd.attrList[i++] as Script.IntAttr;
                        if (paramStyle.value == 2)
                        {
                            Script.IntAttr attrX = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrX, script);
                            Script.IntAttr attrY = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrY, script);
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.SPMOVE)
                    {
                        int i = 0;

                        Script.IntAttr type = cmd.attrList[i++] as Script.IntAttr;
                        Script.IntAttr attrTime = cmd.attrList[i++] as Script.IntAttr;
                        Script.IntAttr attrAccel = cmd.attrList[i++] as Script.IntAttr;
                        Script.VariableAttr spCatalogName = cmd.attrList[i++] as Script.VariableAttr;
                        // SPMOVE skips slot 4 without reading it. The parameter type sits at slot
                        // 5 and, when it equals 2, the target X and Y indices sit at slots 6 and
                        // 7.
                        i++;
                        Script.IntAttr paramType = cmd.attrList[i++] as Script.IntAttr;
                        if (paramType.value == 2)
                        {
                            Script.IntAttr attrToX = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrToX, script);
                            Script.IntAttr attrToY = cmd.attrList[i++] as Script.IntAttr;
                            parseIndex(VariableDefs.VarType.DOUBLE, attrToY, script);
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.HLVARIABLE)
                    {
                        // HLVARIABLE: slot 1 is the target variable index and slot 2 is the source
                        // kind. Only the VARIABLE and VARIABLE_REF source kinds carry a further
                        // index, at slot 3. Every other kind registers just the target.
                        int i = 0;

                        Script.IntAttr stepParam = cmd.attrList[i++] as Script.IntAttr;
                        Script.IntAttr attrIndex = cmd.attrList[i++] as Script.IntAttr;
                        parseIndex(VariableDefs.VarType.DOUBLE, attrIndex, script);
                        // This direct `.value` requires slot 2 to be an IntAttr. Unlike the slots
                        // passed to parseIndex, it has no null skip.
                        Script.Command.VarSourceType sourceType = (Script.Command.VarSourceType)(cmd.attrList[i++] as Script.IntAttr).value;
                        switch (sourceType)
                        {
                            case Script.Command.VarSourceType.VARIABLE:
                                {
                                    Script.IntAttr sourceIndex = cmd.attrList[i++] as Script.IntAttr;
                                    parseIndex(VariableDefs.VarType.DOUBLE, sourceIndex, script);
                                }
                                break;

                            case Script.Command.VarSourceType.VARIABLE_REF:
                                {
                                    Script.IntAttr sourceIndex = cmd.attrList[i++] as Script.IntAttr;
                                    parseIndex(VariableDefs.VarType.DOUBLE, sourceIndex, script);
                                }
                                break;
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.STRING_VARIABLE)//UI文字列置換
                    {
                        // Slot 0 is registered as a string variable only when its integer value is
                        // non-negative. A negative value adds no entry.
                        if (cmd.attrList[0].GetInt() >= 0)
                        {
                            parseIndex(VariableDefs.VarType.STRING, cmd.attrList[0] as Script.IntAttr, script);
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.CHANGE_STRING_VARIABLE)
                    {
                        // Unlike STRING_VARIABLE, slot 0 is registered with no sign check.
                        // parseIndex still skips it if it is not an IntAttr.
                        int i = 0;
                        parseIndex(VariableDefs.VarType.STRING, cmd.attrList[i++] as Script.IntAttr, script);
                    }
                    else if (cmd.type == Script.Command.FuncType.GET_TERRAIN)
                    {
                        int i = 0;

                        // The mode in slot 0 decides how many position slots follow.
                        // MODE_EVENT_POS has one guid slot, MODE_VARIABLE_POS has two numeric
                        // indices and MODE_PLAYER_POS has none. Example: with MODE_VARIABLE_POS,
                        // slots 1 and 2 are X and Y, slot 3 is the area flag and slot 4 the
                        // result. With MODE_PLAYER_POS, slot 1 is the area flag and slot 2 the
                        // result.
                        Script.Command.FuncTerrainMode mode = (Script.Command.FuncTerrainMode)cmd.attrList[i++].GetInt();

                        switch (mode)
                        {
                            case Script.Command.FuncTerrainMode.MODE_EVENT_POS:
                                // The guid is read only to move i past this slot.
                                cmd.attrList[i++].GetGuid();
                                break;
                            case Script.Command.FuncTerrainMode.MODE_VARIABLE_POS:
                                parseIndex(VariableDefs.VarType.DOUBLE, cmd.attrList[i++] as Script.IntAttr, script);
                                parseIndex(VariableDefs.VarType.DOUBLE, cmd.attrList[i++] as Script.IntAttr, script);
                                break;
                            case Script.Command.FuncTerrainMode.MODE_PLAYER_POS:
                                break;
                        }

                        int cmdArea = cmd.attrList[i++].GetInt();
                        Script.IntAttr attr = cmd.attrList[i++] as Script.IntAttr;
                        // An area flag of 0 makes the result slot a string variable. Any other
                        // value makes it a numeric variable.
                        if (cmdArea == 0)
                        {
                            parseIndex(VariableDefs.VarType.STRING, attr, script);
                        }
                        else
                        {
                            parseIndex(VariableDefs.VarType.DOUBLE, attr, script);
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.SWITCH)
                    {
                        // SWITCH and IFSWITCH both keep a flag index in slot 0.
                        Script.IntAttr attrSW = cmd.attrList[0] as Script.IntAttr;
                        parseIndex(VariableDefs.VarType.FLAG, attrSW, script);
                    }
                    else if (cmd.type == Script.Command.FuncType.IFSWITCH)
                    {
                        Script.IntAttr attrSW = cmd.attrList[0] as Script.IntAttr;
                        parseIndex(VariableDefs.VarType.FLAG, attrSW, script);
                    }
                    else if (cmd.type == Script.Command.FuncType.IFVARIABLE)
                    {
                        int i = 0;
                        // IFVARIABLE keeps the compared numeric variable index in slot 0.
                        Script.IntAttr attrVariable = cmd.attrList[i++] as Script.IntAttr;
                        parseIndex(VariableDefs.VarType.DOUBLE, attrVariable, script);
                    }
                    else if (cmd.type == Script.Command.FuncType.IF_STRING_VARIABLE)
                    {
                        if (cmd.attrList[0].GetInt() >= 0)
                        {
                            parseIndex(VariableDefs.VarType.STRING, cmd.attrList[0] as Script.IntAttr, script);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when one attribute refers to the entry. A global entry matches a
        /// VariableAttr with the same name. A local entry matches a LocalVariableAttr with the same
        /// name, and only when guId is the entry's own event. A StringAttr matches when it embeds
        /// the reference marker, and a ConditionAttr is searched recursively.
        /// </summary>
        private static bool attrCheckImpl(VariableDefs.Entry entry, Script.Attr attr, Guid guId)
        {
            if (!entry.isLocal())
            {
                if (attr is Script.VariableAttr)
                {
                    if (attr.GetString() == entry.name)
                        return true;
                }
            }
            else
            {
                if (entry.isLocal() && entry.evGuid == guId)
                {
                    if (attr is Script.LocalVariableAttr)
                    {
                        if (attr.GetString() == entry.name)
                            return true;
                    }
                }
            }


            //本当はGetString()ではなくSerializeにすれば配列にも対応できるんだけど……
            if (attr is Script.StringAttr)
            {
                // Text references use \$L[name] for locals, counted only inside the owning event,
                // and \$[name] for globals. The closing bracket is part of the search string, so a
                // global named hp matches "HP \$[hp]" but not "\$[hp2]".
                if (entry.isLocal())
                {
                    if (entry.evGuid == guId
                        && attr.GetString().Contains(@"\$L[" + entry.name + "]"))
                    {
                        return true;
                    }

                }
                else
                {
                    if (attr.GetString().Contains(@"\$[" + entry.name + "]"))
                    {
                        return true;
                    }
                }
            }
            // A ConditionAttr carries its own condition list. That list is searched with the same
            // guid, so this method and checkConditionImpl call each other.
            if (attr is Script.ConditionAttr)
            {
                if (checkConditionImpl(entry, ((Script.ConditionAttr)attr).condList, guId))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if any condition in the list, or any attribute inside it, refers to the
        /// entry. An empty list yields false.
        /// </summary>
        private static bool checkConditionImpl(VariableDefs.Entry entry,List<Event.Condition> condList, Guid evGuid)
        {
            foreach (Event.Condition cond in condList)
            {
                if (cond.type == Event.Condition.Type.COND_TYPE_VARIABLE
                 || cond.type == Event.Condition.Type.COND_TYPE_VARIABLE_OLD
                 || cond.type == Event.Condition.Type.COND_TYPE_STRVARIABLE)
                {
                    // Locality must agree. A global entry matches a global condition from any
                    // caller guid. A local entry matches a local condition only when evGuid equals
                    // the entry's event. A local entry never matches a global condition, and a
                    // global entry never matches a local one.
                    if (entry.isLocal() == cond.local && (!cond.local || evGuid == entry.evGuid))
                    {
                        if (cond.name == entry.name)
                            return true;
                    }
                }
                else if (cond.type == Event.Condition.Type.COND_TYPE_ARRAY_VAR
                      || cond.type == Event.Condition.Type.COND_TYPE_ARRAY_SW
                      || cond.type == Event.Condition.Type.COND_TYPE_ARRAY_STRVAR)
                {
                    // The array's own name is compared without any locality test. Only the pointer
                    // (index) name goes through the locality rule.
                    if (cond.name == entry.name)
                        return true;

                    if (entry.isLocal() == cond.local && (!cond.local || evGuid == entry.evGuid))
                    {
                        if (cond.pointerName == entry.name)
                            return true;
                    }
                }

                // Attributes are searched for every condition type, including types not handled
                // above. The pointer of each array attribute is searched as well.
                foreach (Script.Attr attr in cond.attrList)
                {
                    if (attrCheckImpl(entry, attr, evGuid))
                        return true;

                    if (attr is Script.ArrayVariableAttr arrayAttr)
                    {
                        if (attrCheckImpl(entry, arrayAttr.pointer, evGuid))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether anything still references the entry, returning at the first match.
        /// Scripts and event sheet conditions are searched for all entries. Casts, items, skills
        /// and menu layout items are searched only for global entries, so a local entry can only be
        /// found in its event's scripts and conditions.
        /// </summary>
        public static bool isVariableUsing(Catalog catalog, VariableDefs.Entry entry)
        {
            VariableDefs vars = catalog.getGameSettings(true).varDefs;

            // An entry with no name cannot be referenced by name, so it is reported as unused.
            if (String.IsNullOrEmpty(entry.name))
                return false;

            //script execute
            foreach (Script script in catalog.getFilteredItemList(typeof(Script), true))
            {
                // Scripts that belong to no event are skipped, since the local-variable rules need
                // the owning event's guid.
                Event ev = catalog.getEventByScript(script);
                if (ev == null)
                    continue;

                foreach (Script.Command cmd in script.commands)
                {
                    foreach (Script.Attr attr in cmd.attrList)
                    {
                        if (attrCheckImpl(entry, attr, ev.guId))
                            return true;

                        // The pointer of an array attribute is nested inside it, so it is checked
                        // on its own as well.
                        if (attr is Script.ArrayVariableAttr)
                        {
                            if (attrCheckImpl(entry, ((Script.ArrayVariableAttr)attr).pointer, ev.guId))
                                return true;
                        }
                    }
                }
            }

            //event condition
            foreach (Event ev in catalog.getFilteredItemList(typeof(Event), true))
            {
                foreach (Event.Sheet sheet in ev.sheetList)
                {
                    if (checkConditionImpl(entry, sheet.condList, ev.guId))
                        return true;
                }
            }

            if (!entry.isLocal())
            {
                //cast formula
                foreach (Cast cast in catalog.getFilteredItemList(typeof(Cast), true))
                {
                    // The cast formula is searched for the bare name rather than the \$[name]
                    // marker. Any substring hit counts, so a name hp would match a formula
                    // containing maxhp.
                    if (cast.formula.Contains(entry.name))
                        return true;

                    foreach (AISheet aiSheet in cast.aiSheets)
                    {
                        // The cast's guid stands in for an event guid. Only global entries reach
                        // this point, and they pass the locality test without comparing guids.
                        if (checkConditionImpl(entry, aiSheet.condList, cast.guId))
                            return true;

                        foreach (ActionInfo action in aiSheet.actions)
                        {
                            if (checkConditionImpl(entry, action.conditionList, cast.guId))
                                return true;
                        }
                    }
                }

                //char info
                {
                    // Item and skill formulas are searched for the global \$[name] marker.
                    string formulaName = "\\$[" + entry.name + "]";
                    foreach (NItem item in catalog.getFilteredItemList(typeof(NItem), true).Cast<NItem>())
                    {
                        // Items without a weapon have no weapon formula to search.
                        if (item.weapon != null)
                        {
                            if (item.weapon.formula.Contains(formulaName))
                                return true;
                        }
                    }
                    foreach (NSkill skill in catalog.getFilteredItemList(typeof(NSkill), true).Cast<NSkill>())
                    {
                        if (skill.EnemyEffectHitpointFormula.Contains(formulaName))
                            return true;
                        if (skill.FriendEffectHitpointFormula.Contains(formulaName))
                            return true;

                        // Enemy and friend effect parameters are searched as one sequence. Only
                        // ConsumptionValueFormulaEffectParam items contribute a formula.
                        foreach (var effectParam in skill.EnemyEffectParamSettings.EffectParamList.Concat(skill.FriendEffectParamSettings.EffectParamList))
                        {
                            if (effectParam is ConsumptionValueFormulaEffectParam param)
                            {
                                if (param.Formula.Contains(formulaName))
                                    return true;
                            }
                        }
                    }
                }

                //MenuCommand text && Slider Variable && visibility condition

                {
                    string formulaName = "\\$[" + entry.name + "]";
                    // Menu items of every layout node are checked for the marker in their text and
                    // slider variable. Their visibility conditions are checked with Guid.Empty as
                    // the owning guid.
                    foreach (LayoutNode layoutNode in catalog.getLayoutProperties().AllLayoutNodes)
                    {
                        foreach (MenuItem item in layoutNode.MenuSettings.ParseAllItems())
                        {
                            if (item.text.Contains(formulaName))
                                return true;

                            if (item.sliderVariable.Contains(formulaName))
                                return true;

                            if (checkConditionImpl(entry, item.visibilitySwitch.condList, Guid.Empty))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rewrites one attribute in place, using the same matching rules as attrCheckImpl. It
        /// returns false on every path, so its only effect is the change made to the attribute or
        /// its nested conditions.
        /// </summary>
        private static bool attrReplaceImpl(VariableDefs.Entry entry, Script.Attr attr, Guid guId, string newName)
        {
            if (!entry.isLocal())
            {
                if (attr is Script.VariableAttr)
                {
                    if (attr.GetString() == entry.name)
                        ((Script.VariableAttr)attr).value = newName;
                }
            }
            else
            {
                if (entry.isLocal() && entry.evGuid == guId)
                {
                    if (attr is Script.LocalVariableAttr)
                    {
                        if (attr.GetString() == entry.name)
                            ((Script.LocalVariableAttr)attr).value = newName;
                    }
                }
            }


            //本当はGetString()ではなくSerializeにすれば配列にも対応できるんだけど……
            if (attr is Script.StringAttr strAttr)
            {
                // For a local entry, Replace runs without a Contains check first. If the marker is
                // absent, the text stays the same.
                if (entry.isLocal())
                {
                    if (entry.evGuid == guId)
                    {
                        strAttr.value
                            = strAttr.value.Replace(@"\$L[" + entry.name + "]", @"\$L[" + newName + "]");
                    }

                }
                else
                {
                    if (attr.GetString().Contains(@"\$[" + entry.name + "]"))
                    {
                        strAttr.value
                            = strAttr.value.Replace(@"\$[" + entry.name + "]", @"\$[" + newName + "]");
                    }
                }
            }
            // Nested conditions are rewritten by ReplaceCondition, which calls back into this
            // method for their attributes.
            if (attr is Script.ConditionAttr condAttr)
            {
                ReplaceCondition(entry, newName, condAttr.condList, guId);
            }

            return false;
        }

        /// <summary>
        /// Rewrites every command attribute of one script, and each array attribute's pointer.
        /// evGuid must be the guid of the event that owns the script, or local references will not
        /// match.
        /// </summary>
        public static void ReplaceScript(VariableDefs.Entry entry, String newName, Script script, Guid evGuid)
        {
            foreach (Script.Command cmd in script.commands)
            {
                foreach (Script.Attr attr in cmd.attrList)
                {
                    attrReplaceImpl(entry, attr, evGuid, newName);

                    if (attr is Script.ArrayVariableAttr)
                    {
                        attrReplaceImpl(entry, ((Script.ArrayVariableAttr)attr).pointer, evGuid, newName);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the matching rules of checkConditionImpl but assigns newName instead of
        /// returning. As in that method, array names are renamed regardless of locality, while
        /// pointer names follow the locality rule.
        /// </summary>
        public static void ReplaceCondition(VariableDefs.Entry entry,String newName, List<Event.Condition> condList, Guid evGuid)
        {
            foreach (Event.Condition cond in condList)
            {
                if (cond.type == Event.Condition.Type.COND_TYPE_VARIABLE
                 || cond.type == Event.Condition.Type.COND_TYPE_VARIABLE_OLD
                 || cond.type == Event.Condition.Type.COND_TYPE_STRVARIABLE)
                {
                    if (entry.isLocal() == cond.local && (!cond.local || evGuid == entry.evGuid))
                    {
                        if (cond.name == entry.name)
                            cond.name = newName;
                    }
                }
                else if (cond.type == Event.Condition.Type.COND_TYPE_ARRAY_VAR
                      || cond.type == Event.Condition.Type.COND_TYPE_ARRAY_SW
                      || cond.type == Event.Condition.Type.COND_TYPE_ARRAY_STRVAR)
                {
                    if (cond.name == entry.name)
                        cond.name = newName;

                    if (entry.isLocal() == cond.local && (!cond.local || evGuid == entry.evGuid))
                    {
                        if (cond.pointerName == entry.name)
                            cond.pointerName = newName;
                    }
                }

                foreach (Script.Attr attr in cond.attrList)
                {
                    attrReplaceImpl(entry, attr, evGuid, newName);

                    if (attr is Script.ArrayVariableAttr)
                    {
                        attrReplaceImpl(entry, ((Script.ArrayVariableAttr)attr).pointer, evGuid, newName);
                    }
                }
            }
        }

        /// <summary>
        /// Renames every reference to the entry, walking roughly the same referrers as
        /// isVariableUsing. entry.name is read as the old name throughout, and the entry itself is
        /// not modified here. For globals, the walk also covers item effect parameters, cast raw
        /// formulas and the game-wide formula list.
        /// </summary>
        public static void replaceVariableName(Catalog catalog, VariableDefs.Entry entry, String newName)
        {
            GameSettings gSet = catalog.getGameSettings(true);

            foreach (Script script in catalog.getFilteredItemList(typeof(Script), true))
            {
                Event ev = catalog.getEventByScript(script);
                if (ev == null)
                    continue;

                ReplaceScript(entry, newName, script, ev.guId);
            }

            foreach (Event ev in catalog.getFilteredItemList(typeof(Event), true))
            {
                foreach (Event.Sheet sheet in ev.sheetList)
                    ReplaceCondition(entry, newName, sheet.condList, ev.guId);
                
                // Template info lists names as "name:<name>\n" lines and is rewritten for local
                // and global entries alike. Renaming hp to life turns "name:hp\n" into
                // "name:life\n". The trailing newline keeps "name:hp2\n" unchanged.
                string target = "name:" + entry.name + "\n";  // テンプレートの丸投げ
                if (ev.templateInfo.IndexOf("name:" + entry.name + "\n") >= 0)
                {
                    ev.templateInfo = ev.templateInfo.Replace(target, "name:" + newName + "\n");
                }
            }

            if (!entry.isLocal())
            { 
                // Both marker strings are built once and reused for every global referrer below.
                string oldName = @"\$[" + entry.name + "]";
                string replaceTxt = @"\$[" + newName + "]";

                //cast formula
                foreach (Cast cast in catalog.getFilteredItemList(typeof(Cast), true))
                {
                    foreach (AISheet aiSheet in cast.aiSheets)
                    {
                        ReplaceCondition(entry, newName, aiSheet.condList, cast.guId);

                        foreach (ActionInfo action in aiSheet.actions)
                        {
                            ReplaceCondition(entry, newName, action.conditionList, cast.guId);
                        }
                    }

                    // The marker is replaced in RawFormula for every cast.
                    cast.RawFormula
                        = cast.RawFormula.Replace(oldName, replaceTxt);
                }

                //char info
                foreach (NItem item in catalog.getFilteredItemList(typeof(NItem), true).Cast<NItem>())
                {
                    // Only items whose weapon has a non-null formula get their OldFormula
                    // rewritten.
                    if (item.weapon?.formula != null)
                        item.weapon.OldFormula
                            = item.weapon.OldFormula
                                        .Replace(oldName, replaceTxt);

                    // Every item's effect parameters receive the same marker replacement.
                    item.EffectParamSettings.ReplaceFormula(oldName, replaceTxt);
                }
                foreach (NSkill skill in catalog.getFilteredItemList(typeof(NSkill), true).Cast<NSkill>())
                {
                    skill.EnemyEffectHitpointFormula
                        = skill.EnemyEffectHitpointFormula
                                        .Replace(oldName, replaceTxt);
                    skill.FriendEffectHitpointFormula
                        = skill.FriendEffectHitpointFormula
                                        .Replace(oldName, replaceTxt);

                    // Skill effect parameters are rewritten through each effect's settings for
                    // both the enemy side and the friend side.
                    skill.EnemyEffect.EffectParamSettings.ReplaceFormula(oldName, replaceTxt);
                    skill.FriendEffect.EffectParamSettings.ReplaceFormula(oldName, replaceTxt);
                }

                //MenuCommand text && Slider Variable && visibility condition
                foreach (LayoutNode layoutNode in catalog.getLayoutProperties().AllLayoutNodes)
                {
                    foreach (MenuItem item in layoutNode.MenuSettings.ParseAllItems())
                    {
                        item.text
                            = item.text.Replace(oldName, replaceTxt);

                        item.sliderVariable
                            = item.sliderVariable.Replace(oldName, replaceTxt);

                        // Visibility conditions get Guid.Empty as the owning guid, the same as in
                        // isVariableUsing.
                        ReplaceCondition(entry, newName, item.visibilitySwitch.condList, Guid.Empty);
                    }
                }

                foreach (Formula formula in gSet.FormulaList)
                {
                    // Empty formulas and formulas whose text begins with '#' are left unchanged.
                    if (!String.IsNullOrEmpty(formula.Text) && formula.Text[0] != '#')
                    {
                        formula.Text = formula.Text.Replace(oldName, replaceTxt);
                    }
                }
            }
        }

        ///PCブレイクによって、数値ズレに対応した Attrに書かれているindexを元に、name属性も拾いなおす
        public static void bindAttrsForTemplateConverted(Catalog catalog, Event ev)
        {
            // Replaces numeric index slots in this event's scripts and sheet conditions with
            // name-based references, taken from entries already in the table. It uses the same
            // slot layout as addUsingVariableIndexListImpl. Here, every read is guarded by count
            // checks and null-conditional casts, so short or already converted lists are left
            // alone instead of failing.
            VariableDefs vars = catalog.getGameSettings(true).varDefs;

            // Replaces list[slot] with a LocalVariableAttr or VariableAttr carrying the entry's
            // name. The table lookup by event guid, base type and raw index decides which kind is
            // used. The slot is left as is when it is out of range, not an IntAttr, negative,
            // unresolved or unnamed.
            Action<List<Script.Attr>, int, VariableDefs.VarType> Bind = delegate (List<Script.Attr> list, int slot, VariableDefs.VarType baseType)
            {
                if (slot < 0 || slot >= list.Count) return;
                if (!(list[slot] is Script.IntAttr intAttr)) return;
                int index = intAttr.value;
                if (index < 0) return;
                var entry = vars.getVariableEntry(ev.guId, baseType, index);
                if (entry == null || String.IsNullOrEmpty(entry.name)) return;
                // After a slot is replaced it no longer holds an IntAttr. Running the method again
                // therefore leaves it untouched.
                list[slot] = entry.isLocal()
                    ? (Script.Attr)new Script.LocalVariableAttr(entry.name)
                    : (Script.Attr)new Script.VariableAttr(entry.name);
            };

            foreach (Event.Sheet sheet in ev.sheetList)
            {
                if (!(catalog.getItemFromGuid(sheet.script) is Script script)) continue;

                foreach (Script.Command cmd in script.commands)
                {
                    if (cmd.type == Script.Command.FuncType.SPPICTURE || cmd.type == Script.Command.FuncType.SPTEXT)
                    {
                        // Count > 6 guarantees that slots 4 to 6 exist before the style in slot 4
                        // is read. A missing or non-integer style reads as 0, so nothing is bound.
                        if (cmd.attrList.Count > 6)
                        {
                            if (((cmd.attrList[4] as Script.IntAttr)?.value ?? 0) == 2)
                            {
                                Bind(cmd.attrList, 5, VariableDefs.VarType.DOUBLE);
                                Bind(cmd.attrList, 6, VariableDefs.VarType.DOUBLE);
                            }
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.SPMOVE)
                    {
                        // SPMOVE needs slots 5 to 7. The type is at slot 5 and the targets at
                        // slots 6 and 7, as in the registration pass.
                        if (cmd.attrList.Count > 7)
                        {
                            if (((cmd.attrList[5] as Script.IntAttr)?.value ?? 0) == 2)
                            {
                                Bind(cmd.attrList, 6, VariableDefs.VarType.DOUBLE);
                                Bind(cmd.attrList, 7, VariableDefs.VarType.DOUBLE);
                            }
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.HLVARIABLE)
                    {
                        // At least three slots are needed to read the source kind at slot 2.
                        // Binding the source index at slot 3 additionally needs a fourth slot.
                        if (cmd.attrList.Count >= 3)
                        {
                            Bind(cmd.attrList, 1, VariableDefs.VarType.DOUBLE);
                            var src = (Script.Command.VarSourceType)(( ((cmd.attrList[2] as Script.IntAttr)?.value) ?? 0));
                            if ((src == Script.Command.VarSourceType.VARIABLE || src == Script.Command.VarSourceType.VARIABLE_REF) && cmd.attrList.Count >= 4)
                            {
                                Bind(cmd.attrList, 3, VariableDefs.VarType.DOUBLE);
                            }
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.STRING_VARIABLE ||
                             cmd.type == Script.Command.FuncType.IF_STRING_VARIABLE)
                    {
                        if (cmd.attrList.Count > 0)
                        {
                            // A non-integer slot 0 reads as 0 here and passes the sign test. Bind
                            // then returns because the slot is not an IntAttr.
                            if (((cmd.attrList[0] as Script.IntAttr)?.value ?? 0) >= 0)
                            {
                                Bind(cmd.attrList, 0, VariableDefs.VarType.STRING);
                            }
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.CHANGE_STRING_VARIABLE)
                    {
                        // Bind handles the range and type checks, so no count test is needed
                        // first.
                        Bind(cmd.attrList, 0, VariableDefs.VarType.STRING);
                    }
                    else if (cmd.type == Script.Command.FuncType.GET_TERRAIN)
                    {
                        if (cmd.attrList.Count > 0)
                        {
                            int i = 0;
                            // Same mode walk as the registration pass. A missing or non-integer
                            // mode slot is cast from 0.
                            var mode = (Script.Command.FuncTerrainMode)(((cmd.attrList[i++] as Script.IntAttr)?.value) ?? 0);
                            switch (mode)
                            {
                                case Script.Command.FuncTerrainMode.MODE_EVENT_POS: i++; break;
                                case Script.Command.FuncTerrainMode.MODE_VARIABLE_POS:
                                    Bind(cmd.attrList, i++, VariableDefs.VarType.DOUBLE);
                                    Bind(cmd.attrList, i++, VariableDefs.VarType.DOUBLE);
                                    break;
                                case Script.Command.FuncTerrainMode.MODE_PLAYER_POS: break;
                            }
                            // i + 1 < Count ensures that both the area slot and the result slot
                            // exist. With MODE_VARIABLE_POS, i is 3 at this point, so Count must
                            // be at least 5.
                            if (i + 1 < cmd.attrList.Count)
                            {
                                int cmdArea = ((cmd.attrList[i++] as Script.IntAttr)?.value) ?? 0;
                                Bind(cmd.attrList, i, cmdArea == 0 ? VariableDefs.VarType.STRING : VariableDefs.VarType.DOUBLE);
                            }
                        }
                    }
                    else if (cmd.type == Script.Command.FuncType.SWITCH || cmd.type == Script.Command.FuncType.IFSWITCH)
                    {
                        Bind(cmd.attrList, 0, VariableDefs.VarType.FLAG);
                    }
                    else if (cmd.type == Script.Command.FuncType.IFVARIABLE)
                    {
                        Bind(cmd.attrList, 0, VariableDefs.VarType.DOUBLE);
                    }
                }

                // Only variable conditions that still hold an index are resolved. The old
                // condition type is looked up as FLAG and the newer one as DOUBLE.
                foreach (Event.Condition cond in sheet.condList)
                {
                    if (cond.index < 0) continue;
                    if (cond.type == Event.Condition.Type.COND_TYPE_VARIABLE || cond.type == Event.Condition.Type.COND_TYPE_VARIABLE_OLD)
                    {
                        VariableDefs.VarType baseType = (cond.type == Event.Condition.Type.COND_TYPE_VARIABLE_OLD)
                            ? VariableDefs.VarType.FLAG
                            : VariableDefs.VarType.DOUBLE;
                        var entry = vars.getVariableEntry(ev.guId, baseType, cond.index);
                        if (entry != null && !String.IsNullOrEmpty(entry.name))
                        {
                            cond.name = entry.name;
                            cond.local = entry.isLocal();
                            // Setting index to -1 marks the condition as name-based. A later run
                            // then skips it at the index < 0 check.
                            cond.index = -1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the index-registration pass, then adds entries for names that this event's
        /// attributes and variable conditions reference but the table lacks. Each new entry gets an
        /// id from getUniqueID. hintDefs is an optional second table: an entry there with the same
        /// name and locality supplies the path. A null event returns before anything is touched.
        /// </summary>
        public static void addUsingVariableIndexList(Catalog catalog, Event ev, String noname, VariableDefs hintDefs = null)
        {
            void SetCategory(VariableDefs.Entry entry)
            {
                if (hintDefs == null) return;
                // Only path is copied from the hint. Type, name and id come from this pass.
                var hint = hintDefs.getVariableEntry(Guid.Empty, entry.name, entry.isLocal());
                if (hint != null) entry.path = hint.path;
            }

            if (ev == null) return;

            addUsingVariableIndexListImpl(catalog, ev, noname);

            VariableDefs vars = catalog.getGameSettings(true).varDefs;
            foreach (Event.Sheet sheet in ev.sheetList)
            {
                Script script = catalog.getItemFromGuid(sheet.script) as Script;
                foreach (Script.Command cmd in script.commands)
                {
                    // The attribute set is the command's own attributes followed by each array
                    // attribute's pointer. This lets array index variables be registered too.
                    IEnumerable<Script.Attr> allAttrs = cmd.attrList.ToList()
                        .Concat(cmd.attrList.Where(x => x is Script.ArrayVariableAttr)
                                            .Cast<Script.ArrayVariableAttr>()
                                            .Select(x => x.pointer));

                    foreach (Script.Attr attr in allAttrs)
                    {
                        VariableDefs.Entry entry = new VariableDefs.Entry();
                        if (attr is Script.ArrayVariableAttr arrAttr)
                        {
                            // An array attribute becomes a global DOUBLE_ARRAY entry named by its
                            // string value. It is skipped if the global namespace already has that
                            // name.
                            entry.type = VariableDefs.VarType.DOUBLE_ARRAY;
                            entry.name = attr.GetString();

                            if (vars.getVariableEntry(Guid.Empty, entry.name, false) != null)
                                continue;
                        }
                        else if (attr is Script.LocalVariableAttr locAttr)
                        {
                            // A local attribute becomes a LOCAL_DOUBLE entry bound to this event.
                            // Its name is checked only among this event's locals.
                            entry.type = VariableDefs.VarType.LOCAL_DOUBLE;
                            entry.name = attr.GetString();
                            entry.evGuid = ev.guId;

                            if (vars.getVariableEntry(ev.guId, entry.name, true) != null)
                                continue;
                        }
                        else if (attr is Script.VariableAttr varAttr)
                        {
                            entry.type = VariableDefs.VarType.DOUBLE;
                            entry.name = attr.GetString();

                            if (vars.getVariableEntry(Guid.Empty, entry.name, false) != null)
                                continue;
                        }
                        else
                        {
                            continue;
                        }

                        SetCategory(entry);
                        // The second argument is true in the local branches, where evGuid was set
                        // to this event's guid. The id is therefore drawn from the event's local
                        // range or from the global range.
                        entry.id = vars.getUniqueID(ev.guId, entry.evGuid != Guid.Empty);
                        vars.addEntry(entry);
                    }
                }

                // Variable conditions with a name are registered the same way as attributes:
                // global ones as DOUBLE and local ones as LOCAL_DOUBLE bound to this event.
                // Unnamed conditions and names already defined are skipped.
                foreach (Event.Condition cond in sheet.condList)
                {
                    if (cond.type == Event.Condition.Type.COND_TYPE_VARIABLE
                     || cond.type == Event.Condition.Type.COND_TYPE_VARIABLE_OLD)
                    {
                        var entry = new VariableDefs.Entry();
                        if (!cond.local)
                        {
                            if (String.IsNullOrEmpty(cond.name))
                                continue;

                            entry.type = VariableDefs.VarType.DOUBLE;
                            entry.name = cond.name;

                            if (vars.getVariableEntry(Guid.Empty, entry.name, false) != null)
                                continue;
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(cond.name))
                                continue;

                            entry.type = VariableDefs.VarType.LOCAL_DOUBLE;
                            entry.name = cond.name;
                            entry.evGuid = ev.guId;


                            if (vars.getVariableEntry(ev.guId, entry.name, true) != null)
                                continue;
                        }

                        SetCategory(entry);
                        entry.id = vars.getUniqueID(ev.guId, entry.evGuid != Guid.Empty);
                        vars.addEntry(entry);
                    }
                }
            }
        }
    }
}
