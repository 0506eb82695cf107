using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MoonGate.system.audio;
using Xunit;

namespace MoonGate.Tests
{
    /// <summary>
    /// GameSound is static and shared with the started game: when the game runs, its sound (and
    /// its music) is kept and each test runs on the game thread, between two frames.
    /// </summary>
    [Collection("Game")]
    public class SoundTests
    {
        public SoundTests()
        {
            if (TestGame.Game == null)
                GameSound.Init();
        }

        private static void Run(Action test)
        {
            if (TestGame.Game != null)
                TestGame.Invoke(test);
            else
                test();
        }

        [Fact]
        public void PlayStartsTheTracksCueAndNoneGivesNoCue()
        {
            Run(() =>
            {
                Cue cue = GameSound.Play(SoundTrack.Tank);
                Assert.Equal("Tank", cue.Name);
                Assert.True(GameSound.IsPlaying(cue));
                Assert.Null(GameSound.Play(SoundTrack.None));
                GameSound.Stop(cue);
            });
        }

        [Fact]
        public void Play3DStartsTheTracksCueAtTheEmitter()
        {
            Run(() =>
            {
                Cue cue = GameSound.Play3D(SoundTrack.MachineGun, new AudioEmitter { Position = new Vector3(10, 0, 5) });
                Assert.Equal("MachineGun", cue.Name);
                Assert.True(GameSound.IsPlaying(cue));
                GameSound.Stop(cue);
            });
        }

        [Fact]
        public void StopStopsThatCueOnceAndUpdateLetsItGo()
        {
            Run(() =>
            {
                Cue cue = GameSound.Play(SoundTrack.Tank);
                Cue other = GameSound.Play(SoundTrack.MachineGun);
                Assert.True(GameSound.Stop(cue));
                Assert.False(GameSound.IsPlaying(cue));
                Assert.True(GameSound.IsPlaying(other));
                Assert.False(GameSound.Stop(cue));
                GameSound.Update();
                Assert.True(cue.IsDisposed);
                Assert.False(other.IsDisposed);
                GameSound.Stop(other);
            });
        }

        [Fact]
        public void StopAllStopsEveryCue()
        {
            Run(() =>
            {
                Cue tank = GameSound.Play(SoundTrack.Tank);
                Cue gun = GameSound.Play3D(SoundTrack.MachineGun, new AudioEmitter());
                GameSound.StopAll();
                Assert.False(GameSound.IsPlaying(tank));
                Assert.False(GameSound.IsPlaying(gun));
                // Put the started game's music back.
                if (TestGame.Game != null)
                    GameSound.Play(SoundTrack.Music01);
            });
        }

        [Fact]
        public void PauseAllPausesEveryCueAndResumeAllResumesThem()
        {
            Run(() =>
            {
                Cue tank = GameSound.Play(SoundTrack.Tank);
                Cue gun = GameSound.Play(SoundTrack.MachineGun);
                Assert.False(GameSound.IsPause(tank));
                try
                {
                    GameSound.PauseAll();
                    Assert.True(GameSound.IsPauseAll());
                    Assert.True(GameSound.IsPause(tank));
                    Assert.True(GameSound.IsPause(gun));
                    Assert.False(GameSound.IsPlaying(tank));
                }
                finally
                {
                    GameSound.ResumeAll();
                }
                Assert.False(GameSound.IsPauseAll());
                Assert.False(GameSound.IsPause(tank));
                Assert.True(GameSound.IsPlaying(tank));
                Assert.True(GameSound.IsPlaying(gun));
                GameSound.Stop(tank);
                GameSound.Stop(gun);
            });
        }
    }
}
