/*
 * Declares an internal three-value sound category enum and a public sound track enum.
 */
namespace MoonGate.system.audio
{
    enum SoundCategory
    {
        Default,
        Effect,
        Music
    }


    public enum SoundTrack
    {
        None,
        Tank,
        MachineGun,
        Music01
    }
}
