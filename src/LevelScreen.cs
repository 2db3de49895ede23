/*
 * Runs one playable level: the base class loads a scene from a file or starts without one, and
 * Construct adds the player character, its detachable hand and a camera that follows the player.
 * LoadContent places the player and sets up shadows and glow at high detail. It also loads the
 * HUD: health, a target reticule with name and action prompts, an ability prompt and a damage
 * overlay. Each frame, HandleInput sends input to whichever of player or hand is controlled, and
 * Update moves the light and projects the target onto the screen for Draw. Subclasses supply the
 * ability through three abstract members. While isPaused is set, input and update are skipped.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using XEngine.Framework.Content;
using XEngine.Framework.UI;
using XEngine.Framework.Graphics;
using XEngine.Framework.GameState;
using XEngine.Framework.Graphics.CameraX;
using XEngine.Framework.Geometry;
using XEngine.Framework.Graphics.Lighting;
using XEngine.Framework.Graphics.RenderPasses;
using XEngine.Framework.Graphics.Shaders;
using XEngine.Framework.Audio;
using XEngine.Framework.Diagnostics.Profiling;

namespace Nonsentience
{
    public abstract class LevelScreen : SceneScreen
    {
        /// <summary>
        /// Each health decrease adds 0.1 opacity, fading runs at 0.7 per second, and opacity is
        /// capped at 0.7. For example, three quick hits give 0.3, which fades to zero in about 0.43
        /// seconds.
        /// </summary>
        private const float damageOverlayOpacityIncrease = 0.1f;
        private const float damageOverlayOpacityDecrease = 0.7f;

        private const float damageOverlayOpacityMax = 0.7f;

        /// <summary>
        /// Name of a marker object in the scene whose position gives the player's spawn point.
        /// LoadContent removes it from the scene.
        /// </summary>
        private const string playerCharacterPositionSceneName = "playerCharacterPosition";

        private PlayerCamera camera = new PlayerCamera();
        private PlayerCharacter player;
        private PlayerCharacterHand hand;
        private TextString healthString = new TextString("Fonts\\ActionStringFont");
        private TextString nameString = new TextString("Fonts\\ActionStringFont");
        private TextString actionString = new TextString("Fonts\\ActionStringFont");
        private TextString abilityString = new TextString("Fonts\\ActionStringFont");
        private Sprite reticule = new Sprite("Textures\\reticule");

        private Sprite actionButton = new Sprite("Textures\\Buttons\\small_face_x");
        private Sprite abilityButton = new Sprite("Textures\\Buttons\\small_face_b");

        private Texture2D damageOverlay;
        /// <summary>
        /// Kept between 0 and damageOverlayOpacityMax. Draw skips the overlay at 0.
        /// </summary>
        private float damageOverlayOpacity;

        private DirectionalLight primaryLight;

        /// <summary>
        /// Only accumulates while unpaused. During the first second the camera is reset every
        /// frame.
        /// </summary>
        private TimeSpan levelElapsedTime = TimeSpan.Zero;

        private Cue backgroundMusic;

        private bool isPaused;
        /// <summary>
        /// Set when a caller passes startPosition, so LoadContent neither reads the scene marker
        /// nor applies the default position.
        /// </summary>
        private bool isPlayerPositionSet;

        /// <summary>
        /// Loads the scene through the base class, then adds every other Character found in it with
        /// false. The player and hand are skipped because Construct already added them with true.
        /// </summary>
        public LevelScreen(Game game, string filename)
            : base(filename, NonsentienceGame.SerializableTypes)
        {
            Construct(game);
            NonsentienceGame.CurrentLevelFile = filename;
            NonsentienceGame.CurrentLevelType = this.GetType();

            foreach (ObjectX objectX in Scene.Objects)
            {
                if (objectX is Character && objectX != player && objectX != hand)
                {
                    (objectX as Character).AddToScene(Scene, false);
                }
            }
        }

        /// <summary>
        /// Same as the file constructor, but the given start position overrides any marker in the
        /// scene.
        /// </summary>
        public LevelScreen(Game game, string filename, Vector3 startPosition)
            : base(filename, NonsentienceGame.SerializableTypes)
        {
            Construct(game);
            NonsentienceGame.CurrentLevelFile = filename;
            NonsentienceGame.CurrentLevelType = this.GetType();

            player.Position = startPosition;
            isPlayerPositionSet = true;

            foreach (ObjectX objectX in Scene.Objects)
            {
                if (objectX is Character && objectX != player && objectX != hand)
                {
                    (objectX as Character).AddToScene(Scene, false);
                }
            }
        }

        /// <summary>
        /// Builds a level without a file, so the current level file is recorded as null and no
        /// scene characters are iterated.
        /// </summary>
        public LevelScreen(Game game)
        {
            Construct(game);
            NonsentienceGame.CurrentLevelFile = null;
            NonsentienceGame.CurrentLevelType = this.GetType();
        }

        protected PlayerCamera Camera
        {
            get { return camera; }
        }

        protected PlayerCharacter Player
        {
            get { return player; }
        }

        protected Cue BackgroundMusic
        {
            get { return backgroundMusic; }
            set { backgroundMusic = value; }
        }

        public bool IsPaused
        {
            get { return isPaused; }
            set { isPaused = value; }
        }

        /// <summary>
        /// Order matters: the hand is built with the player, and the camera attaches to the player,
        /// so the player must exist first. The event handlers keep the HUD text and the damage
        /// overlay in step with the player.
        /// </summary>
        private void Construct(Game game)
        {
            player = new PlayerCharacter(game, GetType());
            player.AddToScene(Scene, true);
            player.HealthChanged += new EventHandler(player_HealthChanged);
            player.HealthDecreased += new EventHandler(player_HealthDecreased);
            player.TargetedModelChanged += new EventHandler(player_TargetedModelChanged);
            player.PerformedAction += new EventHandler(player_ActionPerformed);

            hand = new PlayerCharacterHand(game, GetType(), player);
            hand.AddToScene(Scene, true);

            camera.AddToScene(Scene, player);
            Scene.CameraName = camera.Name;

            healthString.Position = new Vector2(5, 5);
            healthString.IsShadowEnabled = true;
            // Calls the handler directly so the health text is filled in before the first
            // HealthChanged event.
            player_HealthChanged(this, EventArgs.Empty);

            nameString.IsShadowEnabled = true;
            // These colours are the shared style that the action and ability strings copy.
            nameString.Color = new Color(10, 157, 199, 200);
            nameString.ShadowColor = new Color(0, 0, 0, 100);
            nameString.ShadowOffset = Vector2.One;

            actionString.IsShadowEnabled = true;
            actionString.Color = nameString.Color;
            actionString.ShadowColor = nameString.ShadowColor;
            actionString.ShadowOffset = Vector2.One;

            abilityString.IsShadowEnabled = true;
            abilityString.Color = nameString.Color;
            abilityString.ShadowColor = nameString.ShadowColor;
            abilityString.ShadowOffset = Vector2.One;

            reticule.Color = new Color(255, 255, 255, 100);
            actionButton.Color = new Color(255, 255, 255, 100);
            abilityButton.Color = new Color(255, 255, 255, 100);
        }

        public override void LoadContent()
        {
            // Spawn precedence is an explicit startPosition, then the marker, then (0, 1, 0). The
            // marker is removed whether or not it was used.
            if (Scene.ContainsObject(playerCharacterPositionSceneName))
            {
                if (!isPlayerPositionSet)
                {
                    ObjectX locationObjectX = Scene.GetObject(playerCharacterPositionSceneName);
                    player.Position = locationObjectX.Position;
                }
                Scene.RemoveObject(playerCharacterPositionSceneName);
            }
            else if (!isPlayerPositionSet)
            {
                player.Position = new Vector3(0.0f, 1.0f, 0.0f);
            }

            // Looked up by name. Update moves this light to the controlled entity every frame.
            primaryLight = Scene.GetObject("primaryLight") as DirectionalLight;

            // Shadow light and soft shadows are set before base.LoadContent. After it, the code
            // expects indexes 0 and 1 to hold the shadow and soft-shadow passes, even though the
            // glow pass was added earlier.
            if (EffectManager.DetailLevel == EffectManager.DetailLevels.High)
            {
                Scene.ShadowLightName = primaryLight.Name;
                Scene.IsSoftShadowEnabled = true;

                GlowRenderPass glowRenderPass = new GlowRenderPass();
                glowRenderPass.GlowIntensity = 1f;
                Scene.RenderPasses.Add(glowRenderPass);
            }

            base.LoadContent();

            if (EffectManager.DetailLevel == EffectManager.DetailLevels.High)
            {
                ShadowRenderPass shadowRenderPass = Scene.RenderPasses[0] as ShadowRenderPass;
                shadowRenderPass.ShadowBias = 0.05f;

                SoftShadowRenderPass softShadowRenderPass = Scene.RenderPasses[1] as SoftShadowRenderPass;
                // Soft shadows render at half the viewport size, for example 640x360 for a
                // 1280x720 viewport. The pass is then loaded again with that resolution.
                softShadowRenderPass.Resolution = new Point(Device.Viewport.Width / 2, Device.Viewport.Height / 2);
                softShadowRenderPass.Softness = 2.0f;
                softShadowRenderPass.LoadContent(Device, Content);
            }

            healthString.LoadContent(Content);
            nameString.LoadContent(Content); 
            actionString.LoadContent(Content);
            abilityString.LoadContent(Content);
            // The ability text is set once here from the subclass and is not refreshed later.
            abilityString.Text = GetAbilityName();
            reticule.LoadContent(Content);
            // Centring the origin makes reticule.Position the reticule's centre, which Update sets
            // to the target's projected centre.
            reticule.Origin = reticule.Size/2.0f;

            actionButton.LoadContent(Content);
            // Button icons are square and as tall as one line of the ability text.
            actionButton.Size = new Vector2(abilityString.SizeY);

            abilityButton.LoadContent(Content);
            abilityButton.Size = new Vector2(abilityString.SizeY);

            damageOverlay = Content.Load<Texture2D>("Textures\\DamageOverlay");
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            healthString.UnloadContent();
            nameString.UnloadContent();
            actionString.UnloadContent();
            abilityString.UnloadContent();
            reticule.UnloadContent();
            actionButton.UnloadContent();
            abilityButton.UnloadContent();

            if (damageOverlay != null)
            {
                damageOverlay.Dispose();
            }

            // BackgroundMusic is assigned by subclasses. It is stopped immediately and disposed
            // here along with the screen's content.
            if (backgroundMusic != null)
            {
                backgroundMusic.Stop(AudioStopOptions.Immediate);
                backgroundMusic.Dispose();
            }
        }

        public override void HandleInput()
        {
            if (isPaused)
            {
                return;
            }

            base.HandleInput();

            // Pausing is only allowed while both player and hand are idle. The PauseScreen gets
            // this screen, and the early return drops any other input this frame.
            if (ControlHelper.PauseGame())
            {
                if (player.CurrentState == PlayerCharacter.State.Idle && hand.CurrentState == PlayerCharacterHand.State.Idle)
                {
                    ScreenManager.AddScreen(new PauseScreen(this));
                    isPaused = true;
                    return;
                }
            }

            // Switching needs a detached hand and both entities idle. Flipping both flags keeps
            // them opposite if exactly one was controlled, and the player's target is cleared.
            if (ControlHelper.SwitchControl() && player.IsHandDetached && 
                player.CurrentState == PlayerCharacter.State.Idle && hand.CurrentState == PlayerCharacterHand.State.Idle)
            {
                // Can't switch control if the hand and player are visually in the same place
                if (!player.BoundingBox.Intersects(hand.BoundingBox))
                {
                    player.TargetedModel = null;
                    player.IsControlled = !player.IsControlled;
                    hand.IsControlled = !hand.IsControlled;
                }
            }

            if (ControlHelper.ResetCamera())
            {
                camera.resetCameraPosition();
            }

            // The controlled entity reads input first, then the camera follows that same entity.
            if (player.IsControlled)
            {
                player.HandleInput(camera);
                camera.HandleInput(player);
            }
            
            if (hand.IsControlled)
            {
                hand.HandleInput(camera);
                camera.HandleInput(hand);
            }

            // The ability works only while the player, not the hand, is controlled. The action
            // text is refreshed before the subclass's PerformAbility is handed to the player as a
            // delegate.
            if (player.IsControlled && CanPerformAbility() && ControlHelper.Ability())
            {
                UpdateActionString();
                player.PerformAbility(new PlayerCharacter.AbilityMethod(PerformAbility), GetType());
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (isPaused)
            {
                return;
            }

            levelElapsedTime += gameTime.ElapsedGameTime;
            if (levelElapsedTime < TimeSpan.FromSeconds(1.0))
            {
                camera.resetCameraPosition();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // The primary light follows whichever entity is controlled.
            primaryLight.Position = player.IsControlled ? player.Position : hand.Position;

            // While alive, the overlay fades at 0.7 per second down to 0. On death it is held at
            // full opacity.
            if (player.IsAlive)
            {
                damageOverlayOpacity -= damageOverlayOpacityDecrease * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (damageOverlayOpacity < 0)
                {
                    damageOverlayOpacity = 0;
                }
            }
            else
            {
                damageOverlayOpacity = damageOverlayOpacityMax;
            }

            if (player.TargetedModel != null)
            {
                // Projects the target's bounding-box centre from world to view to clip space, then
                // divides by W to reach -1..1 device coordinates.
                Vector3 targetBoundingBoxCenter = (player.TargetedModel.BoundingBox.Min + player.TargetedModel.BoundingBox.Max) / 2;
                Vector4 boundingBoxViewSpace = Vector4.Transform(targetBoundingBoxCenter, Scene.Camera.ViewMatrix);
                Vector4 boundingBoxScreenSpace = Vector4.Transform(boundingBoxViewSpace, Scene.Camera.ProjectionMatrix);
                boundingBoxScreenSpace /= boundingBoxScreenSpace.W;

                // Maps device coordinates to pixels, flipping Y because screen Y grows downward.
                // On an 800x600 viewport, (0, 0) maps to (400, 300) and (1, 1) maps to (800, 0).
                Vector2 reticulePosition = new Vector2(
                    (boundingBoxScreenSpace.X / 2.0f + 0.5f) * Device.Viewport.Width,
                    Device.Viewport.Height - (boundingBoxScreenSpace.Y / 2.0f + 0.5f) * Device.Viewport.Height);

                reticule.Position = reticulePosition;
                // Places the target's name to the right of and above the reticule.
                nameString.Position = reticulePosition + new Vector2(128, -110);
            }
        }
        /// <summary>
        /// Draws the 3D scene first, then the HUD in one sprite batch. SaveStateMode restores
        /// render state afterwards.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            if (damageOverlayOpacity > 0)
            {
                // The overlay stretches over the whole viewport. Its alpha byte is opacity times
                // 255, truncated, so the 0.7 maximum gives 178.
                ScreenManager.SpriteBatch.Draw(damageOverlay,
                    new Rectangle(0, 0, Device.Viewport.Width, Device.Viewport.Height),
                    new Color(255, 255, 255, (byte)(damageOverlayOpacity * 255)));
            }

            healthString.Draw(gameTime, ScreenManager.SpriteBatch);

            if (player.TargetedModel != null)
            {
                reticule.Draw(gameTime, ScreenManager.SpriteBatch);
                nameString.Draw(gameTime, ScreenManager.SpriteBatch);

                if (player.TargetedModel.CanPerformAction(player))
                {
                    // Starts 128 pixels left of and 90 below the reticule, then shifts left by the
                    // wider of the two prompts. Both prompts then share a left edge, and the wider
                    // one ends at reticule.X - 128. Each button sits directly to the left of its
                    // text.
                    actionString.Position = reticule.Position + new Vector2(-128, 90);

                    if (actionString.SizeX > abilityString.SizeX)
                    {
                        actionString.PositionX -= actionString.SizeX;
                    }
                    else
                    {
                        actionString.PositionX -= abilityString.SizeX;
                    }

                    actionButton.Position = actionString.Position - new Vector2(actionButton.SizeX, 0);

                    actionString.Draw(gameTime, ScreenManager.SpriteBatch);
                    actionButton.Draw(gameTime, ScreenManager.SpriteBatch);

                    // The ability prompt goes 25 pixels under the action prompt.
                    abilityString.Position = actionString.Position + new Vector2(0, 25);

                    abilityButton.Position = abilityString.Position - new Vector2(abilityButton.SizeX, 0);
                }
                else
                {
                    // With no available action, the ability prompt takes the action prompt's slot,
                    // with its right edge at reticule.X - 128.
                    abilityString.Position = reticule.Position + new Vector2(-128, 90);
                    abilityString.PositionX -= abilityString.SizeX;
                    abilityButton.Position = abilityString.Position - new Vector2(abilityButton.SizeX, 0);
                }
            }

            // The ability prompt is drawn whenever the subclass allows it, whether or not anything
            // is targeted.
            if (CanPerformAbility())
            {
                abilityString.Draw(gameTime, ScreenManager.SpriteBatch);
                abilityButton.Draw(gameTime, ScreenManager.SpriteBatch);
            }

            ScreenManager.SpriteBatch.End();
        }

        void player_HealthChanged(object sender, EventArgs e)
        {
            // Health is a fraction shown as a truncated percent, so 0.456 displays as "Health:
            // 45%".
            healthString.Text = string.Format("Health: {0}%", (int)(player.Health * 100));
        }

        void player_HealthDecreased(object sender, EventArgs e)
        {
            // Adds one step of opacity per decrease, clamped so that repeated hits cannot exceed
            // the maximum.
            damageOverlayOpacity += damageOverlayOpacityIncrease;
            if (damageOverlayOpacity > damageOverlayOpacityMax)
            {
                damageOverlayOpacity = damageOverlayOpacityMax;
            }
        }

        void player_ActionPerformed(object sender, EventArgs e)
        {
            UpdateActionString();
        }

        void player_TargetedModelChanged(object sender, EventArgs e)
        {
            UpdateActionString();
        }

        /// <summary>
        /// Called when the target changes, after an action and before an ability. A single space
        /// stands in for both texts when nothing is targeted.
        /// </summary>
        public void UpdateActionString()
        {
            nameString.Text = player.TargetedModel == null ? " " : player.TargetedModel.OverlayName;
            actionString.Text = player.TargetedModel == null ? " " : player.TargetedModel.GetActionName();
        }

        /// <summary>
        /// Subclasses name the ability, decide when it is available, and carry it out.
        /// </summary>
        public abstract string GetAbilityName();
        public abstract bool CanPerformAbility();
        public abstract void PerformAbility();
    }
}
