/*
 * Shows a full-screen still image while a level screen loads, handing the level to the base
 * loading screen and drawing only the image. The texture and the viewport-sized target rectangle
 * are both set in LoadContent, so Draw relies on LoadContent having run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.GameState;

namespace Nonsentience
{
    public class CustomLoadingScreen : LoadingScreen
    {
        private Texture2D loadingTexture = null;
        private string loadingTextureName;
        private Rectangle destinationRectangle;

        #region Constructors

        public CustomLoadingScreen(ScreenManager screenManager, LevelScreen screenToLoad, string loadingTextureName)
            : base(screenManager, @"Fonts\Tahoma", new Screen[] { screenToLoad })
        {
            this.loadingTextureName = loadingTextureName;
        }

        #endregion

        #region Methods

        public override void LoadContent()
        {
            base.LoadContent();
            // A null or empty name falls back to the default background texture, so the screen
            // always has something to draw.
            if (string.IsNullOrEmpty(loadingTextureName))
            {
                loadingTexture = Content.Load<Texture2D>(@"Textures\death_bg");
            }
            else
            {
                loadingTexture = Content.Load<Texture2D>(loadingTextureName);
            }
            destinationRectangle = new Rectangle(0, 0,
                Device.Viewport.Width,
                Device.Viewport.Height);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            if (loadingTexture != null)
            {
                loadingTexture.Dispose();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Blending is off, so the image is drawn opaque over whatever was beneath, and
            // SaveState restores the device state after End.
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            ScreenManager.SpriteBatch.Draw(loadingTexture,
                destinationRectangle, Color.White);
            ScreenManager.SpriteBatch.End();
        }

        #endregion
    }
}
