/*
 * Checks the VR functions when no headset is ready. Init and IsReady both return false. The eye
 * position, projection and view queries fall back to identity, while the headset pose queries give
 * a zero matrix, zero vectors and a zero angle.
 */
using SharpZalvabexMath;
using SharpZalvabexVr;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class VrTests
    {
        [Fact]
        public void WithoutAReadyHeadsetTheFallbacksAnswer()
        {
            Assert.False(Func.Init());
            Assert.False(Func.IsReady());
            Func.Exit();
            Assert.Equal(Matrix4.identity(), Func.GetEyePosMatrix(EyeType.Left));
            Assert.Equal(Matrix4.identity(), Func.GetProjectionMatrix(EyeType.Right));
            Assert.Equal(Matrix4.identity(), Func.GetViewMatrix(EyeType.Left, new Vector3(0, 1, 0), new Vector3(1, 2, 3), Matrix4.rotateY(1)));
            // The pose queries answer with an all-zero matrix, unlike the identity that the eye
            // queries return.
            Assert.Equal(new Matrix4(), Func.GetHmdPoseMatrix());
            Assert.Equal(new Matrix4(), Func.GetHmdPoseRotateMatrix());
            Assert.Equal(Vector3.zero, Func.GetHmdPoseDirection());
            Assert.Equal(Vector3.zero, Func.GetHmdPosePos());
            Assert.Equal(0.0f, Func.GetHmdRotateY());
        }
    }
}
