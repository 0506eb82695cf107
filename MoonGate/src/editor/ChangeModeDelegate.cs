/*
 * Declares a callback that receives the editor mode being switched to.
 */
namespace MoonGate.editor
{
    public delegate void ChangeModeDelegate(EditorMode newMode);
}
