/*
 * Lists two render modes for models: BASIC and RCOLOR.
 */
namespace MoonGate.system
{
    public enum RenderMethod
    {
        BASIC,
        RCOLOR
    }
}
