/*
 * Holds third-person camera values and reads and writes them as floats in a fixed order shared by
 * save and load, with offset stored as X, Z, Y. load also accepts shorter data. If the stream ends
 * after the offset, nearClip is derived from distance. If it ends after eyeHeight, nearClip keeps
 * its prior value. Static factories return either the field defaults or variants with third-person
 * or first-person values.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace Mellero.Common.Rom
{
    public class ThirdPersonCameraSettings : RomItem
    {
        public Vector3 angle = new Vector3(-48f, 0.0f, 0.0f);
        public float distance = 70f;
        public float fov = 3.5f;
        public Vector3 offset = new Vector3(-1f, -1f, -1f);
        public float eyeHeight = 0.6f;
        public float nearClip = 40f;

        public override void save(BinaryWriter writer)
        {
            writer.Write(angle.X);
            writer.Write(angle.Y);
            writer.Write(angle.Z);
            writer.Write(distance);
            writer.Write(fov);
            writer.Write(offset.X);
            writer.Write(offset.Z);
            writer.Write(offset.Y);
            writer.Write(eyeHeight);
            writer.Write(nearClip);
        }

        public override void load(BinaryReader reader)
        {
            angle.X = reader.ReadSingle();
            angle.Y = reader.ReadSingle();
            angle.Z = reader.ReadSingle();
            distance = reader.ReadSingle();
            fov = reader.ReadSingle();
            offset.X = reader.ReadSingle();
            // Offset is read X, Z, Y to mirror save; changing this order here alone would swap Y
            // and Z.
            offset.Z = reader.ReadSingle();
            offset.Y = reader.ReadSingle();

            if (reader.BaseStream.Length == reader.BaseStream.Position)
            {
                // With the default distance of 70, this gives 40, which is the default nearClip;
                // eyeHeight keeps whatever value it already held.
                nearClip = distance * 4f / 7f;
                return;
            }

            eyeHeight = reader.ReadSingle();

            // Data from rom versions below 20 is raised by 0.6, so a stored 0 becomes 0.6, the
            // field default.
            if (Catalog.sRomVersion < 20)
                eyeHeight += 0.6f;

            if (Util.isEndOfStream(reader))
                return;

            nearClip = reader.ReadSingle();
        }

        public bool compare(ThirdPersonCameraSettings rom)
        {
            // Only angle X and Y, distance and fov are compared; angle Z, offset, eyeHeight and
            // nearClip do not affect the result.
            return angle.X == rom.angle.X && angle.Y == rom.angle.Y && distance == rom.distance && fov == rom.fov;
        }

        public void copyFrom(ThirdPersonCameraSettings rom)
        {
            angle.X = rom.angle.X;
            angle.Y = rom.angle.Y;
            angle.Z = rom.angle.Z;
            distance = rom.distance;
            fov = rom.fov;
            offset.X = rom.offset.X;
            eyeHeight = rom.eyeHeight;
            offset.Z = rom.offset.Z;
            offset.Y = rom.offset.Y;
            nearClip = rom.nearClip;
        }

        public static ThirdPersonCameraSettings getDefault()
        {
            return new ThirdPersonCameraSettings();
        }

        public static ThirdPersonCameraSettings getDefaultForTps()
        {
            // Starts from the field defaults, so offset and angle Y and Z stay as in the general
            // default.
            ThirdPersonCameraSettings tpcs = new ThirdPersonCameraSettings();
            tpcs.angle.X = -15f;
            tpcs.fov = 25f;
            tpcs.distance = 4.5f;
            tpcs.eyeHeight = 1.1f;
            tpcs.nearClip = 0.1f;
            return tpcs;
        }

        public static ThirdPersonCameraSettings getDefaultForFps()
        {
            ThirdPersonCameraSettings tpcs = new ThirdPersonCameraSettings();
            tpcs.angle.X = 0f;
            tpcs.fov = 30f;
            tpcs.distance = 0.1f;
            tpcs.eyeHeight = 0.9f;
            tpcs.nearClip = 0.1f;
            return tpcs;
        }
    }
}
