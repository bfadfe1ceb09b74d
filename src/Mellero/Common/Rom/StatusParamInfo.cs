/*
 * Describes one status parameter: its key and index, plus an optional consumption counterpart with
 * its own ids, name, key, index and damage and heal colours. Setting Key also applies the value
 * range known for a few keys, and GetMin exposes that lower bound only for cast use. save writes
 * after the base RomItem data and load reads in the same order. Load stops at end-of-stream
 * checkpoints, so shorter records load with the later properties left unchanged.
 */
using Microsoft.Xna.Framework;
using System;
using System.IO;
using Mellero.Common;

namespace Mellero.Common.Rom
{
    public class StatusParamInfo : RomItem
    {
        private string key;
        /// <summary>
        /// Each instance starts with freshly generated ids; the long constructor replaces them only
        /// when it is given non-empty Guid arguments.
        /// </summary>
        public Guid ConsumptionId { get; set; } = Guid.NewGuid();
        public Guid ConsumptionPercentId { get; set; } = Guid.NewGuid();
        public string Key
        {
            get => key;
            set
            {
                key = value;
                // Min and Max change only for the listed keys; any other key leaves them as they
                // were, so moving from "mhp" to another key keeps Min at 1.
                switch (key)
                {
                    case "mhp":
                        Min = 1;
                        break;
                    case "rcv":
                    case "dex":
                    case "pdrr":
                        Min = 0;
                        Max = 100;
                        break;
                }
            }
        }
        public int Index { get; set; }
        public bool Consumption { get; set; }
        public bool PersistBattleEventChanges { get; set; }
        public string ConsumptionName { get; set; } = "";
        public string ConsumptionKey { get; set; } = "";
        public int ConsumptionIndex { get; set; }

        /// <summary>
        /// Saved and loaded as four bytes each, in R, G, B, A order.
        /// </summary>
        public Color ConsumptionDamageColor { get; set; } = new Color(219, 33, 33);
        public Color ConsumptionHealColor { get; set; } = new Color(46, 36, 227);

        /// <summary>
        /// Default upper bound; the Key setter lowers it to 100 for rcv, dex and pdrr.
        /// </summary>
        public int Max { get; set; } = 999999;

        /// <summary>
        /// Readable from outside only through GetMin; it defaults to 0 and is changed by the Key
        /// setter.
        /// </summary>
        private int Min { get; set; }
        /// <summary>
        /// Non-cast callers always get -999999, which matches the non-cast floor that StatusParam
        /// uses.
        /// </summary>
        public int GetMin(bool inCast)
        {
            if (inCast)
            {
                return Min;
            }
            else
            {
                return -999999;
            }
        }

        public StatusParamInfo() { }
        public StatusParamInfo(Guid inId, string inName, string inKey, int inIdx)
        {
            guId = inId;
            Name = inName;
            // Assigned through the property rather than the field, so the key's Min and Max are
            // applied.
            Key = inKey;
            Index = inIdx;
        }

        public StatusParamInfo(Guid inId, string inName, string inKey, int inIdx, bool inConsumption, Guid inConsumptionId, Guid inConsumptionPercentId, string inConsumptionName, string inConsumptionKey, int inConsumptionIndex)
            : this(inId, inName, inKey, inIdx)
        {
            Consumption = inConsumption;
            if (inConsumptionId != Guid.Empty)
            {
                ConsumptionId = inConsumptionId;
            }
            if (inConsumptionPercentId != Guid.Empty)
            {
                ConsumptionPercentId = inConsumptionPercentId;
            }
            ConsumptionName = inConsumptionName;
            ConsumptionKey = inConsumptionKey;
            ConsumptionIndex = inConsumptionIndex;
        }

        /// <summary>
        /// The copy gets only what the long constructor takes; its colours and
        /// PersistBattleEventChanges keep their defaults, and Min and Max come from the Key setter.
        /// </summary>
        public StatusParamInfo(StatusParamInfo inSrc) : this(inSrc.guId, inSrc.Name, inSrc.Key, inSrc.Index, inSrc.Consumption, inSrc.ConsumptionId, inSrc.ConsumptionPercentId, inSrc.ConsumptionName, inSrc.ConsumptionKey, inSrc.ConsumptionIndex) { }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(Key);
            writer.Write(Index);
            writer.Write(Consumption);
            // ToByteArray writes 16 bytes, which load reads back with Util.readGuid.
            writer.Write(ConsumptionId.ToByteArray());
            writer.Write(ConsumptionPercentId.ToByteArray());
            writer.Write(ConsumptionName);
            writer.Write(ConsumptionKey);
            writer.Write(ConsumptionIndex);

            writer.Write(ConsumptionDamageColor.R);
            writer.Write(ConsumptionDamageColor.G);
            writer.Write(ConsumptionDamageColor.B);
            writer.Write(ConsumptionDamageColor.A);
            writer.Write(ConsumptionHealColor.R);
            writer.Write(ConsumptionHealColor.G);
            writer.Write(ConsumptionHealColor.B);
            writer.Write(ConsumptionHealColor.A);

            // Written last, so load reads it only if the stream still has data after the colours.
            writer.Write(PersistBattleEventChanges);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            // Assigned through the setter, so Min and Max follow the loaded key.
            Key = reader.ReadString();
            Index = reader.ReadInt32();
            // If the stream ends after Index, the consumption fields, colours and flag keep their
            // current values.
            if (Util.isEndOfStream(reader))
            {
                return;
            }
            Consumption = reader.ReadBoolean();
            ConsumptionId = Util.readGuid(reader);
            ConsumptionPercentId = Util.readGuid(reader);
            ConsumptionName = reader.ReadString();
            ConsumptionKey = reader.ReadString();
            ConsumptionIndex = reader.ReadInt32();
            // When consumption is on but no key was stored, mhp gets hp and mmp gets mp; any other
            // key stays empty.
            if (Consumption && string.IsNullOrEmpty(ConsumptionKey))
            {
                switch (Key)
                {
                    case "mhp":
                        ConsumptionKey = "hp";
                        break;
                    case "mmp":
                        ConsumptionKey = "mp";
                        break;
                }
            }
            if (Util.isEndOfStream(reader))
            {
                return;
            }
            // C# evaluates arguments left to right, so the bytes fill R, G, B, A in the order save
            // wrote them.
            ConsumptionDamageColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            ConsumptionHealColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            if (Util.isEndOfStream(reader))
            {
                return;
            }
            PersistBattleEventChanges = reader.ReadBoolean();
        }
    }
}
