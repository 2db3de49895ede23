/*
 * Runs a level screen whose ability swaps the player's position with a targeted SwapableModel and
 * shows a half-second ripple over the rendered scene. Construct builds the amplitude animation
 * once, and LoadContent readies the ripple pass and starts the level music. PerformAbility inserts
 * the ripple pass into the scene's render list and starts the animation. Update advances the
 * animation each frame and takes the pass back out when it stops, so the pass sits in the list
 * only while the ripple plays.
 */
using System;
using System.Collections.Generic;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.RenderPasses;
using Microsoft.Xna.Framework;
using XEngine.Framework.Audio;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Nonsentience
{
    public class DataWorldLevelScreen : LevelScreen
    {
        Animation<RippleRenderPass> swapEffectAnimation;

        RippleRenderPass swapEffect = new RippleRenderPass();

        public DataWorldLevelScreen(Game game, string filename)
            : base(game, filename) { Construct(game); }

        public DataWorldLevelScreen(Game game, string filename, Vector3 startPosition)
            : base(game, filename, startPosition) { Construct(game); }

        public DataWorldLevelScreen(Game game)
            : base(game) { Construct(game); }

        private void Construct(Game game)
        {
            // The keyframes at times 0, 250 and 500 take the amplitude from 0 up to 0.05 and back
            // to 0, so the ripple starts and ends with no distortion and peaks halfway.
            swapEffectAnimation = new Animation<RippleRenderPass>(TimeSpan.FromSeconds(0.5));
            swapEffectAnimation.StartAnimatingProperty("Amplitude");
            swapEffectAnimation.AddKeyFrame<float>("Amplitude", new Keyframe<float>(0, 0));
            swapEffectAnimation.AddKeyFrame<float>("Amplitude", new Keyframe<float>(250, 0.05f));
            swapEffectAnimation.AddKeyFrame<float>("Amplitude", new Keyframe<float>(500, 0));
        }

        public override void LoadContent()
        {
            base.LoadContent();

            swapEffect.LoadContent(Device, Content);

            BackgroundMusic = AudioManager.PlayCue("DataWorldMusic");
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            swapEffect.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            #region Update swapEffectAnimation.

            if (swapEffectAnimation.IsPlaying)
            {
                swapEffectAnimation.Apply(swapEffect, gameTime);

                // Checking again after Apply catches the frame on which the animation finishes, so
                // the pass is removed once, right after its last applied value.
                if (!swapEffectAnimation.IsPlaying)
                {
                    Scene.RenderPasses.Remove(swapEffect);
                }
            }

            #endregion
        }

        public override string GetAbilityName()
        {
            return "Swap";
        }

        public override bool CanPerformAbility()
        {
            // Refusing while the ripple plays keeps a second swap from inserting the same pass
            // into the render list again before Update has removed it.
            return (Player.TargetedModel as SwapableModel != null) && !swapEffectAnimation.IsPlaying;
        }

        public override void PerformAbility()
        {
            SwapableModel target = Player.TargetedModel as SwapableModel;

            if (target == null) { return; }

            AudioManager.PlayCue("ItemSwap", target);

            Vector3 swap = target.Position;
            // The target goes to the player's old position raised by its own SizeY, with gravity
            // on so it falls from there, and the player takes the target's old position.
            target.Position = Player.Position + new Vector3(0, target.SizeY, 0);
            Player.Position = swap;
            target.IsGravityOn = true;

            // Add the ripple effect to the scene at a position after the scene render pass.
            int index = Scene.RenderPasses.FindIndex(IsSceneRenderPass);
            // If no SceneRenderPass is found, FindIndex returns -1, so the ripple is inserted at
            // index 0, the front of the list.
            Scene.RenderPasses.Insert(index + 1, swapEffect);

            swapEffectAnimation.Play(false);
        }

        private bool IsSceneRenderPass(RenderPass pass)
        {
            return pass is SceneRenderPass;
        }
    }
}
