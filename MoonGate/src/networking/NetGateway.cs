using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace MoonGate.networking
{
    /// <summary>
    /// A movement sample from a remote gamer, tagged with the command turn it belongs to.
    /// </summary>
    public class NetMoveCommand
    {
        public NetworkGamer sender;
        public Vector2 position;
        public float rotation;
        public float trotation;
        public ulong turn;

        public NetMoveCommand(NetworkGamer sender, Vector2 position, float rotation, float trotation, ulong turn)
        {
            this.sender = sender;
            this.position = position;
            this.rotation = rotation;
            this.trotation = trotation;
            this.turn = turn;
        }
    }

    static class NetGateway
    {
        /// <summary>
        /// Command turn counter. It goes up by one for each unlock message received.
        /// </summary>
        public static ulong commTurn = 0;

        // Make them as private spaces
        private static PacketReader packetReader = new PacketReader();
        private static PacketWriter packetWriter = new PacketWriter();

        // This is used just to store move commands in match time, not in Finish time or entering time
        public static List<NetMoveCommand> moveList = new List<NetMoveCommand>();


        #region Packets

        public static void ReadIncomingPackets(LocalNetworkGamer gamer, ref uint initSync, ref uint endTurnSync, ref bool unlocked)
        {
            // Read any incoming network packets.
            while (gamer.IsDataAvailable)
            {
                // Read a single network packet.
                NetworkGamer sender;
                // The shared reader is overwritten with each packet, so every field must be read
                // before the next ReceiveData call.
                gamer.ReceiveData(packetReader, out sender);

                // Packets sent by local gamers are skipped, so the local player's own messages are
                // never processed twice.
                if (sender.IsLocal)
                {
                    continue;
                }

                // Every packet starts with a header string naming its type, and the rest of the
                // fields must be read in the order the sender wrote them.
                string header = packetReader.ReadString();

                // Each turn is exchanging Movements between players
                if (header == NetHeaders.MSG_POS.ToString())
                {
                    // The arguments are evaluated left to right, which keeps the reads in wire
                    // order: position, rotation, trotation, then turn.
                    moveList.Add(new NetMoveCommand(sender, packetReader.ReadVector2(),
                        packetReader.ReadSingle(), packetReader.ReadSingle(), packetReader.ReadUInt64()));
                }
                // End Of Turn Signal
                else if (header == NetHeaders.MSG_ENDCOMMTRN.ToString())
                {
                    // Sync counters count down toward zero as peers report in. Duplicate messages
                    // would lower them further.
                    endTurnSync--;
                }
                else if (header == NetHeaders.MSG_INITED.ToString())
                {
                    initSync--;
                }
                else if (header == NetHeaders.MSG_UNLOCK.ToString())
                {
                    unlocked = true;
                    NetGateway.commTurn ++;
                }
            }
        }

        /// <summary>
        /// Nothing is sent unless gamer is null, and then it goes to every gamer as a broadcast.
        /// Each SendData empties the writer, so the message is written for each local player.
        /// </summary>
        public static void SendPackets(NetworkSession networkSession, NetworkGamer gamer, string msg)
        {
            if (gamer == null)
            {
                // Send it from every local player
                foreach (LocalNetworkGamer localGamer in networkSession.LocalGamers)
                {
                    // Write the message
                    packetWriter.Write(msg);
                    // ReliableInOrder keeps the turn signals in the order they were sent.
                    localGamer.SendData(packetWriter, SendDataOptions.ReliableInOrder);
                }
            }
        }

        #endregion
    }
}
