/*
 * Defines the contract a terrain component offers. It answers height, normal and collision queries
 * at a position, and finds where a ray meets the terrain. It supports editor operations that
 * paint, reshape, add or remove environment objects. It also exposes a quad-tree node array, its
 * size and position, and drawing and saving. GetHeightAt has two overloads, one taking a 3D
 * position and one a 2D position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


using Moongate.game.objects;
using MoonGate.game.objects;


namespace MoonGate.components
{
    public interface IDynamicTerrain
    {       
        bool Collision(Vector3 objPosition,float heightBuffer);
        /// <summary>
        /// Perform a pick on the terrain, with picking depth
        /// </summary>
        Vector3 PickTerrain(Ray ray);        

        float GetHeightAt(Vector3 objPosition);
        float GetHeightAt(Vector2 objPosition);

        Vector3 getMyPosition { get; }
        Vector3 GetNormalAt(Vector3 objPosition);
        Vector2 getTerrainSize();
        Vector2 getRenderedTerrainSizeR();
        void BuildTerrain();
        void AddEnviroObject(int index, EnviroObject env);
        void TerrainPaint(int index,int brushSize, byte texNum, Ray ray);
        void TerrainMorph(int index, byte mode, Ray ray);
        qNode[] GetQTree();
        void RemoveEnviroObject(int index, Ray ray, bool notifyEditor);

        void Draw();
        void SaveEnvironment();

    }
}
