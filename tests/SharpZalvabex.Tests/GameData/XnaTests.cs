using Mellero.Common.Rom;
using Microsoft.Xna.Framework;
using Xunit;
using static SharpZalvabex.Tests.GameData.Roms;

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
        public void ColourEffectParamSurvivesSaveAndLoad()
        {
            var src = new BattleImpactColorParamEffectParam { Param = new Color(10, 200, 5, 40) };
            var dst = new BattleImpactColorParamEffectParam();
            dst.load(Stream(src.save));
            Color c = dst.Param;
            Assert.Equal(new byte[] { 10, 200, 5, 40 }, new[] { c.R, c.G, c.B, c.A });
        }
    }
}
