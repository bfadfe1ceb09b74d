/*
 * Stores an enemy party record: an editable block of enemy positions, cast ids, levels and battle
 * background settings, plus two flags, a camera set name, a shared battle events reference, a list
 * of battle event ids and a folder for them. save and load write and read these fields in one
 * fixed order, with EditParam, its background settings and the folder nested as chunks, so any
 * change to one method must be mirrored in the other. DoOverride applies the party's own
 * background to a map's battle setting when UseMapBattleBg is off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Mellero.Common.Resource;
using System.Linq;

namespace Mellero.Common.Rom
{
    public class EnemyParty : RomItem
    {
        /// <summary>
        /// Edit-time party contents, stored inside the party as its own chunk.
        /// </summary>
        public class EditParam : IChunk
        {
            /// <summary>
            /// One position per enemy, saved as three floats (12 bytes) each.
            /// </summary>
            public Vector3[] EnemyLayouts {
                get;
                set;
            }
            = new Vector3[0];

            public List<Guid> EnemyCasts {
                get;
                set;
            } = new List<Guid>();

            /// <summary>
            /// Has no initializer, so it stays null until assigned or until a load reads a positive
            /// count.
            /// </summary>
            public int[] EnemyLevels {
                get;
                set;
            }

            public BattleBgSettings BattleBg {
                get;
                set;
            } = new BattleBgSettings();

            /// <summary>
            /// BattleBgId, CenterX and CenterZ are read-only views over BattleBg, so replacing
            /// BattleBg changes all three.
            /// </summary>
            public Guid BattleBgId {
                get {
                    return BattleBg.bgGuid;
                }
            }

            public int CenterX {
                get {
                    return BattleBg.centerX;
                }
            }
            public int CenterZ {
                get {
                    return BattleBg.centerZ;
                }
            }

            public EditParam()
            {
                EnemyCasts = new List<Guid>(8);
            }

            /// <summary>
            /// Layout: layout count and floats, cast count and 16-byte guids, level count and ints,
            /// then the BattleBg chunk; load must read in this order.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                // A null array is written as count 0, so it loads back as an empty array rather
                // than null.
                writer.Write(EnemyLayouts?.Length ?? 0);
                if (EnemyLayouts != null) {
                    foreach (Vector3 vec in EnemyLayouts) {
                        writer.Write(vec.X);
                        writer.Write(vec.Y);
                        writer.Write(vec.Z);
                    }
                }

                writer.Write(EnemyCasts.Count);
                foreach (Guid c in EnemyCasts)
                {
                    writer.Write(c.ToByteArray());
                }

                writer.Write(EnemyLevels?.Length ?? 0);
                if (EnemyLevels != null) {
                    foreach (int lv in EnemyLevels) {
                        writer.Write(lv);
                    }
                }

                RomItem.writeChunk(writer, BattleBg);
            }
            /// <summary>
            /// Reads the layout written by save; each array or list is rebuilt from its count
            /// prefix.
            /// </summary>
            public void load(BinaryReader reader)
            {
                EnemyLayouts = new Vector3[reader.ReadInt32()];
                for (int i = 0; i < EnemyLayouts.Length; i ++) {
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();
                    float z = reader.ReadSingle();
                    EnemyLayouts[i] = new Vector3(x, y, z);
                }

                int castsCount = reader.ReadInt32();
                EnemyCasts.Clear();
                for (int i = 0; i < castsCount; i++)
                {
                    EnemyCasts.Add(Util.readGuid(reader));
                }

                int levelCount = reader.ReadInt32();
                // With a count of 0 the current EnemyLevels is left as it was, so a null array
                // stays null after a round trip.
                if (levelCount > 0) {
                    EnemyLevels = new int[levelCount];
                    for (int i = 0; i < levelCount; i ++) {
                        EnemyLevels[i] = reader.ReadInt32();
                    }
                }

                // Fills the existing BattleBg object instead of creating a new one.
                RomItem.readChunk(reader, BattleBg);
            }
        }

        public class MetaType
        {
        }

        public static string sNoChangeStr = "変更しない";

        public static string sNoSharedStr = "なし";

        /// <summary>
        /// Display name of the shared battle events item, falling back to sNoSharedStr when the
        /// catalog lookup gives null.
        /// </summary>
        public string ShareBattleEvents {
            get {
                return Catalog.sInstance.getItemFromGuid(ShareBattleEventsGuid, false)?.name ?? sNoSharedStr;
            }
            // Assignments are ignored; the value comes only from ShareBattleEventsGuid.
            set {
            }
        }

        public EditParam editParam = new EditParam();

        public bool UseMapBattleBg {
            get;
            set;
        } = true;

        public bool UseAutoName {
            get;
            set;
        } = true;

        public string CameraSet {
            get;
            set;
        } = "";

        public Guid ShareBattleEventsGuid {
            get;
            set;
        } = Guid.Empty;

        public List<Guid> battleEvents = new List<Guid>();

        public Folder battleEventRootFolder;

        /// <summary>
        /// Order after the base fields: editParam chunk, two flags, CameraSet, shared guid, event
        /// count and guids, folder chunk.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writeChunk(writer, editParam);
            writer.Write(UseMapBattleBg);
            writer.Write(UseAutoName);
            writer.Write(CameraSet);
            writer.Write(ShareBattleEventsGuid.ToByteArray());
            writer.Write(battleEvents.Count);
            foreach (Guid guid in battleEvents) {
                writer.Write(guid.ToByteArray());
            }
            writeChunk(writer, battleEventRootFolder);
        }

        /// <summary>
        /// A new Folder is created before reading, so any folder held before the load is replaced.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            readChunk(reader, editParam);
            UseMapBattleBg = reader.ReadBoolean();
            UseAutoName = reader.ReadBoolean();
            CameraSet = reader.ReadString();
            ShareBattleEventsGuid = Util.readGuid(reader);
            int count = reader.ReadInt32();
            battleEvents.Clear();
            for (int i = 0; i < count; i++) {
                Guid guid = Util.readGuid(reader);
                battleEvents.Add(guid);
            }
            battleEventRootFolder = new Folder();
            readChunk(reader, battleEventRootFolder);
        }

        // マップの戦闘設定を上書きする
        public Map.BattleSetting DoOverride(Map.BattleSetting battleSetting) {
            // The fields below are assigned on the result of Clone, not on the object the caller
            // passed in.
            battleSetting = Clone<Map.BattleSetting>(battleSetting);

            // When UseMapBattleBg is true the map's background is kept; otherwise the party's
            // background id and center replace it.
            if (!UseMapBattleBg) {
                battleSetting.battleBg = this.editParam.BattleBgId;
                battleSetting.battleBgCenterX = this.editParam.CenterX;
                battleSetting.battleBgCenterZ = this.editParam.CenterZ;
            }

            return battleSetting;
        }
    }
}
