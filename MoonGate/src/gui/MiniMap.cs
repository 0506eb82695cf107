/*
 * Draws a bottom-left minimap and turns clicks on it into camera moves, and Init must run first to
 * set the world-to-pixel ratio, the camera and the textures. Draw maps the world X and Z of the
 * camera, the assets of the player at CMDGateway.hpref and that player's objects of interest onto
 * pixels around a centre 75 pixels from the left and bottom edges, and Clicked inverts that
 * mapping.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MoonGate.system.resources;
using MoonGate.components;
using MoonGate.game;

using Moongate.game.objects;

namespace MoonGate.gui
{
    class MiniMap
    {
        private float ratio = 0.0f;
        private Texture2D map, mmap_enemy, mmap_friendly, mmap_camera;
        private Rectangle rec = new Rectangle(0, 0, 180, 180);
        private Vector2 screenSize;
        private Vector2 drawPos = new Vector2();
        private IRTSCamera camcom;
        private Vector2[] cameraFPoints = new Vector2[4];

        private GameObject go = null;
        public MiniMap(Vector2 size)
        {
            this.screenSize = size;
        }

        public void Init(Vector2 tsize, IRTSCamera _camcom)
        {

            // World units per minimap pixel; a tsize.X of 3000 gives 3000 / 150 * 2 = 40.
            this.ratio = tsize.X / 150.0f * 2.0f;
            this.camcom = _camcom;
            map = MGResources.CreateTexture("textures/gui/radar");
            mmap_enemy = MGResources.CreateTexture("textures/gui/mmap_enemy", Color.Red, 4, 4);
            mmap_friendly = MGResources.CreateTexture("textures/gui/mmap_friendly", Color.WhiteSmoke, 4, 4);
            mmap_camera = MGResources.CreateTexture("textures/gui/mmap_camera", Color.CornflowerBlue, 2, 2);
        }

        public bool Clicked(int x, int y)
        {
            // Only points strictly inside the 150-pixel square at the screen's bottom-left move
            // the camera; any other point returns false.
            if (x > 0 && x < 150 && y <  screenSize.Y && y > screenSize.Y - 150)
            {
                Vector3 newPos = camcom.getCameraPosition;
                newPos.X = (x - 75) * ratio;
                // Screen y runs downward, so with ratio 40 a click 100 pixels above the bottom
                // gives Z = (100 - 75) * 40 * -1 = -1000.
                newPos.Z = ((screenSize.Y - y) - 75) * ratio * -1;
                camcom.setCameraPosition = newPos;
                return true;
            }
            return false;
        } 
        
        public void Draw(SpriteBatch batch)
        {
            drawPos.X = 0;
            drawPos.Y = screenSize.Y - 180;
            batch.Draw(map, drawPos, rec, Color.White);
            // This inverts the click mapping: a camera Z of -1000 at ratio 40 lands 25 pixels
            // above the centre row.
            drawPos.X = 75 + camcom.getCameraPosition.X / ratio;
            drawPos.Y = screenSize.Y - 75 + camcom.getCameraPosition.Z / ratio;

            batch.Draw(mmap_camera, drawPos, new Color(0, 0, 0, 128));

            foreach (KeyValuePair<int, GameObject> asset in CMDGateway.players[CMDGateway.hpref].Assets)
            {
                drawPos.X = 75 + asset.Value.Pos.X / ratio;
                drawPos.Y = screenSize.Y - 75 + asset.Value.Pos.Z / ratio;
                batch.Draw(mmap_friendly, drawPos, Color.White);

            }

            for(int i = 0; i <CMDGateway.players[CMDGateway.hpref].objectsOfInterest.Count;i++)
            {
                // Looks up the asset behind each object of interest in its owning player's Assets;
                // a missing key leaves go null, so nothing is drawn for it.
                CMDGateway.players[CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].player].Assets.TryGetValue(CMDGateway.players[CMDGateway.hpref].objectsOfInterest[i].assetKey, out go);
                if (go != null)
                {
                    drawPos.X = 73 + go.Pos.X / ratio;
                    drawPos.Y = screenSize.Y - 77 + go.Pos.Z / ratio;
                    batch.Draw(mmap_enemy, drawPos, Color.White);
                }

            }
        }


    }
}
