/*
 * Holds an enemy party's editable data (enemy positions, cast IDs, levels, battle background
 * settings and battle event IDs) and writes it to or reads it from a binary stream. The base
 * RomItem data comes first, then the EditParam chunk, the flags and names, the shared-event GUID,
 * the event list and finally the event folder chunk, so save and load must keep the same order.
 * DoOverride applies the party's own background to a map battle setting unless UseMapBattleBg is
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    public class EnemyParty : RomItem
    {
        public class MetaType { }
        public static string sNoChangeStr = "変更しない";
        public static string sNoSharedStr = "なし";

        public bool UseMapBattleBg { get; set; } = true;
        public bool UseAutoName { get; set; } = true;
        public string CameraSet { get; set; } = "";

        public EditParam editParam = new EditParam();
        public Folder battleEventRootFolder;
        public List<Guid> battleEvents = new List<Guid>();
        public Guid ShareBattleEventsGuid { get; set; } = Guid.Empty;
        public string ShareBattleEvents
        {
            get
            {
                // Looks the shared GUID up in Catalog.sInstance; if no item comes back, or its
                // name is null, the display text falls back to sNoSharedStr.
                return Catalog.sInstance.getItemFromGuid(ShareBattleEventsGuid, false)?.name ?? sNoSharedStr;
            }
            set
            {
            }
        }

        public class EditParam : IChunk
        {
            /// <summary>
            /// Starts as an empty array rather than null, but save still writes a count of 0 if it
            /// has been set to null.
            /// </summary>
            public Vector3[] EnemyLayouts { get; set; } = new Vector3[0];
            public List<Guid> EnemyCasts { get; set; } = new List<Guid>();
            /// <summary>
            /// Null by default; save writes a null array as a count of 0, so it round-trips as "no
            /// levels".
            /// </summary>
            public int[] EnemyLevels { get; set; } = null;
            /// <summary>
            /// These three read-only values come from BattleBg, so changing BattleBg also changes
            /// what DoOverride copies.
            /// </summary>
            public Guid BattleBgId { get { return BattleBg.bgGuid; } }
            public int CenterX { get { return BattleBg.centerX; } }
            public int CenterZ { get { return BattleBg.centerZ; } }
            public BattleBgSettings BattleBg { get; set; } = new BattleBgSettings();

            public EditParam()
            {
                // Replaces the initializer's list with one of capacity 8; the count is still zero.
                EnemyCasts = new List<Guid>(8);
            }

            /// <summary>
            /// Layout: int count then three floats per position; int count then 16 GUID bytes per
            /// cast; int count then one int per level; then the BattleBg chunk. For example, two
            /// positions take 4 + 2×12 = 28 bytes.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(EnemyLayouts == null ? 0 : EnemyLayouts.Length);
                if (EnemyLayouts != null)
                {
                    foreach (Vector3 pos in EnemyLayouts)
                    {
                        writer.Write(pos.X);
                        writer.Write(pos.Y);
                        writer.Write(pos.Z);
                    }
                }

                writer.Write(EnemyCasts.Count);
                foreach (Guid id in EnemyCasts)
                {
                    writer.Write(id.ToByteArray());
                }

                writer.Write(EnemyLevels == null ? 0 : EnemyLevels.Length);
                if (EnemyLevels != null)
                {
                    foreach (var level in EnemyLevels)
                    {
                        writer.Write(level);
                    }
                }
                RomItem.writeChunk(writer, BattleBg);
            }

            public void load(BinaryReader reader)
            {
                int sz = reader.ReadInt32();
                EnemyLayouts = new Vector3[sz];
                for (var i = 0; i < EnemyLayouts.Length; i++)
                {
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();
                    float z = reader.ReadSingle();
                    EnemyLayouts[i] = new Vector3(x, y, z);
                }

                int sz2 = reader.ReadInt32();
                // Cleared first so loading into an existing instance replaces the casts instead of
                // appending to them.
                EnemyCasts.Clear();
                for (int i = 0; i < sz2; i++)
                {
                    EnemyCasts.Add(Util.readGuid(reader));
                }

                sz = reader.ReadInt32();
                if (sz > 0)
                {
                    EnemyLevels = new int[sz];
                    for (int i = 0; i < sz; i++)
                    {
                        EnemyLevels[i] = reader.ReadInt32();
                    }
                }
                RomItem.readChunk(reader, BattleBg);
            }
        }

        /// <summary>
        /// Field order here is the file format; load reads these in exactly this sequence.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writeChunk(writer, editParam);
            writer.Write(UseMapBattleBg);
            writer.Write(UseAutoName);
            // BinaryWriter writes the string length-prefixed, which ReadString in load expects.
            writer.Write(CameraSet);
            writer.Write(ShareBattleEventsGuid.ToByteArray());
            writer.Write(battleEvents.Count);
            foreach (var ev in battleEvents)
            {
                writer.Write(ev.ToByteArray());
            }
            writeChunk(writer, battleEventRootFolder);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            readChunk(reader, editParam);
            UseMapBattleBg = reader.ReadBoolean();
            UseAutoName = reader.ReadBoolean();
            CameraSet = reader.ReadString();
            ShareBattleEventsGuid = Util.readGuid(reader);
            var sz = reader.ReadInt32();
            // Cleared before reading so a reused instance does not keep earlier events.
            battleEvents.Clear();
            for (int i = 0; i < sz; ++i)
            {
                var guid = Util.readGuid(reader);
                battleEvents.Add(guid);
            }
            // A new Folder is created for each load, so the event tree from an earlier load is not
            // reused.
            battleEventRootFolder = new Folder();
            readChunk(reader, battleEventRootFolder);
        }

        /// <summary>
        /// Works on the value returned by Clone, not on the argument. When UseMapBattleBg is true
        /// (the default), the map's background passes through as is; otherwise the GUID and the X/Z
        /// centre come from editParam.BattleBg.
        /// </summary>
        public Map.BattleSetting DoOverride(Map.BattleSetting battleSetting)
        {
            battleSetting = Clone(battleSetting);
            if (!UseMapBattleBg)
            {
                battleSetting.battleBg = editParam.BattleBgId;
                battleSetting.battleBgCenterX = editParam.CenterX;
                battleSetting.battleBgCenterZ = editParam.CenterZ;
            }
            return battleSetting;
        }
    }
}
