/*
 * Lists five editor modes and declares a callback that takes a string gid.
 */
namespace MoonGate.editor
{
    public enum EditorMode{

        TEXTURE_PAINT,
        TERRAIN_ELEVATE,
        EVIRO_PLACEMENT,
        ENVIRO_REMOVE,
        UNIT_PLACEMENT

    }

    public delegate void AddGhostDelegate(string gid);
}
