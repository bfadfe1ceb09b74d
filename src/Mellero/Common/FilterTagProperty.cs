/*
 * Describes a filter tag that is either a user tag or one of the named system tags in TagTypes,
 * plus a flag for negation. The string-to-type and type-to-string tables are built once, on first
 * access through either property, from every enum value except UserTag, keyed by the lowercased
 * enum name. A constructor given a string looks it up in that table and keeps UserTag when nothing
 * matches, while Tag always holds the string as given.
 */
using System;
using System.Collections.Generic;

namespace Mellero.Common
{
    public class FilterTagProperty
    {
        /// <summary>
        /// UserTag is fixed at 0 and the rest take consecutive values in declaration order, so
        /// reordering members changes their numbers.
        /// </summary>
        public enum TagTypes
        {
            UserTag = 0,
            Consumables,
            Weapons,
            Armors,
            ArmArmors,
            HeadGears,
            BodyArmors,
            LegArmors,
            Accessories,
            AvailableInMaps,
            AvailableInBattles,
            NotForSell,
            Enhanceable,
            AllyCast,
            EnemyCast,
            BothCast,
            NoneCast,
            Known,
            Attack,
            Charge,
            Guard,
            Skill,
            SkillMenu,
            ItemMenu,
            Escape,
            Change,
            Position,
            Nothing,
        };

        public TagTypes TagType { get; private set; }
        public string Tag { get; private set; }
        public bool IsMinusTag { get; private set; }

        /// <summary>
        /// Both tables are filled together, so a non-null systemTagCaches means systemTagTextCaches
        /// is ready too.
        /// </summary>
        private static Dictionary<string, TagTypes> systemTagCaches;
        private static Dictionary<TagTypes, string> systemTagTextCaches;
        internal static Dictionary<string, TagTypes> SystemTagCaches {
            get {
                InitializeTagDicCaches();
                return systemTagCaches;
            }
        }
        internal static Dictionary<TagTypes, string> SystemTagTextCaches {
            get {
                InitializeTagDicCaches();
                return systemTagTextCaches;
            }
        }

        private static void InitializeTagDicCaches()
        {
            // Only the first table is checked; the second is assumed built alongside it.
            if( systemTagCaches != null )
            {
                return;
            }

            systemTagCaches = new Dictionary<string, TagTypes>();
            systemTagTextCaches = new Dictionary<TagTypes, string>();

            foreach( TagTypes t in Enum.GetValues( typeof( TagTypes ) ) )
            {
                if( t == TagTypes.UserTag )
                {
                    continue;
                }

                // Keys are the lowercased enum names, so "weapons" maps to Weapons while "Weapons"
                // finds no entry, because the dictionary compares keys ordinally and
                // case-sensitively.
                var text = t.ToString().ToLower();
                systemTagCaches.Add( text, t );
                systemTagTextCaches.Add( t, text );
            }
        }

        public FilterTagProperty()
        {
            TagType = TagTypes.UserTag;
            Tag = string.Empty;
            IsMinusTag = false;
        }

        /// <summary>
        /// Example: "attack" gives TagType Attack and Tag "attack"; "mytag" matches no key, so
        /// TagType stays UserTag from the base constructor.
        /// </summary>
        public FilterTagProperty( string tag ) : this()
        {
            if( SystemTagCaches.ContainsKey( tag ) )
            {
                TagType = SystemTagCaches[tag];
            }

            Tag = tag;
        }

        /// <summary>
        /// Chains through the string constructor, so the tag type is resolved the same way before
        /// the negation flag is set.
        /// </summary>
        public FilterTagProperty(string tag, bool isMinusTag) : this(tag)
        {
            IsMinusTag = isMinusTag;
        }
    }
}
