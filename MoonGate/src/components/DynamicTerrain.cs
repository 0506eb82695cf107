/*
 * Turns a grayscale heightmap texture into a drawable terrain and answers height, normal,
 * collision and picking queries against it. LoadContent reads the textures and the heightmap,
 * which fixes the sample grid and the world units per sample. BuildTerrain must run after it,
 * because it uses those values to fill the normal grid, the pathfinder's passability map in
 * CMDGateway.pathMap, the coarse picking boxes and the quad-tree of patches. The quad-tree is a
 * flat array in which node k has children 4k+1 to 4k+4, and only leaves carry vertex and index
 * buffers. Draw walks it against the camera frustum, while the morph, paint and environment-object
 * methods walk the same array and write their edits back into the shared height, normal and paint
 * grids.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Diagnostics;
using BoxCollider;
using MoonGate.game;
using MoonGate.game.objects;
using MoonGate.system;
using MoonGate.system.resources;
using MoonGate.editor;

namespace MoonGate.components
{
    // Class for dynamic terrain, with a quad-tree used for frustum culling, and algorithms for terrain collision
    // detection
    public class DynamicTerrain : DrawableGameComponent, IDynamicTerrain
    {
        // game instance
        private MoonGateGame game;

        // Used as patches for a quad-tree full of drawable terrain
        private VertexMultitextured[] myVertices;

        // Dimensions of heightmap
        public int myHeight, myWidth;

        // World units per heightmap sample
        private int newHeightR;
        /// <summary>
        /// LoadHeightData sets both values to 512 divided by the sample count, using integer
        /// division, so a 256-sample map gives 2 and a 300-sample map gives 1. Most conversions
        /// between world units and grid indices below divide or multiply by them.
        /// </summary>
        private int newWidthR;
        
        // actual stored heightmap
        public float[,] myHeightData;

        // Normals data
        public Vector3[,] myNormalData;

        // Heightmap asset
        private string myHeightAsset;

        // Base position
        private Vector3 basePosition;

        // Terrain shader
        private Effect shader;

        // Color texture assets
        private string[] myColorAssets;

        // BumpMap assets
        private string[] myBumpMapAssets;

        // Heightmap texture
        private Texture2D myHeightMap;

        // Texture batch
        private Texture2D[] myTextures;
        // BumpMap batch
        private Texture2D[] bumpMaps;

        // Font object
        private SpriteFont font;

        // Drawing sprites
        private SpriteBatch spriteBatch;

        // Position of drawn light
        private Vector3 myLightPosition;
        /// <summary>
        /// Within this class the value reaches the shader only in LoadContent, so it has to be set
        /// before content is loaded to take effect.
        /// </summary>
        public Vector3 LightPosition
        {
            get
            {
                return myLightPosition;
            }
            set
            {
                myLightPosition = value;
            }
        }
        
        // Mesh transforms
        public Vector3 myPosition, myScale;
        public Quaternion myRotation;
        private Matrix world;

        // Base position
        public Vector3 Position
        {
            get
            {
                return basePosition;
            }
            // Only LoadContent reads this value, when it derives myPosition, so a change made
            // after loading does not move the terrain.
            set
            {
                basePosition = value;
            }
        }

        // Get absolute position
        public Vector3 getMyPosition
        {
            // Returns the mesh position that LoadContent derives, which is the base position
            // shifted back by half the sample counts in X and Z, not the base position itself.
            get
            {
                return myPosition;
            }
        }

        // Bounding boxes
        private BoundingBox[] terrainBoundingBoxes;
        
        // Terrain quad-tree
        private qNode[] qTree;

        // Color map that is saved
        private Color[][] savePaint;
        
        // Vertex declaration
        private VertexDeclaration vdec;

        // Shader file name
        private string myShader;

        // Size of a quadtree patch
        private int pSize = Settings.terrainPatchSize;

        // Collision stuff
        CollisionBox cb = new CollisionBox(0, 0);
        /// <summary>
        /// Supplies the frustum for culling in TraverseTree and the matrices and eye position for
        /// Draw; both use it without a null check.
        /// </summary>
        private IRTSCamera camcom = null;

        // Wireframe flag
        public static bool renderWire = false;

        // Constructor
        public DynamicTerrain(MoonGateGame game, IRTSCamera camcom, string[] textureAssets,
            string[] bumpAssets, string heightAsset, string shaderAsset)
            : base(game)
        {
            this.game = game;
            // Registering as IDynamicTerrain lets other components reach this instance through
            // game.Services, even before its content is loaded.
            game.Services.AddService(typeof(IDynamicTerrain), this);
            myShader = shaderAsset;
            myHeightAsset = heightAsset;

            // The asset name arrays are copied element by element, so later changes to the
            // caller's arrays do not reach this component.
            myColorAssets = new String[textureAssets.Length];
            for (int i = 0; i < textureAssets.Length; i++)
                myColorAssets[i] = textureAssets[i];

            myBumpMapAssets = new String[bumpAssets.Length];
            for (int i = 0; i < bumpAssets.Length; i++)
                myBumpMapAssets[i] = bumpAssets[i];

            // Unit scale, identity rotation and a zero position make the world matrix built below
            // an identity matrix.
            myPosition = Vector3.Zero;
            myScale = Vector3.One;
            myRotation = new Quaternion(0, 0, 0, 1);
            
            world = Matrix.CreateScale(myScale)
                * Matrix.CreateFromQuaternion(myRotation)
                * Matrix.CreateTranslation(myPosition);

            this.camcom = camcom;
        }

        // Get terrain dimensions
        public Vector2 getTerrainSize()
        {
            // These are counts of heightmap samples, not world units; multiplying by
            // getRenderedTerrainSizeR gives the world extent.
            return new Vector2(myWidth, myHeight);
        }

        // Get render terrain dimensions
        public Vector2 getRenderedTerrainSizeR()
        {
            // Returns the world units per sample in X and Z, which is (2, 2) for a 256-sample map.
            return new Vector2(newWidthR, newHeightR);
        }
        
        // Get quad-tree
        public qNode[] GetQTree()
        {
            // Returns the live array, so callers share the nodes that BuildTerrain created; it is
            // null until BuildTerrain has run.
            return qTree;
        }

        // Picking of terrain being used by terrain painter
        public Vector3 PickTerrain(Ray ray)
        {
            // Works in two passes. The coarse boxes from BuildTerrain select a region, then every
            // one-unit cell of that region is tested as a unit cube set at the interpolated
            // height. Boxes are scanned in array order and cells by increasing X, then Z, and the
            // first cube hit is returned, which need not be the one nearest the ray origin.
            Vector3 closePoint = Vector3.Zero;
            
            for (int i = 0; i < terrainBoundingBoxes.Length; i++)
            {
                if (ray.Intersects(terrainBoundingBoxes[i]).HasValue)
                {
                    int minx = (int)terrainBoundingBoxes[i].Min.X;
                    int minz = (int)terrainBoundingBoxes[i].Min.Z;
                    int maxx = (int)terrainBoundingBoxes[i].Max.X;
                    int maxz = (int)terrainBoundingBoxes[i].Max.Z;

                    for (int x = minx; x < maxx; x++)
                    {
                        for (int z = minz; z < maxz; z++)
                        {
                            closePoint.X = x;
                            closePoint.Y = GetHeightAt(new Vector2(x, z));
                            closePoint.Z = z;
                            
                            BoundingBox bb;
                            bb.Min = closePoint;
                            bb.Max = closePoint + Vector3.One;
                            if (ray.Intersects(bb).HasValue)
                            {
                                return closePoint;
                            }
                        }
                    }
                }
            }
            // The point (-9999, -9999, -9999) means nothing was hit; TerrainMorph and TerrainPaint
            // test X > -9999 before using the result.
            return new Vector3(-9999, -9999, -9999);
        }

        // Simple collision detection on height levels
        public bool Collision(Vector3 objPosition, float heightBuffer)
        {
            // Uses a single grid sample with no interpolation, and compares it against an
            // integer-truncated foot height.
            bool col = false;

            int x, y;
            // The cast binds to objPosition.X alone, so the division is integer and truncates
            // toward zero. With 2 units per sample and 256 samples, X = -7 gives -3 + 128 = 125.
            x = (int)objPosition.X / newWidthR + myWidth/2;
            y = (int)objPosition.Z / newHeightR + myHeight / 2;
            int height = (int)(objPosition.Y - heightBuffer);

            // Positions outside the grid report no collision rather than throwing.
            if (y >= 0 && x >= 0 && y < myWidth && x < myHeight)
            {
                // The stored height is scaled by the world units per sample and lifted by the mesh
                // Y. For example, a sample of 10, with 2 units per sample and a mesh Y of 0,
                // collides with anything whose Y minus heightBuffer truncates to below 20.
                if (height < myPosition.Y + myHeightData[y, x] * newWidthR)
                    col = true;
            }

            return col;
        }

        // Get correct height at given position, interpolates between
        public float GetHeightAt(Vector2 objPosition)
        {
            // The Vector2's Y component is taken as the world Z coordinate.
            return GetHeightAt(new Vector3(objPosition.X, 0, objPosition.Y));
        }
        /// <summary>
        /// Finds the grid cell under the point, splits it along a diagonal into two triangles and
        /// interpolates linearly within the triangle that contains the point.
        /// </summary>
        public float GetHeightAt(Vector3 worldPosition)
        {
            // Calc position
            float LeftRightPositionOf = (worldPosition.X / newWidthR) + myWidth / 2;
            // This is the fractional grid column. With 2 units per sample and 256 samples, X = 11
            // gives 5.5 + 128 = 133.5, so Left is 133, Right is 134 and Percent_Right is 0.5.
            int Left = (int)LeftRightPositionOf;
            int Right = Left + 1;
            // Past the last column both step back one, so the last cell is blended toward its
            // own far edge. The Left/Top values are not clamped below, so a position outside the
            // map throws.
            if (!(Right <= myHeightData.GetUpperBound(0))) { Left--; Right--; }

            // Calc percent
            float Percent_Right = (LeftRightPositionOf - Left) / (Right - Left);

            // Calc position
            float TopBottomPositionOf = (worldPosition.Z / newHeightR) + myHeight / 2;
            // Z is handled the same way and selects the first index of myHeightData: Z = 13 gives
            // 134.5, so Top is 134, Bottom is 135 and Percent_Bottom is 0.5.
            int Top = (int)TopBottomPositionOf;
            int Bottom = Top + 1;
            if (!(Bottom <= myHeightData.GetUpperBound(1))) { Top--; Bottom--; }

            // Calc percent
            float Percent_Bottom = (TopBottomPositionOf - Top) / (Bottom - Top);

            // Get vals
            float TopLeft = myHeightData[Top, Left];
            float BottomLeft = myHeightData[Bottom, Left];
            float TopRight = myHeightData[Top, Right];
            float BottomRight = myHeightData[Bottom, Right];

            // Interpolate
            bool Use_Top_Triangle = (Percent_Right + Percent_Bottom) < 1f;
            float answer;
            // The diagonal runs from TopRight to BottomLeft. Below it the plane is built from
            // TopLeft, and above it from BottomRight. With both fractions at 0.5 the sum is
            // exactly 1, so the BottomRight branch gives BottomRight + 0.5(TopRight - BottomRight)
            // + 0.5(BottomLeft - BottomRight), which is the mean of the two diagonal corners that
            // both triangles share.
            if (Use_Top_Triangle)
            {
                answer = TopLeft;
                answer += Percent_Bottom * (BottomLeft - TopLeft);
                answer += Percent_Right * (TopRight - TopLeft);

            }
            else
            {
                answer = BottomRight;
                answer += (1f - Percent_Bottom) * (TopRight - BottomRight);
                answer += (1f - Percent_Right) * (BottomLeft - BottomRight);
            }
            // After LoadHeightData the grid heights lie in 0..30, so with 2 units per sample the
            // returned height spans 0..60 above the mesh Y.
            return (answer * newHeightR) + myPosition.Y;
        }

        // Generate normals
        public Vector3 GetNormalAt(Vector3 worldPosition)
        {
            // Integer division truncates the grid index, while xDist and yDist keep the fraction
            // of the cell for bilinear blending of the four surrounding stored normals.
            int x = (int)worldPosition.X / newWidthR + myWidth / 2;
            int y = (int)worldPosition.Z / newHeightR + myHeight / 2;

            float xDist = (worldPosition.X / newWidthR + myWidth / 2) % 1;
            float yDist = (worldPosition.Z / newHeightR + myHeight / 2) % 1;

            // A position outside the grid returns the same -9999 point that PickTerrain uses when
            // nothing is hit.
            if (x < 0 || y < 0 || x >= myWidth || y >= myHeight)
                return new Vector3(-9999, -9999, -9999);

            // In the last column or row the cell is moved two samples back so that x + 1 and y + 1
            // stay inside the grid; the blend fractions are not adjusted for this shift.
            if (!(x + 1 < myWidth)) x -= 2;
            if (!(y + 1 < myHeight)) y -= 2;

            // myNormalData is indexed as [column from X, row from Z], the layout that BuildTerrain
            // and TerrainMorph write.
            Vector3 n1 = Vector3.Lerp(myNormalData[x, y], myNormalData[x + 1, y], xDist);
            Vector3 n2 = Vector3.Lerp(myNormalData[x, y + 1], myNormalData[x + 1, y + 1], xDist);

            Vector3 n = Vector3.Lerp(n1, n2, yDist);
            // The stored normals are unnormalized cross products, so the blended result is
            // normalized only here.
            n = Vector3.Normalize(n);

            return n;
        }

        // Load content
        protected override void LoadContent()
        {
            // Create VertexDeclaration
            vdec = new VertexDeclaration(GraphicsDevice, VertexMultitextured.VertexElements);

            // Create spritebatch
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The font is used only for the elevation readout in Draw.
            font = MGResources.CreateFont("fonts/Font");

            shader = MGResources.CreateEffect(myShader);

            // Create main color textures
            myTextures = new Texture2D[myColorAssets.Length];
            for (int i = 0; i < myColorAssets.Length; i++)
                myTextures[i] = MGResources.CreateTexture(myColorAssets[i]);

            // Create bump-map textures
            bumpMaps = new Texture2D[myBumpMapAssets.Length];
            for (int i = 0; i < myBumpMapAssets.Length; i++)
                bumpMaps[i] = MGResources.CreateTexture(myBumpMapAssets[i]);

            // Each binding is guarded by a parameter lookup, so a parameter the shader lacks is
            // skipped. When LayerMap0..3 or BumpMap0..3 do exist, the texture arrays must hold at
            // least four entries.
            if (shader.Parameters["LightPosition"] != null)
                shader.Parameters["LightPosition"].SetValue(myLightPosition);

            // Bind all texture layers
            if (shader.Parameters["LayerMap0"] != null)
                shader.Parameters["LayerMap0"].SetValue(myTextures[0]);
            if (shader.Parameters["LayerMap1"] != null)
                shader.Parameters["LayerMap1"].SetValue(myTextures[1]);
            if (shader.Parameters["LayerMap2"] != null)
                shader.Parameters["LayerMap2"].SetValue(myTextures[2]);
            if (shader.Parameters["LayerMap3"] != null)
                shader.Parameters["LayerMap3"].SetValue(myTextures[3]);

            if (shader.Parameters["tileSizeMod"] != null)
                shader.Parameters["tileSizeMod"].SetValue(1f);

            // Bind all bumpmap layers
            if (shader.Parameters["BumpMap0"] != null)
                shader.Parameters["BumpMap0"].SetValue(bumpMaps[0]);
            if (shader.Parameters["BumpMap1"] != null)
                shader.Parameters["BumpMap1"].SetValue(bumpMaps[1]);
            if (shader.Parameters["BumpMap2"] != null)
                shader.Parameters["BumpMap2"].SetValue(bumpMaps[2]);
            if (shader.Parameters["BumpMap3"] != null)
                shader.Parameters["BumpMap3"].SetValue(bumpMaps[3]);

            // Load heightmap and extract data from it
            myHeightMap = MGResources.CreateTexture(myHeightAsset);
            // LoadHeightData sets myWidth, myHeight and the units-per-sample values, which the
            // mesh position below and all of BuildTerrain depend on. For a 256-sample map at base
            // (0, 5, 0), myPosition becomes (-128, 5, -128).
            LoadHeightData();

            // Set mesh position
            myPosition = new Vector3(basePosition.X - myWidth / 2, basePosition.Y, basePosition.Z - myHeight / 2);

            base.LoadContent();
        }
        

        // Simple check if terrain exists, used when computing the height cost
        private bool ExistsTerrain(int x, int y)
        {
            // x and y are world X and Z. The bounds are strict on both sides, so in a 512-unit
            // world only -256 < x < 256 counts and the map's low edge at -256 is itself excluded.
            if (x > -(myWidth * newWidthR) / 2 && y > -(myHeight * newHeightR) / 2 &&
                x < myWidth * newWidthR / 2 && y < myHeight * newHeightR / 2)
                return true;
            else
                return false;
        }

        // Build terrain, build qtree, compute normals, cost maps, etc.
        public void BuildTerrain()
        {
            int x, y, divisionx, divisiony;
            // Each build stage is timed with a Stopwatch and its time printed to the console.
            Stopwatch st = Stopwatch.StartNew();

            // The paint grid has one extra row and column because BuildPatch reads one sample past
            // each patch end, up to index myWidth. LoadFile fills it from the same path that
            // SaveEnvironment writes, so painted layers survive a rebuild.
            savePaint = new Color[myWidth + 1][];
            for (int i = 0; i < myWidth + 1; i++)
            {
                savePaint[i] = new Color[myHeight + 1];
            }
            IOManager.LoadFile(Settings.pathTerrainColor, ref savePaint);
            st.Stop();
            Console.WriteLine("teren - load color vals from hdd : {0}", st.Elapsed);

            st = Stopwatch.StartNew();
            // Save normals
            myNormalData = new Vector3[myWidth, myHeight];
            // Calc normals
            for (int i = 0; i < myWidth * newWidthR; i++)
            {
                for (int j = 0; j < myHeight * newHeightR; j++)
                {
                    // The loop visits every world unit from 0 to the world size, shifted by half
                    // the world so that the centre of the grid sits at world 0.
                    int worldX = i - myWidth * newWidthR / 2;
                    int worldZ = j - myHeight * newHeightR / 2;
                    float heightUp = GetHeightAt(new Vector2(worldX, worldZ));
                    // Integer division truncates toward zero, so with more than one unit per
                    // sample several world units map to the same grid cell, and the last one
                    // written keeps its normal.
                    int normx = worldX / newWidthR + myWidth / 2;
                    int normy = worldZ / newHeightR + myHeight / 2;

                    Vector3 currentPos = new Vector3(worldX, heightUp, worldZ);
                    // newPos1 and newPos2 are the points one unit along X and along Z; when the
                    // bounds test fails, the point stays equal to currentPos.
                    Vector3 newPos1 = currentPos;
                    if (newPos1.X + 1 < myWidth)
                    {
                        newPos1.X++;
                        newPos1.Y = GetHeightAt(newPos1);
                    }
                    Vector3 newPos2 = currentPos;
                    if (newPos2.Z + 1 < myHeight)
                    {
                        newPos2.Z++;
                        newPos2.Y = GetHeightAt(newPos2);
                    }

                    // With a = currentPos - newPos2 = (0, h - h2, -1) and b = currentPos - newPos1
                    // = (-1, h - h1, 0), the cross product is (h - h1, 1, h - h2). Flat ground
                    // therefore gives (0, 1, 0), and the vector is stored without normalizing.
                    myNormalData[normx, normy] = Vector3.Cross(currentPos - newPos2, currentPos - newPos1);
                    

                }
            }
            st.Stop(); 
            Console.WriteLine("teren - compute normals : {0}", st.Elapsed);

            st = Stopwatch.StartNew();
            // divisionx is the number of world units per pathfinder cell, giving about
            // Settings.aStarDivision cells per side. For example, 512 / 64 = 8 units per cell when
            // the setting is 64.
            divisionx = (myWidth * newWidthR) / Settings.aStarDivision;
            divisiony = (myHeight * newHeightR) / Settings.aStarDivision;

            CMDGateway.pathMap = new byte[(myWidth * newWidthR) / divisionx][];
            for (int i = 0; i < (myWidth * newWidthR) / divisionx; i++)
            {
                CMDGateway.pathMap[i] = new byte[(myHeight * newHeightR) / divisiony];
            }

            // Reset path map
            for (int i = 0; i < (myWidth * newWidthR) / divisionx; i++)
            {
                // Every cell starts at 1; the height-cost pass below only ever lowers cells to 0.
                for (int j = 0; j < (myHeight * newHeightR) / divisiony; j++)
                    CMDGateway.pathMap[i][j] = 1;
            }

            // Compute height cost for the pathfinder
            for (int i = 0; i < myWidth * newWidthR; i += divisionx)
            {
                for (int j = 0; j < myHeight * newHeightR; j += divisiony)
                {
                    // Grid steps start at the world's low corner, half the world size below 0.
                    x = i - myWidth * newWidthR / 2;
                    y = j - myHeight * newHeightR / 2;

                    // The cost is the mean squared height difference between this cell's sample
                    // point and up to eight neighbours one cell step away, counting only those
                    // that ExistsTerrain accepts.
                    float centreHeight = GetHeightAt(new Vector2(x, y));
                    float meanSquaredDiff = 0;
                    int n = 0;

                    if (ExistsTerrain(x - divisionx, y))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x - divisionx, y)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x - divisionx, y - divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x - divisionx, y - divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x - divisionx, y + divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x - divisionx, y + divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x + divisionx, y))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x + divisionx, y)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x + divisionx, y - divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x + divisionx, y - divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x + divisionx, y + divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x + divisionx, y + divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x, y - divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x, y - divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    if (ExistsTerrain(x, y + divisiony))
                    {
                        float heightDiff = GetHeightAt(new Vector2(x, y + divisiony)) - centreHeight;
                        meanSquaredDiff += heightDiff * heightDiff;
                        n++;
                    }
                    // If no neighbour is accepted, n is 0 and the float division 0/0 gives NaN,
                    // which fails the comparison below, so the cell stays at 1.
                    meanSquaredDiff /= n;

                    // Compute unpathable terrain
                    meanSquaredDiff += 0.1f;
                    // With 0.1 added, a cell is blocked once its mean squared difference reaches
                    // 3.4. Eight neighbours each 2 units off give 4 + 0.1 and block the cell; each
                    // 1.8 off gives 3.24 + 0.1 and leaves it open.
                    if (meanSquaredDiff >= 3.5f)
                    {
                        // Dividing the world-unit loop counters by divisionx and divisiony turns
                        // them back into cell indices.
                        CMDGateway.pathMap[i / divisionx][j / divisiony] = 0;
                    }
                }
            } st.Stop();
            Console.WriteLine("teren - compute height cost : {0}", st.Elapsed);

            // Add a visual debug for visibility map
            if (Settings.renderVisibilityDebug)
            {
                // The debug overlay uses a fixed 32 by 32 grid of columns, each drawn as a red
                // cube from its lowest to its highest sampled height.
                divisionx = (myWidth * newWidthR) / 32;
                divisiony = (myHeight * newHeightR) / 32;

                for (int i = 0; i < myWidth * newWidthR; i += divisionx)
                {
                    for (int j = 0; j < myHeight * newHeightR; j += divisiony)
                    {
                        x = i - myWidth * newWidthR / 2;
                        y = j - myHeight * newHeightR / 2;

                        float minheight = 0;
                        float maxheight = 0;

                        for (int a = x; a < x + divisionx; a++)
                        {
                            for (int b = y; b < y + divisiony; b++)
                            {
                                float h = GetHeightAt(new Vector2(a, b));
                                if (h < minheight)
                                    minheight = h;
                                if (h > maxheight)
                                    maxheight = h;
                            }
                        }

                        LineManager.AddCube(new Vector3(x, minheight, y), new Vector3(x + divisionx, maxheight + 0.05f, y + divisiony), Color.Red);
                    }
                }
            }

            st = Stopwatch.StartNew();
            // Each picking box covers one sixteenth of the world per side. In a 512-unit world
            // every box is 32 units wide, and the loops write 16 by 16 = 256 boxes in order of
            // increasing X, then Z. The array length is divisionx * divisiony, and count is the
            // next slot to write.
            divisionx = (myWidth * newWidthR) / 16;
            divisiony = (myHeight * newHeightR) / 16;
            terrainBoundingBoxes = new BoundingBox[divisionx * divisiony];
            int count = 0;
            for (int i = 0; i < myWidth * newWidthR; i += divisionx)
            {
                for (int j = 0; j < myHeight * newHeightR; j += divisiony)
                {
                    x = i - myWidth * newWidthR / 2;
                    y = j - myHeight * newHeightR / 2;

                    // As in the overlay, min and max start at 0, so each box always reaches height
                    // 0 even when all of its ground lies above or below it.
                    float minheight = 0;
                    float maxheight = 0;

                    for (int a = x; a < x + divisionx; a++)
                    {
                        for (int b = y; b < y + divisiony; b++)
                        {
                            float h = GetHeightAt(new Vector2(a, b));
                            if (h < minheight)
                                minheight = h;
                            if (h > maxheight)
                                maxheight = h;
                        }
                    }

                    // Box X and Z edges are in world units. Each box covers divisionx by divisiony
                    // units, at the heights found by sampling every unit inside it.
                    terrainBoundingBoxes[count] = new BoundingBox(new Vector3(x, minheight, y), new Vector3(x + divisionx, maxheight, y + divisiony));
                    if (Settings.renderMouseDebug) 
                        LineManager.AddCube(new Vector3(x, minheight, y), new Vector3(x + divisionx, maxheight + 0.05f, y + divisiony), Color.Red);

                    count++;
                }
            }
            st.Stop();
            Console.WriteLine("teren - fast terrain click bboxes : {0}", st.Elapsed);

            st = Stopwatch.StartNew();
            // Build QuadTree
            int span = myWidth;
            // nodeCount sums the nodes of every level: the span halves and each level gains four
            // times as many nodes until a span fits one patch. For 256 samples and a patch size of
            // 32, the spans 128, 64 and 32 give 1 + 4 + 16 + 64 = 85 nodes.
            int nodeCount = 1;
            int levelNodes = 1;

            while (span > Settings.terrainPatchSize)
            {
                span /= 2;
                levelNodes *= 4;
                nodeCount += levelNodes;
            }
            qTree = new qNode[nodeCount];
            // Node 0 receives the whole grid, so its box covers the full map.
            BuildQuadTree(0, Vector2.Zero, new Vector2(myWidth, myHeight));
            st.Stop();
            Console.WriteLine("teren - zostavenie quad tree : {0}", st.Elapsed);
        }

        // Terrain morphing
        public void TerrainMorph(int index, byte mode, Ray ray)
        {
            // Descends only into nodes whose box the ray hits. Inner nodes recurse into children
            // 4k+1..4k+4, and each leaf reached runs the whole edit itself.
            if (qTree[index].bb.Intersects(ray) != null)
            {
                if (qTree[index].tp != null)
                {
                    Vector3 basepos = PickTerrain(ray);
                    // size is the brush radius in world units; vertices within this distance of
                    // the picked point are moved.
                    int size = 5;
                    if (basepos.X > -9999)
                    {
                        List<int> nodeFix = new List<int>();
                        Vector3[] corners = new Vector3[4];
                        List<int> fixx = new List<int>();
                        List<int> fixz = new List<int>();
                        // The four corners of the 10 by 10 square around the pick are tested
                        // against this leaf's box. For each corner outside it, the first other
                        // leaf whose box strictly contains that corner is recorded in nodeFix, so
                        // the patches holding the brush's corners are edited as well.
                        corners[0] = basepos;
                        corners[1] = basepos;
                        corners[2] = basepos;
                        corners[3] = basepos;
                        corners[0].X += size;
                        corners[1].X -= size;
                        corners[0].Z += size;
                        corners[1].Z -= size;
                        corners[2].X += size;
                        corners[3].X -= size;
                        corners[2].Z -= size;
                        corners[3].Z += size;
                        for (int i = 0; i < 4; i++)
                        {
                            if (!(corners[i].X > qTree[index].bb.Min.X && corners[i].X < qTree[index].bb.Max.X &&
                            corners[i].Z > qTree[index].bb.Min.Z && corners[i].Z < qTree[index].bb.Max.Z))
                            {
                                for (int c = 0; c < qTree.Length; c++)
                                {
                                    if (index == c)
                                        continue;
                                    if (qTree[c].tp == null)
                                        continue;

                                    if (corners[i].X > qTree[c].bb.Min.X && corners[i].X < qTree[c].bb.Max.X &&
                                        corners[i].Z > qTree[c].bb.Min.Z && corners[i].Z < qTree[c].bb.Max.Z)
                                    {
                                        if (!nodeFix.Contains(c))
                                            nodeFix.Add(c);
                                        break;
                                    }
                                }
                            }
                        }

                        // Do MAIN node
                        for (int i = 0; i < qTree[index].tp.vertices.Length; i++)
                        {
                            Vector3 vertpos = qTree[index].tp.vertices[i].Position;
                            // Vertex positions are already in world space, as the picked point is.
                            float dist = Vector3.Distance(basepos, vertpos);

                            // These are the vertex's grid indices; the world offset is undone with
                            // newWidthR and myWidth on both axes.
                            int xx = (int)(vertpos.X / newWidthR) + myWidth / 2;
                            int yy = (int)(vertpos.Z / newWidthR) + myWidth / 2;

                            if (dist <= size)
                            {
                                // Mode 0 raises and mode 1 lowers; any other mode moves nothing,
                                // but the buffer is still re-uploaded.
                                if (mode == 0)
                                {
                                    // A rendered vertex moves 0.1 and the stored height follows
                                    // it, unscaled by the factor BuildPatch uses, so the copies of
                                    // a vertex on a patch edge move it once.
                                    qTree[index].tp.vertices[i].Position.Y += 0.1f;
                                    myHeightData[yy, xx] = qTree[index].tp.vertices[i].Position.Y / newWidthR;
                                    fixx.Add(xx);
                                    fixz.Add(yy);
                                }
                                else if (mode == 1)
                                {
                                    qTree[index].tp.vertices[i].Position.Y -= 0.1f;
                                    myHeightData[yy, xx] = qTree[index].tp.vertices[i].Position.Y / newWidthR;
                                    fixx.Add(xx);
                                    fixz.Add(yy);
                                }
                            }
                        }

                        // Copies the changed vertex array back into the vertex buffer so that the
                        // edit appears on the next Draw.
                        qTree[index].tp.vb.SetData(qTree[index].tp.vertices);

                        // We are working in other patches!
                        if (nodeFix.Count > 0)
                        {
                            // Each recorded neighbour patch gets the same radius test and step,
                            // followed by its own buffer upload.
                            for (int c = 0; c < nodeFix.Count; c++)
                            {
                                for (int j = 0; j < qTree[nodeFix[c]].tp.vertices.Length; j++)
                                {
                                    Vector3 vertpos = qTree[nodeFix[c]].tp.vertices[j].Position;
                                    float dist = Vector3.Distance(basepos, vertpos);

                                    int xx = (int)(vertpos.X / newWidthR) + myWidth / 2;
                                    int yy = (int)(vertpos.Z / newWidthR) + myWidth / 2;

                                    if (dist <= size)
                                    {
                                        if (mode == 0)
                                        {
                                            qTree[nodeFix[c]].tp.vertices[j].Position.Y += 0.1f;
                                            myHeightData[yy, xx] = qTree[nodeFix[c]].tp.vertices[j].Position.Y / newWidthR;
                                            fixx.Add(xx);
                                            fixz.Add(yy);
                                        }
                                        else if (mode == 1)
                                        {
                                            qTree[nodeFix[c]].tp.vertices[j].Position.Y -= 0.1f;
                                            myHeightData[yy, xx] = qTree[nodeFix[c]].tp.vertices[j].Position.Y / newWidthR;
                                            fixx.Add(xx);
                                            fixz.Add(yy);
                                        }
                                    }
                                }

                                qTree[nodeFix[c]].tp.vb.SetData(qTree[nodeFix[c]].tp.vertices);
                            }
                        }

                        // Recompute normals
                        Vector3 gridPos = new Vector3();
                        Vector3 newPos1 = new Vector3();
                        Vector3 newPos2 = new Vector3();

                        // Each touched sample gets its normal rebuilt from grid-space neighbours
                        // one sample along X and along Z. This is the same cross-product form that
                        // BuildTerrain uses, but in grid units with unscaled heights. fixx and
                        // fixz are paired by position and may contain repeats, which just
                        // recompute the same normal.
                        for (int p = 0; p < fixz.Count; p++)
                        {
                            gridPos.X = fixx[p];
                            gridPos.Y = myHeightData[fixz[p], fixx[p]];
                            gridPos.Z = fixz[p];

                            newPos1.X = gridPos.X + 1;
                            newPos1.Z = gridPos.Z;
                            newPos1.Y = myHeightData[(int)newPos1.Z, (int)newPos1.X];
                            newPos2.X = gridPos.X;
                            newPos2.Z = gridPos.Z + 1;
                            newPos2.Y = myHeightData[(int)newPos2.Z, (int)newPos2.X];

                            myNormalData[fixx[p], fixz[p]] = Vector3.Cross(gridPos - newPos2, gridPos - newPos1);
                        }
                    }
                }
                else
                {
                    TerrainMorph(4 * index + 1, mode, ray);
                    TerrainMorph(4 * index + 2, mode, ray);
                    TerrainMorph(4 * index + 3, mode, ray);
                    TerrainMorph(4 * index + 4, mode, ray);
                }
            }
        }

        // Terrain painting function
        public void TerrainPaint(int index, int brushSize, byte texNum, Ray ray)
        {
            // Walks the tree the same way TerrainMorph does; the edit runs at each leaf whose box
            // the ray hits.
            if (qTree[index].bb.Intersects(ray) != null)
            {
                if (qTree[index].tp != null)
                {
                    Vector3 basepos = PickTerrain(ray);
                    if (basepos.X > -9999)
                    {
                        for (int i = 0; i < qTree[index].tp.vertices.Length; i++)
                        {
                            // The vertex brush is a square reaching brushSize world units each way
                            // from the picked point, with strict edges.
                            if (qTree[index].tp.vertices[i].Position.X > basepos.X - brushSize &&
                                qTree[index].tp.vertices[i].Position.X < basepos.X + brushSize &&
                                qTree[index].tp.vertices[i].Position.Z > basepos.Z - brushSize &&
                                qTree[index].tp.vertices[i].Position.Z < basepos.Z + brushSize)
                            {
                                // texNum values 0..3 set one layer's weight to 1 and the others to
                                // 0; any other value leaves the weights unchanged.
                                if (texNum == 0)
                                    qTree[index].tp.vertices[i].TexWeights = Vector4.UnitX;
                                if (texNum == 1)
                                    qTree[index].tp.vertices[i].TexWeights = Vector4.UnitY;
                                if (texNum == 2)
                                    qTree[index].tp.vertices[i].TexWeights = Vector4.UnitZ;
                                if (texNum == 3)
                                    qTree[index].tp.vertices[i].TexWeights = Vector4.UnitW;
                            }
                        }

                        // Only this leaf's patch is uploaded here; unlike TerrainMorph, there is
                        // no search for neighbouring leaves.
                        qTree[index].tp.vb.SetData(qTree[index].tp.vertices);

                        // The paint grid receives a square brushSize samples on a side, from the
                        // centre minus brushSize/2 up to but not including the centre plus
                        // brushSize/2. For example, brushSize 4 at grid (100, 60) covers columns
                        // 98..101 and rows 58..61. The grid is indexed as [row from Z][column from
                        // X], the layout that BuildPatch reads, and only SaveEnvironment writes it
                        // to disk.
                        int x = (int)basepos.X / newWidthR + myWidth / 2;
                        int y = (int)basepos.Z / newWidthR + myHeight / 2;
                        for (int i = x - brushSize / 2; i < x + brushSize / 2; i++)
                        {
                            for (int j = y - brushSize / 2; j < y + brushSize / 2; j++)
                            {
                                if (texNum == 0)
                                    savePaint[j][i] = new Color(Vector4.UnitX);
                                if (texNum == 1)
                                    savePaint[j][i] = new Color(Vector4.UnitY);
                                if (texNum == 2)
                                    savePaint[j][i] = new Color(Vector4.UnitZ);
                                if (texNum == 3)
                                    savePaint[j][i] = new Color(Vector4.UnitW);
                            }
                        }
                    }
                }
                else
                {
                    TerrainPaint(4 * index + 1, brushSize, texNum, ray);
                    TerrainPaint(4 * index + 2, brushSize, texNum, ray);
                    TerrainPaint(4 * index + 3, brushSize, texNum, ray);
                    TerrainPaint(4 * index + 4, brushSize, texNum, ray);
                }
            }
        }


        // Terrain Save method, writes the painted color data of the heightmap
        public void SaveEnvironment()
        {
            // The file is deleted before saving, so the saved paint grid replaces the earlier one.
            IOManager.DeleteFile(Settings.pathTerrainColor);
            IOManager.SaveFile(Settings.pathTerrainColor, ref savePaint);
        }

        // Add an environment object to a specific position, this is used to rebuild the map from a file
        public void AddEnviroObject(int index, EnviroObject env)
        {
            // The index check guards the reads below, because leaves that do not match also
            // recurse into child indices past the end of the array.
            if(index < qTree.Length)
            { 
                // The bounds are half-open in X and Z, so an object on the shared edge of two
                // patches lands in exactly one of them; positions outside the map are not stored.
                if (qTree[index].tp != null && 
                    env.Pos.X >= qTree[index].bb.Min.X && env.Pos.X < qTree[index].bb.Max.X &&
                    env.Pos.Z >= qTree[index].bb.Min.Z && env.Pos.Z < qTree[index].bb.Max.Z)
                {
                    qTree[index].envObjects.Add(env);
                    // Flag 0 is passed when adding; RemoveEnviroObject passes 1 for the same
                    // position and Gid.
                    Moongate.system.pathfinder.PathFindManager.RegisterPathChange(env.Pos, env.Gid, 0);
                    // return ends only this branch; sibling branches still run, but their boxes do
                    // not contain the point.
                    return;
                }
                else
                {
                    AddEnviroObject(4 * index + 1, env);
                    AddEnviroObject(4 * index + 2, env);
                    AddEnviroObject(4 * index + 3, env);
                    AddEnviroObject(4 * index + 4, env);
                }
            }
        }
        /// <summary>
        /// Walks the nodes whose box the ray hits and, at each leaf, removes every object whose
        /// collision box contains the picked terrain point.
        /// </summary>
        public void RemoveEnviroObject(int index, Ray ray, bool notifyEditor)
        {
            if (ray.Intersects(qTree[index].bb) != null)
            {
                if (index < qTree.Length)
                {
                    if (qTree[index].tp != null)
                    {
                        for (int i = 0; i < qTree[index].envObjects.Count; i++)
                        {
                            // The pick is repeated for each object, although it depends only on
                            // the ray.
                            Vector3 loc = PickTerrain(ray);

                            string gid = qTree[index].envObjects[i].Gid;
                            GameModel gm = null;
                            // Each object's Gid must be a key of RenderManager.models; on a miss,
                            // gm stays null and the next line throws.
                            RenderManager.models.TryGetValue(gid, out gm);
                            // The box half-widths are the model's StarTemplate size, with a
                            // minimum of 3, in X and Z, and 4 in Y. A StarTemplate of (5, 2) gives
                            // a box 10 wide in X, 8 tall and 6 deep in Z. The cb field is reused
                            // for every test.
                            int mx = Math.Max(gm.StarTemplate.X, 3);
                            int my = Math.Max(gm.StarTemplate.Y, 3);

                            cb.min = qTree[index].envObjects[i].Pos - new Vector3(mx, 4, my);
                            cb.max = qTree[index].envObjects[i].Pos + new Vector3(mx, 4, my);

                            if (cb.PointInside(loc))
                            {
                                // When notifyEditor is set, the editor receives the object's Gid
                                // and rotation before the object is removed.
                                if (notifyEditor)
                                {
                                    Editor.PickUpEnviro(gid, qTree[index].envObjects[i].Rot);
                                }

						        // Reports the freed position to the pathfinder with flag 1.
						        Moongate.system.pathfinder.PathFindManager.RegisterPathChange(
                                    qTree[index].envObjects[i].Pos, 
                                    gid, 
                                    1);

                                // i steps back so the element that slides into slot i is tested
                                // too. Two overlapping objects hit by the same ray are both removed.
                                qTree[index].envObjects.RemoveAt(i--);
                            }
                        }
                    }
                    else
                    {
                        RemoveEnviroObject(4 * index + 1, ray, notifyEditor);
                        RemoveEnviroObject(4 * index + 2, ray, notifyEditor);
                        RemoveEnviroObject(4 * index + 3, ray, notifyEditor);
                        RemoveEnviroObject(4 * index + 4, ray, notifyEditor);
                    }
                }
            }
        }

        // Build quad-tree for frustum culling
        private void BuildQuadTree(int level, Vector2 start, Vector2 end)
        {
            // level is a node index in the flat array, not a depth. last is set when this node
            // spans twice the patch size, so its four children become leaves that receive patches
            // and the recursion stops. The map width must therefore be the patch size times a
            // power of two, and at least twice the patch size.
            bool last = false;
            if (end.X - start.X == Settings.terrainPatchSize * 2)
                last = true;

            // Only the root call creates node 0; every call creates the four children of the node
            // it is given.
            if (level == 0)
            {
                qNode node0 = new qNode();
                node0.bb = BuildTerrainBox(start, end);
                qTree[0] = node0;
            }

            float midX = start.X + (end.X - start.X) / 2;
            float midY = start.Y + (end.Y - start.Y) / 2;

            // The children are: 1 at low X and low Y, 2 at high X and high Y, 3 at high X and low
            // Y, and 4 at low X and high Y.
            qNode node1 = new qNode();
            node1.bb = BuildTerrainBox(new Vector2(start.X, start.Y), new Vector2(midX, midY));
            if (last)
            {
                // BuildPatch receives the coordinates swapped, Y before X, with its end one sample
                // further, so adjacent patches share their border row and column of vertices.
                node1.tp = BuildPatch(new Vector2(start.Y, start.X), new Vector2(midY + 1, midX + 1));
            }
            qTree[4 * level + 1] = node1;

            qNode node2 = new qNode();
            node2.bb = BuildTerrainBox(new Vector2(midX, midY), new Vector2(end.X, end.Y));
            if (last)
            {
                node2.tp = BuildPatch(new Vector2(midY, midX), new Vector2(end.Y + 1, end.X + 1));
            }
            qTree[4 * level + 2] = node2;

            qNode node3 = new qNode();
            node3.bb = BuildTerrainBox(new Vector2(midX, start.Y), new Vector2(end.X, midY));
            if (last)
            {
                node3.tp = BuildPatch(new Vector2(start.Y, midX), new Vector2(midY + 1, end.X + 1));
            }
            qTree[4 * level + 3] = node3;

            qNode node4 = new qNode();
            node4.bb = BuildTerrainBox(new Vector2(start.X, midY), new Vector2(midX, end.Y));
            if (last)
            {
                node4.tp = BuildPatch(new Vector2(midY, start.X), new Vector2(end.Y + 1, midX + 1));
            }
            qTree[4 * level + 4] = node4;

            if (last)
                return;

            BuildQuadTree(4 * level + 1, new Vector2(start.X, start.Y), new Vector2(midX, midY));
            BuildQuadTree(4 * level + 2, new Vector2(midX, midY), new Vector2(end.X, end.Y));
            BuildQuadTree(4 * level + 3, new Vector2(midX, start.Y), new Vector2(end.X, midY));
            BuildQuadTree(4 * level + 4, new Vector2(start.X, midY), new Vector2(midX, end.Y));
        }

        // Helper method for building qTree
        private BoundingBox BuildTerrainBox(Vector2 start, Vector2 end)
        {
            // Grid coordinates are turned into world space with the same half-world offset used
            // by the build loops above.
            float startx = start.X * newWidthR - myWidth * newWidthR / 2;
            // Grid coordinates become world units with the same centring used elsewhere; with 256
            // samples at 2 units each, grid 64 maps to 64 * 2 - 256 = -128.
            float starty = start.Y * newHeightR - myHeight * newHeightR / 2;
            float endx = end.X * newWidthR - myWidth * newWidthR / 2;
            float endy = end.Y * newHeightR - myHeight * newHeightR / 2;

            // Heights are sampled at every world unit inside the box; because min and max start at
            // 0, each node box also includes height 0.
            float minheight = 0;
            float maxheight = 0;
            for (float i = startx; i < endx; i += 1)
            {
                for (float j = starty; j < endy; j += 1)
                {
                    float closeTo = GetHeightAt(new Vector2(i, j));
                    if (closeTo < minheight)
                        minheight = closeTo;
                    if (closeTo > maxheight)
                        maxheight = closeTo;
                }
            }


            // The debug cube is lifted 0.05 at the top so that it stays visible over flat ground.
            if (Settings.renderTerrainDebug) LineManager.AddCube(new Vector3(startx, minheight, starty), new Vector3(endx, maxheight + 0.05f, endy), Color.Red);
            return new BoundingBox(new Vector3(startx, minheight, starty), new Vector3(endx, maxheight, endy));
        }

        // Build a terrain patch
        private TerrainPatch BuildPatch(Vector2 startPos, Vector2 endPos)
        {
            // Builds one leaf's vertex and index buffers from the height and paint grids.
            // startPos.X and endPos.X are grid rows (Z) and the Y components are columns (X),
            // because BuildQuadTree passes them swapped.
            TerrainPatch tempPatch = new TerrainPatch();

            // Get size
            int width = (int)(endPos.X - startPos.X);
            int height = (int)(endPos.Y - startPos.Y);
            
            // Put the data into VertexMultitextured array
            myVertices = new VertexMultitextured[width * height];
            // myVertices receives a fresh array on each call and that array becomes this patch's
            // own, so patches never share vertex storage. Vertices are laid out with the row-loop
            // offset fastest: index = (x - startX) + (y - startY) * width.
            for (int x = (int)startPos.X; x < endPos.X; x++)
            {
                for (int y = (int)startPos.Y; y < endPos.Y; y++)
                {
                    // The extra sample past the map's last row or column is clamped to the last
                    // one, so edge patches repeat the final heights.
                    int mody = x;
                    if (mody > myWidth - 1)
                        mody = myWidth - 1;
                    int modx = y;
                    if (modx > myHeight - 1)
                        modx = myHeight - 1;

                    // Heights are scaled by newWidthR and X by newHeightR, then the subtraction
                    // centres the grid: column 0 of a 256-sample map at 2 units lands at world X
                    // -256.
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position = new Vector3(modx, myHeightData[mody, modx], mody) * new Vector3(newHeightR, newWidthR, newWidthR);
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position.X -= myWidth / 2 * newWidthR;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position.Z -= myHeight / 2 * newHeightR;

                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Normal = Vector3.Up;

                    // Texture coordinates advance 1/30 per sample, so each layer's texture repeats
                    // every 30 samples.
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TextureCoordinate.X = x / 30.0f;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TextureCoordinate.Y = y / 30.0f;

                    // The four layer weights come from the paint grid's RGBA channels.
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights = savePaint[x][y].ToVector4();

                    // Texture weights needs to sum up to 1
                    float total = myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.X;
                    total += myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.Y;
                    total += myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.Z;
                    total += myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.W;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.X /= total;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.Y /= total;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.Z /= total;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].TexWeights.W /= total;
                }
            }
            // Create normals
            for (int x = (int)startPos.X; x < endPos.X; x++)
            {
                for (int y = (int)startPos.Y; y < endPos.Y; y++)
                {
                    // Interior vertices use half the height difference of their two neighbours;
                    // the first and last positions use half the one-sided difference with their
                    // own height. vectorX carries one slope with a Z of 1 and vectorY the other
                    // with a Y of 1, and their sum is normalized. Tangents below use neighbour
                    // position differences with the same one-sided ends.
                    Vector3 vectorX, vectorY;

                    // X
                    if (x - startPos.X != 0 && x - startPos.X < width - 1)
                        vectorX = new Vector3((myVertices[(int)(x - startPos.X - 1 + (y - startPos.Y) * width)].Position.Y - myVertices[(int)(x - startPos.X + 1 + (y - startPos.Y) * width)].Position.Y) / 2, 0, 1);
                    else if (x - startPos.X == 0)
                        vectorX = new Vector3((myVertices[(int)(x - startPos.X - 0 + (y - startPos.Y) * width)].Position.Y - myVertices[(int)(x - startPos.X + 1 + (y - startPos.Y) * width)].Position.Y) / 2, 0, 1);
                    else
                        vectorX = new Vector3((myVertices[(int)(x - startPos.X - 1 + (y - startPos.Y) * width)].Position.Y - myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position.Y) / 2, 0, 1);

                    // Y
                    if (y - startPos.Y != 0 && y - startPos.Y < height - 1)
                        vectorY = new Vector3(0, 1, (myVertices[(int)(x - startPos.X + (y - startPos.Y - 1) * width)].Position.Y - myVertices[(int)(x - startPos.X + (y - startPos.Y + 1) * width)].Position.Y) / 2);
                    else if (y - startPos.Y == 0)
                        vectorY = new Vector3(0, 1, (myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position.Y - myVertices[(int)(x - startPos.X + (y - startPos.Y + 1) * width)].Position.Y) / 2);
                    else
                        vectorY = new Vector3(0, 1, (myVertices[(int)(x - startPos.X + (y - startPos.Y - 1) * width)].Position.Y - myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position.Y) / 2);

                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Normal = vectorX + vectorY;
                    myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Normal.Normalize();

                    // Tangents
                    if (x - startPos.X != 0 && x - startPos.X < width - 1)
                        myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Tangent = myVertices[(int)(x - startPos.X - 1 + (y - startPos.Y) * width)].Position - myVertices[(int)(x - startPos.X + 1 + (y - startPos.Y) * width)].Position;
                    else if (x - startPos.X == 0)
                        myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Tangent = myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position - myVertices[(int)(x - startPos.X + 1 + (y - startPos.Y) * width)].Position;
                    else
                        myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Tangent = myVertices[(int)(x - startPos.X - 1 + (y - startPos.Y) * width)].Position - myVertices[(int)(x - startPos.X + (y - startPos.Y) * width)].Position;
                }
            }
            // The patch keeps this array so that TerrainMorph and TerrainPaint can edit it and
            // re-upload it with SetData.
            tempPatch.vertices = myVertices;

            // Create the vertex buffer object
            tempPatch.vb = new VertexBuffer(GraphicsDevice, VertexMultitextured.SizeInBytes * width * height, BufferUsage.WriteOnly);

            // Put the vertex info into the vertex buffer
            tempPatch.vb.SetData(tempPatch.vertices);

            // Each cell gets two triangles, six indices: (x+1, y+1), (x+1, y), (x, y) and (x+1,
            // y+1), (x, y), (x, y+1), with cell slots strided by width - 1. Indices are 16-bit, so
            // a patch's (patchSize + 1) squared vertices must stay within short range; a patch
            // size of 32 gives 1089 vertices and 6144 indices.
            short[] indices = new short[(short)((height - 1) * (width - 1) * 6)];
            for (short x = (short)startPos.X; x < endPos.X - 1; x++)
            {
                for (short y = (short)startPos.Y; y < endPos.Y - 1; y++)
                {
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 0)] = (short)(x - startPos.X + 1 + (y - startPos.Y + 1) * width);
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 1)] = (short)(x - startPos.X + 1 + (y - startPos.Y) * width);
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 2)] = (short)(x - startPos.X + (y - startPos.Y) * width);
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 3)] = (short)(x - startPos.X + 1 + (y - startPos.Y + 1) * width);
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 4)] = (short)(x - startPos.X + (y - startPos.Y) * width);
                    indices[(short)((x - startPos.X + (y - startPos.Y) * (width - 1)) * 6 + 5)] = (short)(x - startPos.X + (y - startPos.Y + 1) * width);
                }
            }
            tempPatch.ib = new IndexBuffer(GraphicsDevice, typeof(short), (width - 1) * (height - 1) * 6, BufferUsage.WriteOnly);
            tempPatch.ib.SetData(indices);

            return tempPatch;
        }
        
        // Extract the heightmap data
        private void LoadHeightData()
        {
            // Min starts at 255 and max at 0, the limits of a color byte, so the first pass finds
            // the real extremes.
            float minimumHeight = 255;
            float maximumHeight = 0;

            myWidth = myHeightMap.Width;
            myHeight = myHeightMap.Height;

            // With integer division, the world size is the sample count times this value, which
            // equals 512 only when the sample count divides 512.
            newWidthR = 512 / myWidth;
            newHeightR = 512 / myHeight;

            Color[] heightMapColors = new Color[myWidth * myHeight];
            myHeightMap.GetData(heightMapColors);

            myHeightData = new float[myWidth, myHeight];
            for (int x = 0; x < myWidth; x++)
                for (int y = 0; y < myHeight; y++)
                {
                    // Only the red channel is used. Pixel (x, y) is read from the row-major index
                    // x + y * width and stored at [x, y], so the first index is the image column.
                    myHeightData[x, y] = heightMapColors[x + y * myWidth].R;
                    if (myHeightData[x, y] < minimumHeight) minimumHeight = myHeightData[x, y];
                    if (myHeightData[x, y] > maximumHeight) maximumHeight = myHeightData[x, y];
                }

            float scale = 30;
            for (int x = 0; x < myWidth; x++)
                for (int y = 0; y < myHeight; y++)
                {
                    // Heights are shifted by min and divided by the range (max - min). A value of
                    // 200 in a 50..250 map becomes 150/200*30 = 22.5, and the lowest point is 0. A
                    // completely flat map makes the range zero and every height becomes NaN.
                    myHeightData[x, y] = (((myHeightData[x, y] - minimumHeight) / (maximumHeight - minimumHeight)) * scale);
                }

            
        }

        // Public draw method
        public void Draw()
        {
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            // WireRender
            if (Settings.renderWire)
                GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
            else
                GraphicsDevice.RenderState.FillMode = FillMode.Solid;

            // Cull counter-clockwise triangles
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            // World, view and projection all come from the camera and are multiplied in that order
            // into wvp. These parameters are read without the null checks used in LoadContent, so
            // the shader must declare wvp, world and EyePosition.
            shader.Parameters["wvp"].SetValue(
                (camcom.getWorld * camcom.getView * camcom.getProjection));


            shader.Parameters["world"].SetValue(
                (camcom.getWorld));
            shader.Parameters["EyePosition"].SetValue(camcom.getCameraPosition);
            
            // SaveStateMode.SaveState restores the device state at End; the traversal in between
            // issues one draw per pass for each visible leaf.
            shader.Begin(SaveStateMode.SaveState);
            TraverseTree(0);
            shader.End();

            Vector3 eye = camcom.getCameraPosition;
            // The elevation readout appears only when it is enabled and the camera is over the
            // terrain, and it is measured at the camera's X and Z.
            if (Settings.renderElev && ExistsTerrain((int)eye.X, (int)eye.Z))
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(font, "Elevation: " + GetHeightAt(new Vector2(eye.X, eye.Z)), new Vector2(10, 40), Color.White);
                spriteBatch.End();
            }
        }

        // Drawing the terrain from the quad-tree
        private void TraverseTree(int index)
        {
            // A node that is fully outside the frustum skips its whole subtree; a node that is
            // partly or fully inside continues.
            if (camcom.getBoundingFrustum.Contains(qTree[index].bb) != ContainmentType.Disjoint)
            {
                if (qTree[index].tp != null)
                {
                    // Draw the terrain patch
                    for (int i = 0; i < shader.CurrentTechnique.Passes.Count; i++)
                    {
                        shader.CurrentTechnique.Passes[i].Begin();
                        // The counts assume every leaf patch has (pSize + 1) squared vertices and
                        // pSize squared cells of two triangles each, which are the sizes
                        // BuildPatch makes from a patch-size span plus its shared border.
                        GraphicsDevice.Vertices[0].SetSource(qTree[index].tp.vb, 0, VertexMultitextured.SizeInBytes);
                        GraphicsDevice.Indices = qTree[index].tp.ib;
                        GraphicsDevice.VertexDeclaration = vdec;
                        GraphicsDevice.DrawIndexedPrimitives
                            (PrimitiveType.TriangleList, 0, 0, ((pSize + 1) * (pSize + 1)), 0, (pSize * pSize) * 2);
                        shader.CurrentTechnique.Passes[i].End();
                    }

                    // Draw the environment objects from patch
                    for (int i = 0; i < qTree[index].envObjects.Count; i++)
                    {
                        // Objects of a visible leaf are queued with RenderManager rather than
                        // drawn here, so they are culled per patch together with the terrain.
                        RenderManager.AddToRender(qTree[index].envObjects[i]);
                    }
                }
                else
                {
                    TraverseTree(4 * index + 1);
                    TraverseTree(4 * index + 2);
                    TraverseTree(4 * index + 3);
                    TraverseTree(4 * index + 4);
                }
            }
        }
    }
}
