/*
 * Caches textures, fonts, effects and models by name in static dictionaries, so each name is
 * loaded or created once and later calls get the same instance. Init must run before any Create
 * call, since loading goes through the stored ContentManager and built textures need the stored
 * graphics device. Dispose releases the cached textures and effects, empties every cache and
 * unloads the content manager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace MoonGate.system.resources
{
    static class MGResources
    {
        private static ContentManager content;
        private static GraphicsDeviceManager graphics;

        private static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>(10);
        private static Dictionary<string, Effect> effects = new Dictionary<string, Effect>(20);
        private static Dictionary<string, Model> models = new Dictionary<string, Model>(30);

        public static ResourcePool pool;

        public static void Init(ContentManager Content,  GraphicsDeviceManager _graphics)
        {
            // This is set before anything is loaded, so the names passed to the Create methods are
            // looked up relative to Content.
            Content.RootDirectory = "Content";
            graphics = _graphics;
            content = Content;
            pool = new ResourcePool();
        }

        public static Texture2D CreateTexture(string fileName)
        {
            // A name that is already cached skips loading; if Load throws, nothing is added under
            // that name.
            if (!textures.ContainsKey(fileName))
            {
                textures.Add(fileName, content.Load<Texture2D>(fileName));

            }
            return textures[fileName];
        }

        /// <summary>
        /// Builds a solid-colour texture of width by height pixels. Here fileName is only the cache
        /// key, and if it is already cached by any overload, the colour and size given here are
        /// ignored.
        /// </summary>
        public static Texture2D CreateTexture(string fileName, Color color, int width, int height)
        {
            if (!textures.ContainsKey(fileName))
            {
                Color[] pixels = new Color[width * height];
                for (int i = 0; i < width; i++)
                    for (int j = 0; j < height; j++)
                        pixels[i + j * width] = color;

                Texture2D tex = new Texture2D(graphics.GraphicsDevice, width, height, 0, TextureUsage.None, SurfaceFormat.Color);
                tex.SetData<Color>(pixels);
                textures.Add(fileName, tex);

            }
            return textures[fileName];
        }

        /// <summary>
        /// Creates a texture with no pixel data set here; the same cache-key rule applies as in the
        /// other overloads.
        /// </summary>
        public static Texture2D CreateTexture(string fileName, int width, int height, int numLevels, TextureUsage usage, SurfaceFormat surfaceFormat)
        {
            if (!textures.ContainsKey(fileName))
            {
                Texture2D tex = new Texture2D(graphics.GraphicsDevice, width, height, numLevels, usage, surfaceFormat);
         
                textures.Add(fileName, tex);
            }
            return textures[fileName];
        }

        public static Effect CreateEffect(string fileName)
        {
            if (!effects.ContainsKey(fileName))
            {
                effects.Add(fileName, content.Load<Effect>(fileName));

            }
            return effects[fileName];
        }

        public static SpriteFont CreateFont(string fileName)
        {
            if (!fonts.ContainsKey(fileName))
            {
                fonts.Add(fileName, content.Load<SpriteFont>(fileName));

            }
            return fonts[fileName];
        }

        public static Model CreateModel(string fileName)
        {
            if (!models.ContainsKey(fileName))
            {
                models.Add(fileName, content.Load<Model>(fileName));

            }
            return models[fileName];
        }

        /// <summary>
        /// Textures and effects are disposed before their caches are cleared, while models and
        /// fonts are only dropped from the cache.
        /// </summary>
        public static void Dispose()
        {
            var textureEntries = textures.GetEnumerator();
            var effectEntries = effects.GetEnumerator();
            while (textureEntries.MoveNext())
                textureEntries.Current.Value.Dispose();
            textures.Clear();
            while (effectEntries.MoveNext())
                effectEntries.Current.Value.Dispose();
            effects.Clear();
            models.Clear();
            fonts.Clear();
            // The content manager lets go of what it loaded too, so it loads anew.
            content.Unload();
        }
    }
}
