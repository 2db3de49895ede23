// Stand-in for the engine's render passes: plain objects in Scene.RenderPasses holding their
// settings. Nothing is rendered.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Graphics.RenderPasses;

namespace XEngine.Framework.Graphics.RenderPasses
{
    public abstract class RenderPass
    {
        public virtual void LoadContent(GraphicsDevice device, ContentManager content) { }
        public virtual void UnloadContent() { }
    }

    public class SceneRenderPass : RenderPass { }

    public class RippleRenderPass : RenderPass
    {
        public float Amplitude { get; set; }
    }
}

namespace XEngine.Framework.Graphics.Lighting
{
    public class ShadowRenderPass : RenderPass
    {
        public float ShadowBias { get; set; }
    }

    public class SoftShadowRenderPass : RenderPass
    {
        public Point Resolution { get; set; }
        public float Softness { get; set; }
    }
}

namespace XEngine.Framework.Graphics.Shaders
{
    public class GlowRenderPass : RenderPass
    {
        public float GlowIntensity { get; set; }
    }
}
