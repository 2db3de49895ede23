/*
 * Draws a menu entry as one of two sprites loaded from a resource name with _up and _selected
 * suffixes, swapping between them each update according to whether the menu reports the entry as
 * selected. The offset stored in Position is added to the position the menu passes to Update, so
 * the sprite ends up at the menu position plus the offset. Position and scale are pushed to every
 * sprite field because the current sprite always refers to one of the other two.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.GameState;
using XEngine.Framework.Content;
using Microsoft.Xna.Framework.Content;
using XEngine.Framework.UI;

namespace Nonsentience
{
    class MenuButton : MenuEntry
    {
        private Sprite buttonSprite_up;
        private Sprite buttonSprite_selected;
        private Sprite buttonSprite;

        public Vector2 Position;

        private string buttonModelResource;
        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuButton(string text, MenuScreen screen, string buttonModel)
            : base(text, screen)
        {
            buttonModelResource = buttonModel;
            // With buttonModel "Models\\UI\\exit" the two sprites load "Models\\UI\\exit_up" and
            // "Models\\UI\\exit_selected".
            buttonSprite_up = new Sprite(buttonModelResource + "_up");
            buttonSprite_selected = new Sprite(buttonModelResource + "_selected");
            buttonSprite = buttonSprite_up;
            Position = new Vector2(0, 0);
        }

        /// <summary>
        /// Notifies the owner menu that this entry is currently highlighted.
        /// </summary>
        public override void InvokeHighlighted()
        {
            base.InvokeHighlighted();
        }

        public void setPosition(Vector2 newPosition)
        {
            Position = newPosition;
            buttonSprite_up.Position = newPosition;
            buttonSprite_selected.Position = newPosition;
            buttonSprite.Position = newPosition;
        }

        public void setScale(Vector2 newScale)
        {
            buttonSprite_up.Scale = newScale;
            buttonSprite_selected.Scale = newScale;
            buttonSprite.Scale = newScale;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public override void Update(GameTime gameTime,
            bool isSelected, Vector2 position)
        {
            // The base entry also receives the combined position, so it and the sprites agree on
            // where the entry is.
            base.Update(gameTime, isSelected, position + Position);
            buttonSprite_up.Position = position + Position;
            buttonSprite_selected.Position = position + Position;
            buttonSprite.Position = position + Position;
            
            
            if (isSelected)
            {
                buttonSprite = buttonSprite_selected;
            }
            else
            {
                buttonSprite = buttonSprite_up;
            }

            buttonSprite.Update(gameTime);
        }

        /// <summary>
        /// buttonSprite is not unloaded separately since it always refers to one of the two sprites
        /// unloaded here.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            buttonSprite_up.UnloadContent();
            buttonSprite_selected.UnloadContent();
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            buttonSprite_up.LoadContent(content);
            buttonSprite_selected.LoadContent(content);
        }

        public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            buttonSprite.Draw(gameTime, spriteBatch);
            base.Draw(gameTime, spriteBatch);
        }

        /// <summary>
        /// Reports zero height; layout comes from the offsets given through setPosition.
        /// </summary>
        public override int GetHeight()
        {
            return 0;
        }
    }
}
