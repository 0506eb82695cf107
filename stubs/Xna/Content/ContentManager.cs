// Stand-in for XNA 3.1: reads source files (.png, .spritefont, .fx, .x, other types from .xml), not built .xnb files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        readonly IServiceProvider serviceProvider;
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public string RootDirectory { get; set; } = "";

        internal GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)serviceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        /// <summary>Loads assetName plus the type's extension; each file is read once.</summary>
        public T Load<T>(string assetName)
        {
            string extension = typeof(T) == typeof(Texture2D) ? ".png"
                : typeof(T) == typeof(SpriteFont) ? ".spritefont"
                : typeof(T) == typeof(Effect) ? ".fx"
                : typeof(T) == typeof(Model) ? ".x"
                : ".xml";
            string path = Find(assetName, extension);
            if (path == null)
                throw new FileNotFoundException("Content not found: " + assetName + extension);
            path = Path.GetFullPath(path);
            object asset;
            if (!loaded.TryGetValue(path, out asset))
            {
                asset = Read(typeof(T), path, assetName);
                loaded.Add(path, asset);
            }
            return (T)asset;
        }

        /// <summary>Disposes every asset loaded so far and forgets it, so the next Load reads the file again.</summary>
        public virtual void Unload()
        {
            foreach (object asset in loaded.Values)
                (asset as IDisposable)?.Dispose();
            loaded.Clear();
        }

        object Read(Type type, string path, string assetName)
        {
            if (type == typeof(Texture2D))
                using (var bitmap = new Bitmap(path))
                    return Texture2D.FromBitmap(GraphicsDevice, bitmap);
            if (type == typeof(SpriteFont))
            {
                XDocument font = XDocument.Load(path);
                // This font keeps only its name and size; XNA's SpriteFont holds prebuilt glyph
                // bitmaps and metrics.
                return new SpriteFont(font.Descendants("FontName").First().Value,
                    float.Parse(font.Descendants("Size").First().Value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Effect))
                return EffectReader.Read(GraphicsDevice, File.ReadAllText(path));
            if (type == typeof(Model))
                return new XFileReader(this, Path.GetDirectoryName(assetName)).Read(File.ReadAllText(path));
            using (var stream = File.OpenRead(path))
                return new XmlSerializer(type).Deserialize(stream);
        }

        /// <summary>
        /// The file under RootDirectory (relative to the working directory), each path segment
        /// matched without regard to case as on Windows; null if there is none.
        /// </summary>
        internal string Find(string assetName, string extension)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), RootDirectory);
            foreach (string part in (assetName + extension).Split('/', '\\'))
            {
                if (part == "" || part == ".")
                    continue;
                string next = Path.Combine(path, part);
                if (part != ".." && !File.Exists(next) && !Directory.Exists(next))
                {
                    if (!Directory.Exists(path))
                        return null;
                    next = Directory.GetFileSystemEntries(path)
                        .FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
                    if (next == null)
                        return null;
                }
                path = next;
            }
            return File.Exists(path) ? path : null;
        }
    }
}
