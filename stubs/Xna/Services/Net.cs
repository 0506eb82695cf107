// Stand-in for XNA 3.1 networking: an in-process system link; each NetworkSession is one machine and packets arrive at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
        Chat = 4
    }

    /// <summary>Unused: Find takes no properties (null).</summary>
    public class NetworkSessionProperties
    {
    }

    public class AvailableNetworkSession
    {
        internal readonly NetworkSession host;

        internal AvailableNetworkSession(NetworkSession host)
        {
            this.host = host;
        }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }
    }

    /// <summary>One machine of a session: its own local gamer, and the other machines' gamers as remote ones.</summary>
    public class NetworkSession : IDisposable
    {
        private static readonly List<NetworkSession> created = new List<NetworkSession>();

        private readonly NetworkSessionType type;
        internal readonly List<NetworkSession> machines;
        internal readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();

        private NetworkSession(NetworkSessionType type, List<NetworkSession> machines)
        {
            this.type = type;
            this.machines = machines;
            LocalNetworkGamer me = new LocalNetworkGamer(this);
            foreach (NetworkSession machine in machines)
            {
                foreach (LocalNetworkGamer gamer in machine.localGamers)
                    gamers.Add(new NetworkGamer(gamer));
                machine.gamers.Add(new NetworkGamer(me));
            }
            gamers.Add(me);
            localGamers.Add(me);
            machines.Add(this);
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers => localGamers.AsReadOnly();
        public ReadOnlyCollection<NetworkGamer> RemoteGamers => gamers.FindAll(g => !g.IsLocal).AsReadOnly();

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            NetworkSession session = new NetworkSession(sessionType, new List<NetworkSession>());
            created.Add(session);
            return session;
        }

        /// <summary>The sessions of that type created in this process and not yet disposed.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            return new AvailableNetworkSessionCollection(created.FindAll(s => s.type == sessionType).ConvertAll(s => new AvailableNetworkSession(s)));
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            return new NetworkSession(availableSession.host.type, availableSession.host.machines);
        }

        /// <summary>Leaves the session: the other machines lose this machine's gamers.</summary>
        public void Dispose()
        {
            created.Remove(this);
            machines.Remove(this);
            foreach (NetworkSession machine in machines)
                machine.gamers.RemoveAll(g => g.source.session == this);
        }
    }

    public class NetworkGamer
    {
        /// <summary>The local gamer (on its own machine) that this gamer is.</summary>
        internal LocalNetworkGamer source;

        internal NetworkGamer(LocalNetworkGamer source)
        {
            this.source = source;
        }

        public bool IsLocal => source == this;
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal readonly NetworkSession session;
        private readonly Queue<(byte[] data, NetworkGamer sender)> inbox = new Queue<(byte[], NetworkGamer)>();

        internal LocalNetworkGamer(NetworkSession session)
            : base(null)
        {
            source = this;
            this.session = session;
        }

        public bool IsDataAvailable => inbox.Count > 0;

        /// <summary>
        /// As in XNA, a packet to all reaches every gamer of the session, the local ones (the sender too)
        /// included; each machine sees the sender as its own gamer for it. Empties the writer.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.Take();
            foreach (NetworkSession machine in session.machines)
            {
                NetworkGamer sender = machine.gamers.Find(g => g.source == this);
                foreach (LocalNetworkGamer gamer in machine.LocalGamers)
                    gamer.inbox.Enqueue((packet, sender));
            }
        }

        /// <summary>Fills the reader with the next packet and returns its length.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            var next = inbox.Dequeue();
            data.Fill(next.data);
            sender = next.sender;
            return next.data.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>Copies out the bytes written and empties the writer.</summary>
        internal byte[] Take()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        internal void Fill(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }
}
