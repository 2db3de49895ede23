// Stand-in for the engine's cameras, lights and effect settings. A camera looks at the object named
// by its TargetName; nothing is rendered.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Design;

namespace XEngine.Framework.Graphics
{
    public class Camera : ObjectX
    {
        [System.Xml.Serialization.XmlIgnore]
        public Vector3 Forward
        {
            get
            {
                Vector3 forward = TargetPosition - AbsolutePosition;
                return forward == Vector3.Zero ? Vector3.Forward : Vector3.Normalize(forward);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Matrix ViewMatrix
        {
            get { return Matrix.CreateLookAt(AbsolutePosition, AbsolutePosition + Forward, Vector3.Up); }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Matrix ProjectionMatrix
        {
            get { return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 4f / 3f, 0.1f, 1000f); }
        }
    }

    /// <summary>
    /// A camera that revolves about the point it looks at, its elevation kept within
    /// MaximumRevolveAngle of the horizontal.
    /// </summary>
    public class ThirdPersonCamera : Camera
    {
        Vector2 revolveRate;

        public float MaximumRevolveAngle { get; set; }

        /// <summary>
        /// Revolves at this rate (radians per second, X about the vertical, Y upward) during the
        /// next update.
        /// </summary>
        public void Revolve(Vector2 rate)
        {
            revolveRate = rate;
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector3 offset = AbsolutePosition - TargetPosition;
            float distance = offset.Length();
            if (revolveRate == Vector2.Zero || distance == 0)
                return;
            float yaw = (float)Math.Atan2(offset.X, offset.Z) + revolveRate.X * seconds;
            float elevation = MathHelper.Clamp((float)Math.Asin(offset.Y / distance) + revolveRate.Y * seconds,
                -MaximumRevolveAngle, MaximumRevolveAngle);
            float across = (float)Math.Cos(elevation) * distance;
            Position = TargetPosition + new Vector3((float)Math.Sin(yaw) * across,
                (float)Math.Sin(elevation) * distance, (float)Math.Cos(yaw) * across);
            revolveRate = Vector2.Zero;
        }
    }

    [XmlSerializable]
    public class DirectionalLight : ObjectX
    {
        public DirectionalLight()
        {
            Intensity = 1f;
        }

        public float Intensity { get; set; }
    }

    public static class EffectManager
    {
        public enum DetailLevels { Low, High }

        public static DetailLevels DetailLevel { get; set; }
    }
}
