/*
 * Creates map events tied to catalog items and answers lookups about where events live and where
 * their player-move commands lead, all against one Catalog. createEvent only forwards to
 * createCast, which builds the event and registers it in the catalog and game settings. The
 * lookups resolve event guids to Rom.Event, then each sheet's script guid to Rom.Script, and skip
 * any guid that doesn't resolve. getEventListToSpot scans commands for a matching move target, and
 * getMapIncludeEvent finds the map whose event references hold a given event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mellero.Common
{
    public class EventUtil
    {
        /// <summary>
        /// Static sheet name passed to every new event's first sheet; it is shared by all callers
        /// and starts as an empty string.
        /// </summary>
        public static string newSheetName = "";
        /// <summary>
        /// Builds a one-sheet event for a catalog item, links it back through ParentGuid, copies
        /// the graphic only when the item is a Rom.Cast, records its guid in sourceEvents and adds
        /// it with the NEVER overwrite rule.
        /// </summary>
        public static Rom.Event createCast( Rom.RomItem rom, Catalog catalog, Rom.Script.Trigger trigger = Rom.Script.Trigger.TALK )
        {
            var e = new Rom.Event();
            e.addNewSheet( catalog, newSheetName, trigger );
            // The sheet must exist before the graphic is copied, so addNewSheet runs first.
            var s = e.FirstSheet;
            var c = rom as Rom.Cast;
            e.ParentGuid = rom.guId;
            if( c != null ) s.graphic = c.graphic;
            e.name = rom.name;
            catalog.getGameSettings( true ).sourceEvents.Add( e.guId );

            catalog.addItem( e, Catalog.OVERWRITE_RULES.NEVER );

            return e;

        }

        public static Rom.Event createEvent( Rom.RomItem rom, Catalog catalog, Rom.Script.Trigger trigger = Rom.Script.Trigger.TALK )
        {
            return createCast( rom, catalog, trigger );
        }

        public static List<Rom.Script.SpotAttr> getSpotAttrList( Catalog catalog, Rom.Map.EventRef ev )
        {
            var res = new List<Rom.Script.SpotAttr>();
            // An unresolved or non-event guid yields an empty list rather than null.
            var eventItem = catalog.getItemFromGuid( ev.guId, false ) as Rom.Event;
            if( eventItem == null ) return res;

            foreach( var sheet in eventItem.sheetList )
            {
                var script = catalog.getItemFromGuid( sheet.script, false ) as Rom.Script;
                if( script == null ) continue;
                // Only the first SpotAttr of each command is taken, so a command with several
                // contributes exactly one entry.
                res.AddRange( script.commands
                    .Where( cmd => cmd.attrList.Exists( attr => attr is Rom.Script.SpotAttr ) )
                    .Select( cmd => cmd.attrList.FirstOrDefault( attr => attr is Rom.Script.SpotAttr ) ).Cast<Rom.Script.SpotAttr>() );
            }

            return res;
        }

        public static List<Rom.Event> getEventListToSpot( Catalog catalog, Rom.Script.SpotAttr spot )
        {
            var res = new List<Rom.Event>();
            var gameSettings = catalog.getGameSettings( true );
            // Common and battle events are skipped; each remaining event is listed once, even when
            // several sheets or commands point at the spot.
            foreach( Rom.Event ev in catalog.getFilteredItemList( typeof( Rom.Event ), true ).Cast<Rom.Event>() )
            {
                if( gameSettings.commonEvents.Contains( ev.guId ) || gameSettings.battleEvents.Contains( ev.guId ) ) continue;
                foreach( Rom.Event.Sheet sheet in ev.sheetList )
                {
                    Rom.Script script = catalog.getItemFromGuid( sheet.script, false ) as Rom.Script;
                    if( script == null ) continue;

                    foreach( Rom.Script.Command cmd in script.commands )
                    {
                        // Only PLMOVE commands are matched, and only when their first attribute is
                        // a SpotAttr with the same map guid and id.
                        if( cmd.type != Rom.Script.Command.FuncType.PLMOVE ) continue;
                        Rom.Script.SpotAttr atr = cmd.attrList[0] as Rom.Script.SpotAttr;
                        if( atr == null ) continue;

                        if( atr.mapGuid == spot.mapGuid && atr.id == spot.id )
                        {
                            // The break only leaves the command loop; the Contains check keeps a
                            // later sheet of the same event from adding it again.
                            if( res.Contains( ev ) ) break;
                            res.Add( ev );
                            break;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the first map, in catalog order, whose event references include the event's
        /// guid, or null when none does.
        /// </summary>
        public static Rom.Map getMapIncludeEvent( Catalog catalog, Rom.Event ev )
        {
            foreach(Rom.Map map in catalog.getFilteredItemList(typeof(Rom.Map), true).Cast<Rom.Map>())
            {
                if (map.events.FindIndex(evref => evref.guId == ev.guId) != -1)
                {
                    return map;
                }
            }

            return null;
        }
    }
}
