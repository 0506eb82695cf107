using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.game;
using Moongate.game.objects;
using Moongate.game.objects.bullets;

namespace MoonGate.system.resources
{
    /// <summary>
    /// Makes commands and bullets; spent bullets are given back by type and handed out again.
    /// </summary>
    class ResourcePool
    {
        readonly Dictionary<BulletType, Stack<Bullet>> bullets = new Dictionary<BulletType, Stack<Bullet>>();

        /// <summary>
        /// REMOVE and ATTACK take (from, to), DAMAGE (from, to, amount), MOVE (unit id,
        /// MovingType, destination, clear, clearTarget). Build commands are made directly.
        /// </summary>
        public Command GetComm(CommandType type, params object[] args)
        {
            switch (type)
            {
                case CommandType.REMOVE:
                    return new RemoveCommand((int)args[0], (int)args[1]);
                case CommandType.ATTACK:
                    return new AttackCommand((int)args[0], (int)args[1]);
                case CommandType.DAMAGE:
                    return new DamageCommand((int)args[0], (int)args[1], (int)args[2]);
                case CommandType.MOVE:
                    return new MoveCommand((int)args[0], (MovingType)args[1], (Vector2)args[2], (bool)args[3], (bool)args[4]);
            }
            return null;
        }

        /// <summary>A bullet for the definition, reusing one of its type when one was given back.</summary>
        public Bullet GetBul(BulletDefinition bd)
        {
            Stack<Bullet> spare;
            if (bullets.TryGetValue(bd.btype, out spare) && spare.Count > 0)
            {
                Bullet b = spare.Pop();
                b.Init(bd);
                return b;
            }
            if (bd.btype == BulletType.MORTAR)
                return new MortarBullet(bd);
            return new DirectBullet(bd);
        }

        public void Add(BulletType type, Bullet bullet)
        {
            if (!bullets.ContainsKey(type))
                bullets.Add(type, new Stack<Bullet>());
            bullets[type].Push(bullet);
        }

        /// <summary>
        /// Nothing gives game objects back (a removed one keeps its spent health), so there is
        /// never one to hand and the factory clones its prototype.
        /// </summary>
        public GameObject GetGO(string name)
        {
            return null;
        }
    }
}
