using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace TentacleUprising.Tests
{
    /// <summary>
    /// Plays the cues of Content/Audio (written by tools/make_audio.py) through SoundManager.
    /// Needs ALSOFT_DRIVERS=null where there is no sound device.
    /// </summary>
    public class SoundTests
    {
        /// <summary>
        /// Every cue name the game plays.
        /// </summary>
        private static readonly string[] s_cueNames =
        {
            "music", "tractorbeam", "laser", "laserhit", "missile", "missileexplosion",
            "shipexplosion", "enemylaser", "confirm", "scroll"
        };

        /// <summary>
        /// A SoundManager whose audio engine can be updated, which moves playing cues on in time.
        /// </summary>
        private class UpdatedSoundManager : SoundManager
        {
            public void Update()
            {
                m_audioEngine.Update();
            }
        }

        [Fact]
        public void EveryCuePlays()
        {
            var sounds = new SoundManager();
            foreach (string name in s_cueNames)
            {
                sounds.PlaySound(name);
                sounds.PlaySound(name, Matrix.CreateTranslation(10.0f, 0.0f, 5.0f));
                // PlaySound gives no handle; PlayLoop plays the same cue and returns it.
                Cue cue = sounds.PlayLoop(name);
                Assert.True(cue.IsPlaying, name);
                sounds.StopLoop(cue);
            }
        }

        [Theory]
        [InlineData("music")]
        [InlineData("tractorbeam")]
        public void LoopPlaysUntilStopped(string name)
        {
            var sounds = new UpdatedSoundManager();
            Cue loop = sounds.PlayLoop(name);
            Cue once = sounds.PlayLoop("laser");

            // Each placeholder wave lasts 0.1 s: after half a second only the loop still plays.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(50);
                sounds.Update();
            }
            Assert.True(loop.IsPlaying);
            Assert.False(once.IsPlaying);

            sounds.StopLoop(loop);
            Assert.False(loop.IsPlaying);
            Assert.True(loop.IsStopped);
        }

        [Fact]
        public void UnknownSoundThrows()
        {
            var sounds = new SoundManager();
            Assert.Throws<ArgumentException>(() => sounds.PlaySound("nope"));
        }
    }
}
