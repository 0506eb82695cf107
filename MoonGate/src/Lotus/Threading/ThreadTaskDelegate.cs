/*
 * Declares a callback type that takes no arguments and returns nothing.
 */
namespace Lotus.Threading
{
    public delegate void ThreadTaskDelegate();
}
