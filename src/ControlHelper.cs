using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using XEngine.Framework.GameState;

namespace Nonsentience
{
    /// <summary>
    /// Provides helper methods to check for various forms of keyboard/game pad input.
    /// </summary>
    public static class ControlHelper
    {
        /// <summary>
        /// Stick deflection above 0.75 (on a 0 to 1 scale) counts as running.
        /// </summary>
        const float runThreshold = .75f;

        /// <summary>
        /// Returns true if a new target should be selected by the current player and overridden with the new target
        /// </summary>
        public static bool NewTarget(out Directions direction)
        {
            // Each check fires only on the frame a key goes down, so holding it selects one
            // target, not one per frame.
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Tab))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.Tab))
                {
                    if (InputState.CurrentKeyboardState.IsKeyDown(Keys.LeftShift) ||
                        InputState.CurrentKeyboardState.IsKeyDown(Keys.RightShift))
                    {
                        direction = Directions.Left;
                    }
                    else
                    {
                        direction = Directions.Right;
                    }
                    return true;
                }
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.LeftShoulder))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.LeftShoulder))
                {
                    direction = Directions.Left;
                    return true;
                }
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.RightShoulder))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.RightShoulder))
                {
                    direction = Directions.Right;
                    return true;
                }
            }
            direction = Directions.Up;
            return false;
        }

        /// <summary>
        /// Returns true if the enter key is pressed or the player presses the X button on the controller
        /// to interact with an object
        /// </summary>
        public static bool Action()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Enter))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.Enter))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.X))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.X))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the space bar or the A button are pressed
        /// </summary>
        public static bool Crouch()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Space))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.Space))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.A))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.A))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the space bar or the A button are released
        /// </summary>
        public static bool Jump()
        {
            if (InputState.CurrentKeyboardState.IsKeyUp(Keys.Space))
            {
                if (InputState.LastKeyboardState.IsKeyDown(Keys.Space))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonUp(Buttons.A))
            {
                if (InputState.LastGamePadState.IsButtonDown(Buttons.A))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Allows us to get the move angle if we can.
        /// </summary>
        /// <param name="moveAngle"></param>
        /// <returns></returns>
        public static bool UpdateMoveAngle(ref float moveAngle)
        {
            // D is checked before A, so holding both moves right.
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.D))
            {
                if (InputState.CurrentKeyboardState.IsKeyDown(Keys.W))
                    moveAngle = MathHelper.PiOver4;
                else if (InputState.CurrentKeyboardState.IsKeyDown(Keys.S))
                    moveAngle = -MathHelper.PiOver4;
                else
                    moveAngle = 0;

                return true;
            }

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.A))
            {
                if (InputState.CurrentKeyboardState.IsKeyDown(Keys.W))
                    moveAngle = 3 * MathHelper.PiOver4;
                else if (InputState.CurrentKeyboardState.IsKeyDown(Keys.S))
                    moveAngle = -3 * MathHelper.PiOver4;
                else
                    moveAngle = MathHelper.Pi;
                return true;
            }

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.W))
            {
                moveAngle = MathHelper.PiOver2;
                return true;
            }

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.S))
            {
                moveAngle = -MathHelper.PiOver2;
                return true;
            }

            // Keyboard input takes priority; the stick is read only when no movement key is down.
            if (InputState.CurrentGamePadState.ThumbSticks.Left.Length() > 0)
            {
                Vector2 ts = InputState.CurrentGamePadState.ThumbSticks.Left;
                // Atan alone covers only -Pi/2 to Pi/2, so Pi is added for left-leaning sticks;
                // e.g. (-1, 1) gives -Pi/4 + Pi = 3Pi/4. With X exactly 0 the division gives plus
                // or minus infinity, which Atan maps to plus or minus Pi/2.
                moveAngle = (float)Math.Atan(ts.Y / ts.X);

                if (ts.X < 0)
                    moveAngle += MathHelper.Pi;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets whether the player is running or not
        /// </summary>
        /// <returns>True if running</returns>
        public static bool Run()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.LeftShift))
                return true;

            if (InputState.CurrentGamePadState.ThumbSticks.Left.Length() > runThreshold)
                return true;

            return false;
        }

        /// <summary>
        /// returns the direction that we need to rotate the camera
        /// </summary>
        /// <returns>a vector representing the amount that the camera needs to rotate in the X and Y directions</returns>
        public static Vector2 CameraRevolve()
        {
            // The X component is positive for left, so the stick's X is negated to match the arrow
            // keys; keyboard and stick add up.
            Vector2 cameraRevolution = Vector2.Zero;

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Left))
                cameraRevolution += Vector2.UnitX;

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Right))
                cameraRevolution -= Vector2.UnitX;

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Up))
                cameraRevolution += Vector2.UnitY;

            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Down))
                cameraRevolution -= Vector2.UnitY;

            cameraRevolution += new Vector2(-InputState.CurrentGamePadState.ThumbSticks.Right.X,
                                             InputState.CurrentGamePadState.ThumbSticks.Right.Y);

            return cameraRevolution;
        }

        /// <summary>
        /// Returns true if player has pressed input to reset the camera.
        /// </summary>
        public static bool ResetCamera()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Home))
                return true;

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.RightStick))
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if the player uses his ability
        /// </summary>
        public static bool Ability()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.L))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.L))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.B))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.B))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the player detaches his hand
        /// </summary>
        public static bool DetachHand()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.H))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.H))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.Y))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.Y))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns if the player wants to toggle control
        /// </summary>
        /// <returns></returns>
        public static bool SwitchControl()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.H))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.H))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.Y))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.Y))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns if the pause key is pressed or the player presses the start button on the controller
        /// </summary>
        public static bool PauseGame()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.Escape))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.Escape))
                    return true;
            }

            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.Start))
            {
                if (InputState.LastGamePadState.IsButtonUp(Buttons.Start))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if cancel target input from user.
        /// </summary>
        public static bool CancelTarget()
        {
            if (InputState.CurrentKeyboardState.IsKeyDown(Keys.OemTilde))
            {
                if (InputState.LastKeyboardState.IsKeyUp(Keys.OemTilde))
                    return true;
            }

            // Both shoulders held counts as cancel; it is true on every frame they are held, and
            // the single-shoulder presses in NewTarget can also fire on the same frame.
            if (InputState.CurrentGamePadState.IsButtonDown(Buttons.LeftShoulder))
            {
                if (InputState.CurrentGamePadState.IsButtonDown(Buttons.RightShoulder))
                    return true;
            }

            return false;
        }
    }
}
