/*
 * Exercises NetGateway's reading and sending of packets over two system-link sessions in one
 * process. The host is created, the second session finds and joins it, and each test writes header
 * strings (plus a payload for a position) from one gamer, then reads them on the other with
 * ReadIncomingPackets. The sync counters and the unlock flag are passed by ref, so a read changes
 * the test's own fields. NetGateway's turn counter and move list are static, so the constructor
 * resets them. xUnit builds a new instance, and so new sessions, for each test.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using MoonGate.networking;
using Xunit;

namespace MoonGate.Tests
{
    /// <summary>
    /// The game hosts a system-link session and reads with NetGateway; the test is the other
    /// machine, which joins it and writes its packets.
    /// </summary>
    public class NetTests : IDisposable
    {
        private readonly NetworkSession host;
        private readonly NetworkSession other;
        private readonly PacketWriter writer = new PacketWriter();
        /// <summary>
        /// Both counters start at 2, and each MSG_INITED or MSG_ENDCOMMTRN that is read lowers its
        /// own counter by one: one INITED and two ENDCOMMTRN leave 1 and 0.
        /// </summary>
        private uint initSync = 2;
        private uint endTurnSync = 2;
        private bool unlocked;

        public NetTests()
        {
            host = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2);
            // Takes the first session found, which is the host when it is the only one; an empty
            // result throws here.
            other = NetworkSession.Join(NetworkSession.Find(NetworkSessionType.SystemLink, 1, null)[0]);
            NetGateway.commTurn = 0;
            NetGateway.moveList.Clear();
        }

        public void Dispose()
        {
            other.Dispose();
            host.Dispose();
        }

        private void SendFromOther(NetHeaders header)
        {
            // The header goes out as its enum name string, and SendData sends what the writer
            // holds.
            writer.Write(header.ToString());
            other.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        private void ReadOnHost()
        {
            NetGateway.ReadIncomingPackets(host.LocalGamers[0], ref initSync, ref endTurnSync, ref unlocked);
        }

        [Fact]
        public void InitedAndEndOfTurnCountTheirCountersDown()
        {
            SendFromOther(NetHeaders.MSG_INITED);
            SendFromOther(NetHeaders.MSG_ENDCOMMTRN);
            SendFromOther(NetHeaders.MSG_ENDCOMMTRN);
            ReadOnHost();
            Assert.Equal(1u, initSync);
            Assert.Equal(0u, endTurnSync);
            // The single read drains all three packets.
            Assert.False(host.LocalGamers[0].IsDataAvailable);
        }

        [Fact]
        public void UnlockUnlocksAndAdvancesTheCommandTurn()
        {
            SendFromOther(NetHeaders.MSG_UNLOCK);
            ReadOnHost();
            Assert.True(unlocked);
            Assert.Equal(1ul, NetGateway.commTurn);
        }

        [Fact]
        public void PosBecomesAMoveCommandFromItsSender()
        {
            // The reader must take the payload in this order: header, position, rotation,
            // trotation, then turn.
            writer.Write(NetHeaders.MSG_POS.ToString());
            writer.Write(new Vector2(3, 4));
            writer.Write(0.5f);
            writer.Write(1.5f);
            writer.Write(7ul);
            other.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
            ReadOnHost();
            NetMoveCommand move = Assert.Single(NetGateway.moveList);
            // The sender is the host's own object for the joined gamer.
            Assert.Same(host.RemoteGamers[0], move.sender);
            Assert.Equal(3f, move.position.X);
            Assert.Equal(4f, move.position.Y);
            Assert.Equal(0.5f, move.rotation);
            Assert.Equal(1.5f, move.trotation);
            Assert.Equal(7ul, move.turn);
        }

        [Fact]
        public void OwnMachinesPacketsArePassedOver()
        {
            // The host's own packet comes back to it, so data is available. Reading still skips
            // it: initSync stays 2, yet the queue is emptied.
            NetGateway.SendPackets(host, null, NetHeaders.MSG_INITED.ToString());
            Assert.True(host.LocalGamers[0].IsDataAvailable);
            ReadOnHost();
            Assert.Equal(2u, initSync);
            Assert.False(host.LocalGamers[0].IsDataAvailable);
        }

        [Fact]
        public void SendPacketsReachesTheOtherMachine()
        {
            NetGateway.SendPackets(host, null, NetHeaders.MSG_UNLOCK.ToString());
            // Reading on the joined side shows that the host's SendPackets reached the other
            // machine.
            NetGateway.ReadIncomingPackets(other.LocalGamers[0], ref initSync, ref endTurnSync, ref unlocked);
            Assert.True(unlocked);
            Assert.Equal(1ul, NetGateway.commTurn);
        }
    }
}
