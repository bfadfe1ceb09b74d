/*
 * Holds the settings for a particle that plays as a battle effect, and writes them to or reads
 * them from a binary stream as one chunk through IChunk. save and load go through the fields in
 * one fixed order, with no field names or version number. A new field must therefore be placed at
 * the same point in both methods, and data written without it will no longer line up.
 */
using System;
using System.IO;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// How a particle plays as a battle effect: where it starts and ends, when its sound, screen
    /// shake, damage and guard come, and which effect it chains to.
    /// </summary>
    public class ParticleBattleSetting : IChunk
    {
        /// <summary>
        /// Saved as int.
        /// </summary>
        public enum TargetType
        {
            /// <summary>
            /// Each member is stored as its position in the list (USER 0, TARGET 1), so a new kind
            /// must be added at the end or saved values change meaning.
            /// </summary>
            USER,
            TARGET,
        }

        /// <summary>
        /// Saved as int: one effect on each target, or one for all of them.
        /// </summary>
        public enum GenerateType
        {
            /// <summary>
            /// As with TargetType, stored values are positions: EACH_TARGET 0, ONCE 1.
            /// </summary>
            EACH_TARGET,
            ONCE,
        }

        /// <summary>
        /// These defaults apply only to new settings, since load overwrites every field.
        /// </summary>
        public Guid se = Guid.Empty;
        public float soundTiming;
        public float time;
        public TargetType start = TargetType.USER;
        public Vector3 startOffset = Vector3.Zero;
        public TargetType end = TargetType.TARGET;
        public TargetType direction = TargetType.TARGET;
        public GenerateType genType = GenerateType.EACH_TARGET;
        public Guid chainTarget = Guid.Empty;
        public float chainTiming;
        public int shakeForce;
        public float shakeTiming;
        public float shakeLength;
        public float damageTiming;
        public float guardTiming;

        /// <summary>
        /// Writes 92 bytes: 16 raw bytes for each of the two ids, with no length prefix, 12 bytes
        /// for startOffset, and 4 bytes for each enum, shakeForce and each remaining float.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(se.ToByteArray());
            writer.Write(soundTiming);
            writer.Write(time);
            writer.Write((int)start);
            writer.Write(startOffset.X);
            writer.Write(startOffset.Y);
            writer.Write(startOffset.Z);
            writer.Write((int)end);
            writer.Write((int)direction);
            writer.Write((int)genType);
            writer.Write(chainTarget.ToByteArray());
            writer.Write(chainTiming);
            writer.Write(shakeForce);
            writer.Write(shakeTiming);
            writer.Write(shakeLength);
            writer.Write(damageTiming);
            writer.Write(guardTiming);
        }

        public void load(BinaryReader reader)
        {
            // The reader must stand at the start of the chunk, because each value is read back in
            // the order save wrote it.
            se = Util.readGuid(reader);
            soundTiming = reader.ReadSingle();
            time = reader.ReadSingle();
            start = (TargetType)reader.ReadInt32();
            // C# evaluates arguments left to right, so the three reads fill X, Y and Z in the
            // order they were written.
            startOffset = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            end = (TargetType)reader.ReadInt32();
            direction = (TargetType)reader.ReadInt32();
            genType = (GenerateType)reader.ReadInt32();
            chainTarget = Util.readGuid(reader);
            chainTiming = reader.ReadSingle();
            shakeForce = reader.ReadInt32();
            shakeTiming = reader.ReadSingle();
            shakeLength = reader.ReadSingle();
            damageTiming = reader.ReadSingle();
            guardTiming = reader.ReadSingle();
        }
    }
}
