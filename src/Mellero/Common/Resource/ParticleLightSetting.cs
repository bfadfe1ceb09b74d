/*
 * Holds the point light a particle gives off, and writes it to or reads it from a binary stream as
 * a chunk through IChunk. Fields go in one fixed order that save and load must share.
 */
using System.IO;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// The point light a particle gives off while it plays: where, what colour, how strong and
    /// how far, fading in and out at the given times.
    /// </summary>
    public class ParticleLightSetting : IChunk
    {
        public Vector3 pos = Vector3.Zero;
        public Color color = Color.White;
        public float intensity;
        /// <summary>
        /// The white colour and radius of 1 are only starting values, which load replaces.
        /// </summary>
        public float radius = 1f;
        public float fadeInStart;
        public float fadeIntime;
        public float fadeOutStart;
        public float fadeOuttime;

        /// <summary>
        /// Writes 40 bytes: pos as three floats, the colour as its 4-byte packed value, then six
        /// floats.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(pos.X);
            writer.Write(pos.Y);
            writer.Write(pos.Z);
            writer.Write(color.PackedValue);
            writer.Write(intensity);
            writer.Write(radius);
            writer.Write(fadeInStart);
            writer.Write(fadeIntime);
            writer.Write(fadeOutStart);
            writer.Write(fadeOuttime);
        }

        public void load(BinaryReader reader)
        {
            pos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            // The packed uint brings back all four channels, alpha included, exactly as save wrote
            // them.
            color = new Color { PackedValue = reader.ReadUInt32() };
            intensity = reader.ReadSingle();
            radius = reader.ReadSingle();
            fadeInStart = reader.ReadSingle();
            fadeIntime = reader.ReadSingle();
            fadeOutStart = reader.ReadSingle();
            fadeOuttime = reader.ReadSingle();
        }
    }
}
