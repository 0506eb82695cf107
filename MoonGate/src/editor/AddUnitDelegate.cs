/*
 * Declares a callback that carries an integer id, a string gid and a rotation.
 */
namespace MoonGate.editor
{
    public delegate void AddUnitDelegate(int id, string gid,float rot);
}
