/*
 * Tests the static GameSound calls against the running TestGame. These are Play and Play3D, which
 * start a track's cue (named after the track), plus Stop, StopAll, PauseAll and ResumeAll, and
 * Update, which disposes stopped cues. A bullet fired through BulletManager plays its sound as
 * well. Each test body runs on the game thread through Run, and each stops the cues it starts, so
 * the shared game keeps only its music.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MoonGate.system.audio;
using Moongate.game.objects.bullets;
using Xunit;

namespace MoonGate.Tests
{
    /// <summary>
    /// GameSound is static and shared with the started game: each test runs on the game thread,
    /// between two frames, and leaves the game's music playing.
    /// </summary>
    [Collection("Game")]
    public class SoundTests
    {
        public SoundTests()
        {
            // xUnit builds a new instance for each test, so this call comes before every test.
            TestGame.Start();
        }

        private static void Run(Action test)
        {
            TestGame.Invoke(test);
        }

        private static List<Cue> Cues(string name)
        {
            // Cues are matched by name, which the tests show equals the track's enum name.
            return TestGame.Cues().FindAll(c => c.Name == name);
        }

        [Fact]
        public void TheMusicStartedWhenTheLevelLoaded()
        {
            Assert.Contains("Music01", TestGame.CuesAtStart);
        }

        [Fact]
        public void AWeaponsBulletWithASoundPlaysItWhenFired()
        {
            Run(() =>
            {
                int before = Cues("Tank").Count;
                // The bullet runs from (0, 50, 0) to (10, 50, 0) with the Tank track; adding it
                // must start exactly one more Tank cue.
                var bullet = new BulletDefinition(BulletType.BULLET, "SHELL", SoundTrack.Tank, 50, 1, 1);
                bullet.Set(new Vector3(0, 50, 0), new Vector3(10, 50, 0));
                BulletManager.AddBullet(bullet);
                List<Cue> tank = Cues("Tank");
                Assert.Equal(before + 1, tank.Count);
                // The newest Tank cue is taken to be the last in the list.
                Assert.True(GameSound.IsPlaying(tank.Last()));
                GameSound.Stop(tank.Last());
            });
        }

        [Fact]
        public void PlayStartsTheTracksCueAndNoneGivesNoCue()
        {
            Run(() =>
            {
                Cue cue = GameSound.Play(SoundTrack.Tank);
                Assert.Equal("Tank", cue.Name);
                Assert.True(GameSound.IsPlaying(cue));
                // The None track starts nothing and returns null rather than a cue.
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
                // Stop returns true only while the cue is still playing, so a second Stop returns
                // false; the other cue plays on.
                Assert.True(GameSound.Stop(cue));
                Assert.False(GameSound.IsPlaying(cue));
                Assert.True(GameSound.IsPlaying(other));
                Assert.False(GameSound.Stop(cue));
                // Update disposes only the stopped cue.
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
                // StopAll also stops the game's music.
                GameSound.StopAll();
                Assert.False(GameSound.IsPlaying(tank));
                Assert.False(GameSound.IsPlaying(gun));
                // Put the started game's music back.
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
                // The finally makes ResumeAll run even when an assertion fails, so a failure never
                // leaves the shared game paused for later tests.
                try
                {
                    GameSound.PauseAll();
                    Assert.True(GameSound.IsPauseAll());
                    Assert.True(GameSound.IsPause(tank));
                    Assert.True(GameSound.IsPause(gun));
                    // A paused cue does not count as playing.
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
