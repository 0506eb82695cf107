using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.components;
using MoonGate.system;
using Moongate.game.objects;
using Moongate.game.players;

namespace MoonGate.game
{
    /// <summary>
    /// The game's players and path map, and the one queue every command goes through: commands
    /// are queued during the frame and carried out in order by Flush at its end.
    /// </summary>
    static class CMDGateway
    {
        public static List<Player> players = new List<Player>();
        /// <summary>Index of the human player in players.</summary>
        public static int hpref;
        /// <summary>Path grid filled by DynamicTerrain.BuildTerrain: 1 walkable, 0 not.</summary>
        public static byte[][] pathMap;

        static readonly Queue<Command> commands = new Queue<Command>();
        static PrototypeFactory factory;
        static IDynamicTerrain dynter;

        /// <summary>Loads the game definition and its models; the terrain must be built.</summary>
        public static void Init(GraphicsDeviceManager graphics, IDynamicTerrain _dynter, IRTSCamera camcom)
        {
            dynter = _dynter;
            factory = new PrototypeFactory();
            factory.Init(graphics, camcom, dynter);
        }

        public static void AddCommand(Command cmd)
        {
            commands.Enqueue(cmd);
        }

        /// <summary>
        /// Carries out the queue in order, including commands queued meanwhile (a removal that
        /// follows from damage happens in the same flush).
        /// </summary>
        public static void Flush(GameTime gameTime)
        {
            while (commands.Count > 0)
            {
                Command cmd = commands.Dequeue();
                Player owner;
                GameObject go;
                if (cmd is BuildCommand)
                {
                    BuildCommand bc = (BuildCommand)cmd;
                    Vector3 pos = new Vector3(bc.Pos.X, dynter.GetHeightAt(bc.Pos), bc.Pos.Y);
                    players[bc.val1].AddAsset(factory.Create(bc.getName, pos, bc.Rot));
                }
                else if (cmd is MoveCommand)
                {
                    go = Find(((MoveCommand)cmd).uid, out owner);
                    if (go != null) go.AddCommand(cmd);
                }
                else if (cmd is AttackCommand)
                {
                    go = Find(cmd.val1, out owner);
                    if (go != null) go.AddCommand(cmd);
                }
                else if (cmd is DamageCommand)
                {
                    go = Find(cmd.val2, out owner);
                    if (go != null) go.DamageObject(cmd.val1, ((DamageCommand)cmd).amount);
                }
                else if (cmd is RemoveCommand)
                {
                    // Several hits can each order the same removal; only the first finds it.
                    go = Find(cmd.val2, out owner);
                    if (go != null)
                    {
                        owner.RemoveAsset(go.Id);
                        ParticleManager.AddExplosion(go.Pos, 1f);
                    }
                }
            }
        }

        static GameObject Find(int id, out Player owner)
        {
            GameObject go;
            foreach (Player p in players)
            {
                if (p.Assets.TryGetValue(id, out go))
                {
                    owner = p;
                    return go;
                }
            }
            owner = null;
            return null;
        }
    }
}
