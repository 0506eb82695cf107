namespace MoonGate.networking
{
    /// <summary>
    /// Message kind sent first in every packet, as the member's name (ToString), so both clients
    /// must share these names.
    /// </summary>
    public enum NetHeaders
    {
        /// <summary>
        /// "scene update", "position update" - nothing special
        /// </summary>
        MSG_POS, //used for message update-scene, update - position

        /// <summary>
        /// both clients have done the initialization, the game can start
        /// </summary>
        MSG_INITED,

        /// <summary>
        /// rendering is locked(for MSG_POS) until both clients end their commanding turn
        /// </summary>
        MSG_UNLOCK,
        /// <summary>
        /// Sent when a client ends its command turn; rendering stays locked until both have sent
        /// it.
        /// </summary>
        MSG_ENDCOMMTRN,      
  
        /// <summary>
        /// I need two asymetrical Message reads and writes, thats why i need MSG_ASYNC
        /// </summary>
        MSG_ASYNC //AsyncCommands scene                             
    }
}
