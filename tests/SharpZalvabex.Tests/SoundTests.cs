/*
 * Writes small 16-bit PCM WAV files to temporary paths and checks the audio layer against them.
 * Loading reports the channel count, the rate and the exact interleaved samples. A double Release
 * leaves the sound unavailable, and a missing file loads as null. Playback is followed through
 * play, pause, resume, stop, replay and playing out.
 */
using System.IO;
using System.Threading;
using SharpZalvabexAudio;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class SoundTests
    {
        // A 16-bit PCM WAV of the given channels, rate and samples (interleaved).
        static string WriteWav(short channels, int rate, short[] samples)
        {
            string path = Path.GetTempFileName();
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size counts the 36 header bytes after it plus 2 bytes per sample, so
                // 8000 samples give 16036.
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk has size 16 and format 1 (PCM), then the channels, the rate and
                // the byte rate, which is rate * channels * 2. For 8000 Hz stereo that is 32000.
                w.Write(16); w.Write((short)1); w.Write(channels); w.Write(rate); w.Write(rate * channels * 2);
                // The block align is 2 bytes per channel, and each sample is 16 bits.
                w.Write((short)(channels * 2)); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples.Length * 2);
                foreach (short s in samples) w.Write(s);
            }
            return path;
        }

        [Fact]
        public void WavLoadsWithItsChannelsRateAndSamples()
        {
            // Holds 4000 frames of two interleaved channels.
            var samples = new short[2 * 4000];
            for (int i = 0; i < samples.Length; i++) samples[i] = (short)(i * 7 - 20000);
            string path = WriteWav(2, 8000, samples);
            Sound s = Sound.load(path);
            // The file is deleted before the assertions, and getWaveform still returns every
            // sample afterwards.
            File.Delete(path);
            Assert.Equal(2, s.getChannelCount());
            Assert.Equal(8000u, s.getSamplingRate());
            Assert.Equal(samples, s.getWaveform());
            s.Release();
            // Release may come twice; afterwards the sound is unavailable and has no waveform.
            s.Release();
            Assert.False(s.isAvailable());
            Assert.Null(s.getWaveform());
            Assert.Null(Sound.load(Path.Combine(Path.GetTempPath(), "no-such-sound.wav")));
        }

        [Fact]
        public void PlayedPausedResumedAndStoppedSoundReportsEachState()
        {
            // 3200 mono samples at 8000 Hz last 0.4 s.
            string path = WriteWav(1, 8000, new short[3200]);
            Sound s = Sound.load(path), other = Sound.load(path);
            File.Delete(path);
            Assert.False(s.isPlaying());
            Assert.True(s.play(false, 0, SurroundMode.None, VolumeRollOffType.Linear, 1, 100));
            Assert.True(s.isPlaying());
            s.setVolume(0.5f);
            // Sleeping 300 ms lets most of the sound play before the pause. Playing again resumes
            // it, and the volume set earlier is kept.
            Thread.Sleep(300);
            s.pause();
            Assert.False(s.isPlaying());
            Assert.True(s.play(false, 0, SurroundMode.None, VolumeRollOffType.Linear, 1, 100));
            Assert.True(s.isPlaying());
            Assert.Equal(0.5f, s.getVolume());
            s.stop();
            Assert.False(s.isPlaying());
            // After a stop the 0.4 s sound starts again from its beginning, not the pause point.
            Assert.True(s.play(false, 0, SurroundMode.None, VolumeRollOffType.Linear, 1, 100));
            // Had it resumed from the 300 ms point, it would have ended after 100 ms, so still
            // playing at 150 ms shows that it restarted.
            Thread.Sleep(150);
            Assert.True(s.isPlaying());
            // Played out, its id names no other sound's player.
            Thread.Sleep(400);
            // By now s has played out. Starting other does not make s report playing, and stopping
            // s leaves other playing.
            Assert.True(other.play(true, 0, SurroundMode.None, VolumeRollOffType.Linear, 1, 100));
            Assert.False(s.isPlaying());
            s.stop();
            Assert.True(other.isPlaying());
            other.stop();
            s.Release();
            other.Release();
        }
    }
}
