using System.IO;
using Mellero.Common;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;
using Xunit;

namespace SharpZalvabex.Tests.GameData
{
    public class XnaTests
    {
        static Matrix Rot(Vector3 axis, float degrees) => Matrix.CreateFromAxisAngle(axis, MathHelper.ToRadians(degrees));

        [Fact]
        public void CameraGivesBackTheAnglesAQuaternionWasMadeFrom()
        {
            Vector3 ang;
            // pitch about X, then yaw about Y, as Camera's fixed-spin keys are built
            Camera.convQuaternionToAngle((Rot(new Vector3(1, 0, 0), 20f) * Rot(new Vector3(0, 1, 0), -150f)).Rotation, out ang);
            Assert.Equal(new[] { 20f, -150f, 0f }, new[] { ang.X, ang.Y, ang.Z }, new Near());

            // Near a pole (90 degrees about Z) the roll is fixed and X is 0.
            Camera.convQuaternionToAngle(Rot(new Vector3(0, 0, 1), 90f).Rotation, out ang);
            Assert.Equal(new[] { 0f, 0f, 90f }, new[] { ang.X, ang.Y, ang.Z }, new Near());
        }

        [Fact]
        public void OldCameraConversionSlerpsTheMiddleKeyHalfway()
        {
            var st = new ThirdPersonCameraSettings { angle = new Vector3(0, 0, 0), distance = 10f, offset = new Vector3(1, 2, 3) };
            var ed = new ThirdPersonCameraSettings { angle = new Vector3(0, 90, 0), distance = 10f, offset = new Vector3(1, 2, 3) };
            var cam = new Camera();
            cam.convertOldCameraToNewCamera(1f, default(Camera.TargetType), default(Camera.TargetType), System.Guid.Empty, System.Guid.Empty, Vector3.Zero, st, ed, 2);

            Assert.Equal(3, cam.keyFrameList.Count);
            var p = cam.keyFrameList[1].position;
            float h = 10f * (float)System.Math.Sqrt(0.5);
            Assert.Equal(new[] { 1f + h, 2f, 3f + h }, new[] { p.X, p.Y, p.Z }, new Near());
        }

        [Fact]
        public void ClampRectangleKeepsTouchingEdgesAndZeroesAGap()
        {
            int x = -10, y = 90, w = 30, h = 30;
            Assert.True(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 0, 90, 20, 10 }, new[] { x, y, w, h });

            // touching the right edge: a zero-width rectangle, not Empty
            x = 100; y = 0; w = 10; h = 10;
            Assert.True(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 100, 0, 0, 10 }, new[] { x, y, w, h });

            x = 200; y = 5; w = 10; h = 10;
            Assert.False(Misc.ClampRectangle(100, 100, ref x, ref y, ref w, ref h));
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { x, y, w, h });
        }

        [Fact]
        public void ColourEffectParamSurvivesSaveAndLoad()
        {
            var src = new BattleImpactColorParamEffectParam { Param = new Color(10, 300, -5, 40) };
            var dst = new BattleImpactColorParamEffectParam();
            using (var ms = new MemoryStream())
            {
                src.save(new BinaryWriter(ms));
                ms.Position = 0;
                dst.load(new BinaryReader(ms));
            }
            Color c = dst.Param;
            Assert.Equal(new byte[] { 10, 255, 0, 40 }, new[] { c.R, c.G, c.B, c.A });
        }

        class Near : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-3f;
            public int GetHashCode(float f) => 0;
        }
    }
}
