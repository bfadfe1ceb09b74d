using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class MathTests
    {
        [Fact]
        public void RotationThenTranslateAndScaleMoveAPointAsRowVectors()
        {
            Vector4 v = Matrix4.rotateZ((float)System.Math.PI / 2) * new Vector3(1, 0, 0);
            Assert.Equal(0.0f, v.x, 4);
            Assert.Equal(1.0f, v.y, 4);

            Vector4 moved = Matrix4.translate(1, 2, 3) * new Vector3(1, 1, 1);
            Vector4 scaled = Matrix4.scale(2, 3, 4) * moved;
            Assert.Equal(new[] { 4.0f, 9.0f, 16.0f, 1.0f }, new[] { scaled.x, scaled.y, scaled.z, scaled.w });
            Assert.Equal(new Vector3(2, 3, 4), Matrix4.scale(2, 3, 4).scale());
        }

        [Fact]
        public void HelperConvertsAnglesAndInterpolates()
        {
            Assert.Equal(180.0f, Helper.ToDeg(Helper.PI), 3);
            Assert.Equal(2.0f, Helper.lerp(0, 8, 0.25f));
        }

        static void AssertMatrix(Matrix4 e, Matrix4 a)
        {
            float[] x = { e.m00, e.m01, e.m02, e.m03, e.m10, e.m11, e.m12, e.m13, e.m20, e.m21, e.m22, e.m23, e.m30, e.m31, e.m32, e.m33 };
            float[] y = { a.m00, a.m01, a.m02, a.m03, a.m10, a.m11, a.m12, a.m13, a.m20, a.m21, a.m22, a.m23, a.m30, a.m31, a.m32, a.m33 };
            for (int i = 0; i < 16; i++)
                Assert.Equal(x[i], y[i], 4);
        }

        [Fact]
        public void MultiplyByTheInverseGivesIdentity()
        {
            Matrix4 m = Matrix4.scale(2, 3, 4) * Matrix4.rotateZ(0.3f) * Matrix4.rotateX(-0.7f) * Matrix4.translate(5, -6, 7);
            AssertMatrix(Matrix4.identity(), m * Matrix4.inverse(m));
            AssertMatrix(Matrix4.identity(), Matrix4.inverse(m) * m);
        }

        [Fact]
        public void LookAtAndPerspectiveMapAPointToTheScreen()
        {
            // The look-at is the camera's posture: its inverse is the view, as SharpZalvabexVr.Func uses it.
            Matrix4 camera = Matrix4.lookat(new Vector3(0, 0, 10), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            Assert.Equal(new Vector3(0, 0, 10), camera.translation());
            Matrix4 viewProj = Matrix4.inverse(camera) * Matrix4.perspectiveFOV(45, 2, 1, 100);
            Vector4 p = viewProj * new Vector3(1, 1, 0);
            Assert.Equal(10.0f, p.w, 4);
            Assert.Equal(0.05f, p.x / p.w, 4);
            Assert.Equal(0.1f, p.y / p.w, 4);
            Vector4 near = viewProj * new Vector3(0, 0, 9);
            Assert.Equal(-1.0f, near.z / near.w, 4);
            Vector4 corner = Matrix4.ortho(-4, 4, 2, -2, 0, 10) * new Vector3(4, -2, -10);
            Assert.Equal(new[] { 1.0f, -1.0f, 1.0f }, new[] { corner.x, corner.y, corner.z });
        }

        [Fact]
        public void RotationIsTakenApartIntoScaleAndEulerZXY()
        {
            Matrix4 rot = Matrix4.rotateZ(0.3f) * Matrix4.rotateX(0.5f) * Matrix4.rotateY(-1.1f);
            Matrix4 m = Matrix4.scale(2, 3, 4) * rot * Matrix4.translate(1, 2, 3);
            Vector3 s = m.getScale();
            Assert.Equal(new[] { 2.0f, 3.0f, 4.0f }, new[] { s.x, s.y, s.z }, new FloatNear());
            AssertMatrix(rot, m.getRotate());
            Vector3 e = m.getEularZXY();
            Assert.Equal(new[] { 0.5f, -1.1f, 0.3f }, new[] { e.x, e.y, e.z }, new FloatNear());
        }

        class FloatNear : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 1e-4f; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
