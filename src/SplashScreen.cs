/*
 * Shows one full-screen texture, faded by the screen's transition alpha, for a fixed time and then
 * exits. The constructor sets one-second fade-in and fade-out times. LoadContent loads the named
 * texture, and UnloadContent disposes it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.GameState;

namespace Nonsentience
{
    public class SplashScreen : Screen
    {
        private Texture2D texture;
        private readonly string textureName;
        private readonly TimeSpan time;
        /// <summary>
        /// Counts every Update, from the first frame on, including the fade-in.
        /// </summary>
        private TimeSpan elapsedTime = TimeSpan.Zero;

        public SplashScreen(string textureName, TimeSpan time)
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);
            this.textureName = textureName;
            this.time = time;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            texture = Content.Load<Texture2D>(textureName);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            // The check skips disposal when LoadContent never loaded the texture.
            if (texture != null)
                texture.Dispose();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            elapsedTime += gameTime.ElapsedGameTime;
            // The comparison is strict, so a 4 s screen exits on the first Update after 4 s have
            // passed and then fades out over the one-second off transition.
            if (elapsedTime > time)
                ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            // The texture is drawn at the top-left corner with white tint, and TransitionAlpha as
            // the alpha component.
            ScreenManager.SpriteBatch.Draw(texture, Vector2.Zero, new Color(255, 255, 255, TransitionAlpha));
            ScreenManager.SpriteBatch.End();
        }
    }
}
