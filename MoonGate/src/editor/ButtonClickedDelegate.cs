/*
 * Declares an internal handler type that receives the event source and a click count.
 */
namespace MoonGate.editor
{
    internal delegate void ButtonEventHandler(object source, int clickCount);
}
