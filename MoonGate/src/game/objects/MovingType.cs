/*
 * Lists three movement modes: None, Linear and PathSmooth.
 */
namespace Moongate.game.objects
{   
    public enum MovingType
    {
        None,
        Linear,
        PathSmooth
    }
}
