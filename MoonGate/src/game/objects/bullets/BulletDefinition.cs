/*
 * Holds a bullet type's fixed data (type, model gid, speed, damage, sound and collision box) plus
 * the start and end points that Set fills in for each shot.
 */
using Microsoft.Xna.Framework;
using MoonGate.system.Utils;
using MoonGate.system.audio;

namespace Moongate.game.objects.bullets
{
    public class BulletDefinition
    {
        public BulletType btype;
        public Vector3 startPosition;
        public Vector3 endPosition;
        public string gid;
        public float moveSpeed;
        public int damage;
        public BoxCollider.CollisionBox cb;
        public SoundTrack sound;
        public BulletDefinition(BulletType bt, string gid, SoundTrack sound, float moveSpeed, int damage, int radius)
        {
            this.btype = bt;
            this.gid = gid;
            this.moveSpeed = moveSpeed;
            this.damage = damage;
            this.sound = sound;
            // BulletManager adds the bullet's position to this box's bounds, so the box is
            // relative to the bullet and spans -radius to radius.
            this.cb = new BoxCollider.CollisionBox(-radius, radius);
        }

        public void Set(Vector3 startPosition, Vector3 endPosition)
        {
            this.startPosition = startPosition;
            this.endPosition = endPosition;
        }
    }
}
