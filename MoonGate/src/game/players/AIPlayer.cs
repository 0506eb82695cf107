/*
 * Computer player logic. On each UpdateAI it first ages per-asset cooldowns, which are held as
 * paired entries in two queues. It then orders each asset that is off cooldown and within 50 units
 * of a visible object to attack that object, and puts the asset on a 5-second cooldown.
 * RemoveAsset withdraws the asset's sight area before deleting it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MoonGate.game;
using Moongate.game.objects;
using MoonGate.system.resources;
using MoonGate.system;



namespace Moongate.game.players
{
    class AIPlayer : Player
    {
    	/// <summary>
    	/// keys and values are parallel: the n-th key goes with the n-th remaining seconds. They
    	/// must always be enqueued and dequeued together.
    	/// </summary>
    	Queue<int> keys = new Queue<int>(200);
		Queue<float> values = new Queue<float>(200);
        public AIPlayer(int id, string name, bool local_player, Color color,Vector2 dimension, Vector2 rdimension)
            : base(id, name, local_player, color, dimension, rdimension)
        {
        }
        public void UpdateAI(GameTime time)
        {
			int count = keys.Count;
	    	int i;
	    	int key;
	    	float value;
			// Cycles each entry once, lowering its time and re-queueing it only while above zero.
			// A 5 s entry survives 50 frames of 0.1 s.
			for(i=0;i<count;i++){
				key = keys.Dequeue();
				value = values.Dequeue();
				value-=(float)time.ElapsedGameTime.TotalSeconds;
				if(value>0f){
					keys.Enqueue(key);
					values.Enqueue(value);
				}
			}
   			GameObject target;
    		if (objectsOfInterest.Count > 0)
            {
                foreach (VisibleObject vObj in objectsOfInterest) {
                		CMDGateway.players[vObj.player].Assets.TryGetValue(vObj.assetKey,out target);
                    	if (target == null) continue;
						foreach (KeyValuePair<int, GameObject> asset in assets)
						{
							// An asset ordered earlier in this call is already in keys, so only
							// the first in-range visible object, in objectsOfInterest order, gets
							// it.
							if(keys.Contains(asset.Key))continue;
							if (Vector3.Distance(asset.Value.Pos, target.Pos) < 50)
							{
								CMDGateway.AddCommand(MGResources.pool.GetComm(CommandType.ATTACK, asset.Value.Id, target.Id));
								keys.Enqueue(asset.Key);
								values.Enqueue(5);
							}
						}
                }
            }
        }

        /// <summary>
        /// Calls SetLocalLOS with false for the asset's XZ position and LOS range before removing
        /// it. It returns false for an unknown id.
        /// </summary>
        public override bool RemoveAsset(int id)
        {
            if (assets.ContainsKey(id)) {
                GameObject asset;
                assets.TryGetValue(id, out asset);
                SetLocalLOS(new Vector2(asset.Pos.X, asset.Pos.Z), asset.LOS, false);
                assets.Remove(id);
                return true;
            }
            else return false;
        }

    }
}
