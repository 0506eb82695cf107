using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Moongate.game.objects;

namespace Moongate.game.players
{
    /// <summary>
    /// The human player: its assets plus the units it has selected.
    /// </summary>
    class HPlayer : Player
    {
        public readonly List<GameObject> selectedUnits = new List<GameObject>();

        public HPlayer(int id, string name, bool local_player, Color color, Vector2 dimension, Vector2 rdimension)
            : base(id, name, local_player, color, dimension, rdimension)
        {
        }

        /// <summary>How many units are selected.</summary>
        public int NumOfSelectedUnits
        {
            get { return selectedUnits.Count; }
        }

        /// <summary>clear empties the selection first; a non-null go joins it.</summary>
        public void SetSelected(GameObject go, bool clear)
        {
            if (clear)
            {
                foreach (GameObject s in selectedUnits)
                    s.Selected = false;
                selectedUnits.Clear();
            }
            if (go != null && !go.Selected)
            {
                go.Selected = true;
                selectedUnits.Add(go);
            }
        }

        public override bool RemoveAsset(int id)
        {
            GameObject asset;
            if (!assets.TryGetValue(id, out asset))
                return false;
            // Its sight is taken away while its position and LOS can still be read.
            SetLocalLOS(new Vector2(asset.Pos.X, asset.Pos.Z), asset.LOS, false);
            assets.Remove(id);
            asset.Selected = false;
            selectedUnits.Remove(asset);
            return true;
        }
    }
}
