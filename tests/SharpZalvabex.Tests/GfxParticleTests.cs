using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class GfxParticleTests
    {
        [Fact]
        public void ParticlePlaysFromStartUntilStoppedAndIsInertOnceReleased()
        {
            ParticleInstance.ParticleInitialize(64, 1024);
            var p = new ParticleInstance("fx/spark.efk", 1, true);
            Assert.True(p.isEndPlaying());
            p.start(Matrix4.translate(1, 2, 3), 0.5f);
            p.pause(true);
            Assert.False(p.isEndPlaying());
            Vector3 min = new Vector3(), max = new Vector3();
            p.getBound(ref min, ref max);
            Assert.Equal(2f, max.y);
            p.stopEmission(false);
            Assert.True(p.isEndPlaying());
            Assert.Null(p.getLegacyRoot());

            // Released, it no longer reports an end and leaves the caller's bounds as they were.
            p.Release();
            Assert.False(p.isEndPlaying());
            min = new Vector3(7, 7, 7);
            p.getBound(ref min, ref max);
            Assert.Equal(7f, min.x);
            p.Dispose();
            ParticleInstance.ParticleFinalize();
        }
    }
}
