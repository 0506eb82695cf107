namespace MoonGate.editor
{
    public enum EditorMode{

        TEXTURE_PAINT,
        EVIRO_PLACEMENT,
        UNIT_PLACEMENT

    }

    /// <summary>
    /// Raised to show a placement preview of model gid under the cursor.
    /// </summary>
    public delegate void AddGhostDelegate(string gid);
}
