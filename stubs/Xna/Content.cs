// Stand-in for the XNA Framework 3.1 content manager. Assets are read from the blank placeholders
// under the root folder: a texture from NAME.png (its size from the PNG header), a font from
// NAME.spritefont (its size), anything else from NAME.xml through XmlSerializer. A missing file
// fails the load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            string key = typeof(T).FullName + ":" + assetName;
            object asset;
            if (!loaded.TryGetValue(key, out asset))
            {
                string path = Path.Combine(RootDirectory, assetName.Replace('\\', '/'));
                if (typeof(T) == typeof(Texture2D))
                {
                    byte[] header = new byte[24];
                    using (FileStream stream = File.OpenRead(path + ".png"))
                        stream.Read(header, 0, header.Length);
                    asset = new Texture2D(assetName, BigEndian(header, 16), BigEndian(header, 20));
                }
                else if (typeof(T) == typeof(SpriteFont))
                {
                    XmlDocument description = new XmlDocument();
                    description.Load(path + ".spritefont");
                    asset = new SpriteFont(float.Parse(description.SelectSingleNode("//Size").InnerText,
                        System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    using (FileStream stream = File.OpenRead(path + ".xml"))
                        asset = new XmlSerializer(typeof(T)).Deserialize(stream);
                }
                loaded[key] = asset;
            }
            return (T)asset;
        }

        public void Unload()
        {
            loaded.Clear();
        }

        static int BigEndian(byte[] bytes, int offset)
        {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
