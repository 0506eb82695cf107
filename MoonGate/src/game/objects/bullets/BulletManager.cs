/*
 * Keeps all live bullets in one static list. AddBullet takes a pooled bullet for a definition and
 * plays its sound, unless the sound is None. Update advances each bullet, and once its time
 * reaches removeTime, it applies damage and returns the bullet to the pool. Draw queues the live
 * bullets for rendering. Damage is dealt only at expiry: every asset of every player whose box
 * overlaps the bullet's box gets a DAMAGE command.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MoonGate.system.audio;
using MoonGate.system.resources;
using MoonGate.system.Utils;

namespace Moongate.game.objects.bullets
{
    internal class BulletManager
    {
        private static readonly List<Bullet> bullets = new List<Bullet>();
        private static MoonGate.system.GameModel gm;
        /// <summary>
        /// Scratch boxes refilled for each test, so no box is allocated per asset.
        /// </summary>
        private static readonly BoxCollider.CollisionBox targetBox = new BoxCollider.CollisionBox(0,0);
        private static readonly BoxCollider.CollisionBox bulletBox = new BoxCollider.CollisionBox(0, 0);
        public static void AddBullet(BulletDefinition bd)
        {
            bullets.Add(MGResources.pool.GetBul(bd));
            if (bd.sound != SoundTrack.None)
            {
                MoonGate.system.audio.GameSound.Play(bd.sound);
            }
        }

        private static void CalculateDamage(Bullet b)
        {
            bulletBox.min = b.position + b.cb.min;
            bulletBox.max = b.position + b.cb.max;
            for (int i = 0; i < MoonGate.game.CMDGateway.players.Count;i++ )
            foreach (KeyValuePair<int, GameObject> go in MoonGate.game.CMDGateway.players[i].Assets)
            {

                // Mines use a 2-unit cube around their position. Other assets use their model's
                // collision box. TryGetValue sets gm to null on a miss, so assets with no model or
                // no box are skipped.
                if (go.Value.Gid == "MINE")
                {
                    targetBox.min = go.Value.Pos - Vector3.One;
                    targetBox.max = go.Value.Pos + Vector3.One;
                }else
                {
                    MoonGate.system.RenderManager.models.TryGetValue(go.Value.Gid, out gm);
                    if (gm == null || gm.CollisionBox == null)
                    {
                        continue;
                    }
                    targetBox.min = go.Value.Pos + gm.CollisionBox.min;
                    targetBox.max = go.Value.Pos + gm.CollisionBox.max;
                }
                if (targetBox.BoxIntersect(bulletBox))
                {
                    MoonGate.game.CMDGateway.AddCommand(MGResources.pool.GetComm(MoonGate.game.CommandType.DAMAGE, b.ID, go.Value.Id, b.damage));
                }
            }
        }

        public static void Update(GameTime time)
        {
            // Walking backwards lets RemoveAt drop a finished bullet without skipping the next
            // one.
            for (int i = bullets.Count - 1; i >= 0; i--)
            {
                bullets[i].Update(time);
                if (bullets[i].time >= bullets[i].removeTime)
                {
                    // Damage is worked out before the bullet goes back to the pool, while its
                    // position and damage still belong to this shot.
                    CalculateDamage(bullets[i]);
                    MGResources.pool.Add(bullets[i].btype, bullets[i]);
                    bullets.RemoveAt(i);
                }
            }
        }

        public static void Draw()
        {
            for (int i = 0; i < bullets.Count; i++)
            {
                MoonGate.system.RenderManager.AddToRender(bullets[i]);
            }
        }
    }
}
