using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XEngine.Framework.Graphics;

namespace Nonsentience
{
    /// <summary>
    /// Used to camera the game world from a third person location.
    /// </summary>
    public class PlayerCamera : ThirdPersonCamera
    {
        public static readonly string SceneName = "camera";
        public static readonly string FocusSceneName = "cameraFocus";

        #region Constants
        /// <summary>
        /// Spring constants for the damped springs in Update; the locked values make the camera
        /// follow more tightly while targeting.
        /// </summary>
        const float stiffness = 50f;
        const float lockedStiffness = 200f;
        const float focusStiffness = 100f;
        const float focusLockedStiffness = 500f;
        const float damping = 30f;
        const float revolveSpeed = 2f;
        #endregion

        #region Private Data Members
        /// <summary>
        /// The character that camera is following.
        /// </summary>
        Character targetCharacter;
        /// <summary>
        /// An object used to determine the "focus" of the scene - where camera
        /// offsets to for orientation.
        /// </summary>
        ObjectX focus = new ObjectX();
        #endregion

        /// <summary>
        /// The camera looks at the focus object registered under FocusSceneName and revolves at
        /// most 60 degrees.
        /// </summary>
        public PlayerCamera()
        {
            TargetName = FocusSceneName;
            MaximumRevolveAngle = MathHelper.ToRadians(60);
            IsCollisionEnabled = true;
        }

        /// <summary>
        /// Add this camera component back to a given scene.
        /// </summary>
        public void AddToScene(Scene scene, Character targetCharacter)
        {
            // Registers both the camera and its focus object; the focus must be in the scene for
            // the TargetName lookup to find it.
            scene.AddObject(SceneName, null, this);
            scene.AddObject(FocusSceneName, null, focus);
            this.targetCharacter = targetCharacter;
        }

        public override void LoadContent(Microsoft.Xna.Framework.Graphics.GraphicsDevice device, ContentManager content)
        {
            base.LoadContent(device, content);
            // The transform is rebuilt first so CameraOffset is rotated by the character's current
            // facing, not a stale one.
            targetCharacter.SetTransformationMatrix();
            Position = targetCharacter.Position +
                Vector3.TransformNormal(targetCharacter.CameraOffset, targetCharacter.Transformation);
        }

        public void resetCameraPosition()
        {
            targetCharacter.SetTransformationMatrix();
            Position = targetCharacter.Position +
                Vector3.TransformNormal(targetCharacter.CameraOffset, targetCharacter.Transformation);

        }

        /// <summary>
        /// Update the state of the camera.
        /// </summary>
        /// <param name="gameTime">The time used for this update.</param>
        /// <param name="device">The Graphics Device.</param>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {


            // determine the focus stiffness
            float springStiffness = targetCharacter.IsTargeting ?
                focusLockedStiffness : focusStiffness;

            // calculate focus spring force
            Vector3 stretch = focus.Position - GetDesiredFocusPosition();
            // Damped spring: force = -k * stretch - c * velocity; e.g. with k 100, stretch 1 and
            // velocity 0 the focus is pulled back by 100.
            Vector3 force = -springStiffness * stretch - damping * focus.Velocity;

            // apply acceleration
            focus.Velocity += force * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // determine the stiffness
            springStiffness = targetCharacter.IsTargeting ?
                lockedStiffness : stiffness;
            // if we are not locked on a target, and not moving, give camera no stiffness
            if (!targetCharacter.IsTargeting && !targetCharacter.IsMoving)
                springStiffness = 0f;

            // calculate spring force
            stretch = Position - GetDesiredPosition();
            force = -springStiffness * stretch - damping * Velocity;

            // apply acceleration
            Velocity += force * (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The base update runs last so it moves the camera with the velocity computed above.
            base.Update(gameTime, device);
        }

        /// <summary>
        /// Position of camera's look to target.
        /// </summary>
        Vector3 GetDesiredFocusPosition()
        {
            // While targeting, the focus sits midway between the character's focus point and the
            // target, keeping both in view.
            if (targetCharacter.IsTargeting)
                return (targetCharacter.Position + targetCharacter.CameraFocusOffset +
                       targetCharacter.TargetPosition) / 2;
            else
                return (targetCharacter.Position + targetCharacter.CameraFocusOffset);

        }

        /// <summary>
        /// Position that camera is set to.
        /// </summary>
        Vector3 GetDesiredPosition()
        {
            // determine the source position.
            Vector3 pos = Vector3.TransformNormal(
                targetCharacter.CameraOffset,
                targetCharacter.Transformation);
            return targetCharacter.Position + pos;
        }

        /// <summary>
        /// Handles input used by player.
        /// </summary>
        public void HandleInput(Character targetCharacter)
        {
            // On a change of controlled character the camera and focus snap to the new desired
            // spots instead of springing across the level.
            if (targetCharacter != this.targetCharacter)
            {
                this.targetCharacter = targetCharacter;
                Scale = new Vector3(targetCharacter.CameraScale);
                Position = GetDesiredPosition();
                focus.Position = GetDesiredFocusPosition();
            }

            Vector2 cameraRevolve = Vector2.Zero;
            // Manual orbiting is ignored while locked on a target.
            if (!targetCharacter.IsTargeting)
                cameraRevolve = ControlHelper.CameraRevolve();

            Revolve(cameraRevolve * revolveSpeed);
        }
    }
}
