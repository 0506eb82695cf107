using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Moongate.game.maps;

namespace MoonGate.system
{
    public class IOManager
    {
        public IOManager()
        {

        }

        // The name of the folder the game will find or create within the game storage device.
        // If a storage device has already been selected, the guide will not be shown.
        const string storageName = "MoonGateStorage";
        /// <summary>
        /// The device is static and shared, so Init must run before any method that uses a storage
        /// container.
        /// </summary>
        static StorageDevice device;
        static bool GameSaveRequested = false;
        static IAsyncResult result;

        [System.Serializable]
        public struct SerialEnviro
        {
            public string gid;
            public Vector3 position;
            public Vector3 rotation;
        }

        [System.Serializable]
        public struct JaggedColor
        {
            public Color[][] colors;
        }

        // Used to save heightmaps data
        [System.Serializable]
        public struct JaggedByte
        {
            public byte[][] hcosts;
        }

        public static void Init()
        {
            // This loop blocks the calling thread until the player picks a connected storage
            // device. If the pick is cancelled or the device is disconnected, it asks again.
            while (true)
            {
                // If no one is currently selecting a storage device,
                // we can request it ourselves.
                if (!Guide.IsVisible && !GameSaveRequested)
                {
                    GameSaveRequested = true;
                    // The selector is requested only once, and while the guide is not showing, so
                    // a second request is never started on top of the first.
                    result = Guide.BeginShowStorageDeviceSelector(Settings.pIndex, null, null);
                }

                // When the guide finishes, see if we selected a storage device.
                if (GameSaveRequested && result.IsCompleted)
                {
                    device = Guide.EndShowStorageDeviceSelector(result);

                    // A cancelled pick gives no device. Without a connected one the selector is
                    // shown again.
                    if (device != null && device.IsConnected)
                        break;
                    GameSaveRequested = false;
                }
            }
        }

        // Returns true if the file exists, or false if there is no file
        // with this name
        public static bool FileExists(string name, bool storage)
        {
            if (storage)
            {
                // When storage is true, the name is taken relative to the storage container.
                // Otherwise it is used as a normal file path.
                StorageContainer container = device.OpenContainer(storageName);
                name = Path.Combine(container.Path, name);
                container.Dispose();
            }
            // The container is already disposed at this point. Only the built path is used for the
            // check.
            return File.Exists(name);
        }

        // Methods corresponding to the common data files
        public static void SaveFile(string name, ref Color[][] array)
        {
            // The jagged array is wrapped in a struct so XmlSerializer has one root type to write.
            JaggedColor jc = new JaggedColor();
            jc.colors = array;

            // Open a stream to the file, and create a serializer
            FileStream stream = File.Open(name, FileMode.Create);
            // FileMode.Create truncates any existing file of the same name.
            XmlSerializer serializer = new XmlSerializer(typeof(JaggedColor));

            // Serialize the data to the file, and close the stream.
            serializer.Serialize(stream, jc);
            // If Serialize throws, the stream is left open.
            stream.Close();
        }

        // Methods corresponding to the heightmaps files
        public static void SaveFile(string name, ref byte[][] array)
        {
            // Heightmap cost data is kept inside the storage container, unlike the color, map and
            // model files, which use plain paths.
            JaggedByte jb = new JaggedByte();
            jb.hcosts = array;

            // Open a storage container.
            StorageContainer container = device.OpenContainer(storageName);

            // Get the path of the save game.
            string filename = Path.Combine(container.Path, name);

            // Open the file.
            FileStream stream = File.Open(filename, FileMode.Create);

            // Create the XML serializer.
            XmlSerializer serializer = new XmlSerializer(typeof(JaggedByte));

            // Serialize the data to the file, and then close the stream.
            serializer.Serialize(stream, jb);
            stream.Close();

            // Dispose the container.
            container.Dispose();
        }

        public static void SaveFile(string name, MapDefinition map)
        {
            // Open a stream to the file, and create a serializer
            FileStream stream = File.Open(name, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(MapDefinition));

            // Serialize the data to the file, and close the stream.
            serializer.Serialize(stream, map);
            stream.Close();
        }

        public static void SaveFile(string name, GameModels game)
        {
            // Open a stream to the file, and create a serializer
            FileStream stream = File.Open(name, FileMode.Create);
            XmlSerializer serializer = new XmlSerializer(typeof(GameModels));

            // Serialize the data to the file, and close the stream.
            serializer.Serialize(stream, game);
            stream.Close();
        }

        // Methods corresponding to the heightmaps files
        public static void LoadFile(string name, ref byte[][] array)
        {
            // Open a storage container; it is disposed on every path out.
            using (StorageContainer container = device.OpenContainer(storageName))
            {
                // Get the path of the save game.
                string filename = Path.Combine(container.Path, name);

                // If the file is missing, the method returns and leaves the caller's array as it was.
                if (!File.Exists(filename))
                {
                    return;
                }

                // Open the file; it is closed even when the data can't be read.
                using (FileStream stream = File.Open(filename, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    // Create the XML serializer.
                    XmlSerializer serializer = new XmlSerializer(typeof(JaggedByte));

                    // Deserialize the data from the file.
                    JaggedByte jb = (JaggedByte)serializer.Deserialize(stream);
                    // The caller's reference is replaced with the newly read array, not filled in place.
                    array = jb.hcosts;
                }
            }
        }

        // Methods corresponding to the common data files
        public static void LoadFile(string name, ref Color[][] array)
        {
            // If the file is missing, the array is left as it was, so callers must be ready for an
            // array that was never loaded.
            if (!File.Exists(name))
            {
                return;
            }

            // Open the file, allowing for reading; it is closed even when the data can't be read
            using (FileStream stream = File.Open(name, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(JaggedColor));

                // Read the data
                JaggedColor jc = (JaggedColor)serializer.Deserialize(stream);
                array = jc.colors;
            }
        }

        public static void LoadFile(string name, ref MapDefinition map)
        {
            // If the file is missing, map is left as it was.
            if (!File.Exists(name))
            {
                return;
            }

            // Open the file, allowing for reading; it is closed even when the data can't be read
            using (FileStream stream = File.Open(name, FileMode.OpenOrCreate, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MapDefinition));

                // Read the data
                map = (MapDefinition)serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// If the file is missing, game is left as it was.
        /// </summary>
        public static void LoadFile(string name, ref GameModels game)
        {
            if (!File.Exists(name))
            {
                return;
            }

            // Open the file, allowing for reading; it is closed even when the data can't be read
            using (FileStream stream = File.Open(name, FileMode.OpenOrCreate, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameModels));

                // Read the data
                game = (GameModels)serializer.Deserialize(stream);
            }
        }

        public static void DeleteFile(string name)
        {
            // Delete that file
            if (File.Exists(name))
                File.Delete(name);
        }
    }
}
