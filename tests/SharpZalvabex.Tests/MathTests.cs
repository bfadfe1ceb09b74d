/*
 * Checks matrix and helper math: a Z rotation of a point, a translate followed by a scale, reading
 * the scale back from a matrix, converting radians to degrees and linear interpolation.
 */
using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class MathTests
    {
        [Fact]
        public void RotationThenTranslateAndScaleMoveAPointAsRowVectors()
        {
            // A quarter turn about Z takes the x axis to the y axis, and the 4-place precision
            // allows for float error.
            Vector4 v = Matrix4.rotateZ((float)System.Math.PI / 2) * new Vector3(1, 0, 0);
            Assert.Equal(0.0f, v.x, 4);
            Assert.Equal(1.0f, v.y, 4);

            Vector4 moved = Matrix4.translate(1, 2, 3) * new Vector3(1, 1, 1);
            // Traced: (1,1,1) moved by (1,2,3) gives (2,3,4), and scaling that by (2,3,4) gives
            // (4,9,16) with w 1.
            Vector4 scaled = Matrix4.scale(2, 3, 4) * moved;
            Assert.Equal(new[] { 4.0f, 9.0f, 16.0f, 1.0f }, new[] { scaled.x, scaled.y, scaled.z, scaled.w });
            Assert.Equal(new Vector3(2, 3, 4), Matrix4.scale(2, 3, 4).scale());
        }

        [Fact]
        public void HelperConvertsAnglesAndInterpolates()
        {
            Assert.Equal(180.0f, Helper.ToDeg(Helper.PI), 3);
            // Worked: 0 + (8 - 0) * 0.25 = 2.
            Assert.Equal(2.0f, Helper.lerp(0, 8, 0.25f));
        }
    }
}
