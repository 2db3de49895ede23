// Stand-in for the XNA Framework 3.1 graphics device, textures, fonts and sprite batch. Nothing is
// rendered: the sprite batch records each texture (by asset name) and string it draws, with its
// position, and Present prints that list as one line when it differs from the last one printed.
using System;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum DepthFormat { Depth24Stencil8 }
    public enum ShaderProfile { PS_2_0, VS_2_0 }
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred }
    public enum SaveStateMode { SaveState }
    public enum SpriteEffects { None }

    public struct Viewport
    {
        public Viewport(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width;
        public int Height;
    }

    /// <summary>
    /// Shader model 3.0 for both shader kinds, so the settings file alone picks the detail level.
    /// </summary>
    public class GraphicsDeviceCapabilities
    {
        public Version PixelShaderVersion { get { return new Version(3, 0); } }
        public Version VertexShaderVersion { get { return new Version(3, 0); } }
    }

    public class GraphicsDevice
    {
        readonly List<string> frameItems = new List<string>();
        string lastPrinted;
        int frame;

        public GraphicsDevice()
        {
            Viewport = new Viewport(800, 600);
            GraphicsDeviceCapabilities = new GraphicsDeviceCapabilities();
        }

        public Viewport Viewport { get; set; }
        public GraphicsDeviceCapabilities GraphicsDeviceCapabilities { get; private set; }

        public void Clear(Color color) { }

        internal void Record(string item)
        {
            frameItems.Add(item);
        }

        /// <summary>
        /// Ends a frame: prints what was drawn when it differs from the last frame printed.
        /// </summary>
        internal void Present()
        {
            frame++;
            string line = string.Join(" | ", frameItems);
            frameItems.Clear();
            if (line != lastPrinted)
            {
                Console.WriteLine("frame {0}: {1}", frame, line);
                lastPrinted = line;
            }
        }
    }

    public class Texture2D : IDisposable
    {
        internal Texture2D(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Dispose() { }
    }

    /// <summary>
    /// A font of the size its description gives: each character is half the size wide and each
    /// line the size high.
    /// </summary>
    public class SpriteFont
    {
        internal SpriteFont(float size)
        {
            LineSpacing = (int)Math.Ceiling(size);
        }

        public int LineSpacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * LineSpacing / 2f, lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch
    {
        readonly GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            RecordTexture(texture, position.X, position.Y);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            RecordTexture(texture, destinationRectangle.X, destinationRectangle.Y);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            RecordTexture(texture, position.X, position.Y);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            device.Record(string.Format("\"{0}\" {1}", text.Replace("\n", "\\n"), Place(position.X, position.Y)));
        }

        void RecordTexture(Texture2D texture, float x, float y)
        {
            device.Record(texture.Name + " " + Place(x, y));
        }

        static string Place(float x, float y)
        {
            return string.Format("({0},{1})", (int)Math.Round(x), (int)Math.Round(y));
        }
    }
}
