using System;
using System.IO;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class GfxParticleTests
    {
        [Fact]
        public void ParticlePlaysFromStartUntilStoppedAndIsInertOnceReleasedOrWithoutItsFile()
        {
            ParticleInstance.ParticleInitialize(64, 1024);
            string path = Path.Combine(Path.GetTempPath(), "spark" + Guid.NewGuid().ToString("N") + ".efk");
            // An effect file that is missing gives an instance that does nothing.
            Assert.Null(new ParticleInstance(path, 1, true).getPhysicsObject());
            File.WriteAllText(path, "SKFE");
            var p = new ParticleInstance(path, 1, true);
            Assert.True(p.isEndPlaying());
            p.start(Matrix4.translate(1, 2, 3), 0.5f);
            p.pause(true);
            Assert.False(p.isEndPlaying());
            Vector3 min = new Vector3(), max = new Vector3();
            p.getBound(ref min, ref max);
            Assert.Equal(2f, max.y);
            p.stopEmission(false);
            Assert.True(p.isEndPlaying());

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
