/*
 * Static front for one SoundManager. Init loads the XACT settings, wave bank and sound bank from
 * Content/audio and adds three categories at full volume. The other methods pass calls through,
 * mapping a SoundTrack to a cue name. Init must run before any other call.
 */
using Microsoft.Xna.Framework.Audio;

namespace MoonGate.system.audio
{
    public static class GameSound
    {
        private static SoundManager soundManager;
        public static void Init()
        {
            soundManager = new SoundManager();
            soundManager.Initialize("Content/audio/xact.xgs", "Content/audio/MGwaves.xwb", "Content/audio/MGsounds.xsb");

            soundManager.AddSoundCategory(SoundCategory.Default.ToString());
            soundManager.AddSoundCategory(SoundCategory.Effect.ToString());
            soundManager.AddSoundCategory(SoundCategory.Music.ToString());
            //set the volume range 0 - 1f
            soundManager.SetVolume(SoundCategory.Default.ToString(), 1f);
            soundManager.SetVolume(SoundCategory.Effect.ToString(), 1f);
            soundManager.SetVolume(SoundCategory.Music.ToString(), 1f);
        }

        public static void Update()
        {
            soundManager.Update();
        }

        /// <summary>
        /// Indexed by the SoundTrack value cast to int, so this order must match the enum. For
        /// example, Play(SoundTrack.Tank) plays "Tank" only if Tank equals 1. A value past the end
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] soundNames = {"None", "Tank", "MachineGun", "Music01"};

        public static Cue Play(SoundTrack index)
        {
            // None returns null without calling the manager, so callers of Play must accept a null
            // Cue.
            if (index == SoundTrack.None) return null;
            return soundManager.PlaySound(soundNames[(int) index]);
        }

        public static Cue Play3D(SoundTrack index, AudioEmitter emitter)
        {
            return soundManager.PlaySound3D(soundNames[(int) index], emitter);
        }

        public static bool IsPlaying(Cue cue)
        {
            return soundManager.IsPlaying(cue);
        }

        public static bool IsPause(Cue cue)
        {
            return soundManager.IsPause(cue);
        }

        public static bool Stop(Cue cue)
        {
            return soundManager.StopSound(cue);
        }

        public static void StopAll()
        {
            soundManager.StopSound();
        }

        public static bool IsPauseAll()
        {
            return SoundManager.PauseAll;
        }

        public static void PauseAll()
        {
            // The manager's static PauseAll flag is checked first, so a repeated pause does
            // nothing, and the same check stops a resume when nothing is paused.
            if (!IsPauseAll())
                soundManager.PauseSound();
        }

        public static void ResumeAll()
        {
            if (IsPauseAll())
                soundManager.ResumeSound();
        }
    }
}
