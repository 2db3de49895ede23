/*
 * Places a scaled skinned model in a scene under a numbered name and gives it sounds tied to the
 * distance from the camera. LoadContent reads the meshes from an XML description, then starts the
 * "Idle" animation. Both LoadContent and Update do their game-only work only when IsInGame is set.
 * Update keeps a looping sweep cue alive while the bot is in sound range and plays a dialog cue at
 * most every ten seconds. It stops the sweep when the bot goes out of range and when content is
 * unloaded.
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Audio;


namespace Nonsentience
{
    [XmlSerializable()]
    public class OCDBot : Character
    {
        #region Constants

        /// <summary>
        /// Seconds that must pass since the last PlaySound before the dialog cue plays again.
        /// </summary>
        private const double timeBetweenDialog = 10;

        #endregion

        #region Member Variables

        private Cue sweepSound;

        #endregion

        #region Initialization

        public OCDBot() : base() { Construct(); }
        public OCDBot(string modelName) : base(modelName) { Construct(); }
        /// <summary>
        /// Does not call Construct, so this constructor sets neither Scale nor SoundRange.
        /// </summary>
        public OCDBot(OCDBot ocdbot) : base(ocdbot) {}
        private void Construct()
        {
            Scale = new Vector3(0.05f);
            SoundRange = 5.0f;
        }

        public override void AddToScene(Scene scene, bool addPrimaryObject)
        {
            // Reading InstanceCount increments it, so a number is used up even when
            // addPrimaryObject is false; successive calls give names like "ocdBot1", "ocdBot2".
            var objectNumber = InstanceCount;
            if (addPrimaryObject)
                scene.AddObject("ocdBot" + objectNumber, null, this);
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            if (IsInGame)
            {
                ContentName = @"Models\OCDBots\OCDBot";
                // The XML is deserialized as a SkinnedModel with the game's extra serializable
                // types, and only its Meshes are kept before base.LoadContent runs.
                var stream = File.OpenRead(@"Content\Models\OCDBots\OCDBot.xml");
                var serializer = new XmlSerializer(typeof(SkinnedModel), NonsentienceGame.SerializableTypes);
                var skinnedModel = serializer.Deserialize(stream) as SkinnedModel;
                stream.Close();
                Meshes = skinnedModel.Meshes;
            }
            base.LoadContent(device, content);
            CurrentAnimationName = "Idle";
        }

        #endregion

        public override void HandleInput(Camera camera){}

        #region Update and Draw

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);

            if (!IsInGame)
                return;

            // The timer also runs while the bot is out of range, so on entering range after more
            // than 10 s the dialog plays at once; PlaySound then resets the timer to zero.
            if (IsInSoundRange())
            {
                if (sweepSound == null || sweepSound.IsDisposed)
                    sweepSound = AudioManager.PlayCue("OCDSweep", this);
                if (TimeSinceLastSound.TotalSeconds > timeBetweenDialog)
                    PlaySound("SingularOCDBot");
            }
            else
            {
                // Only the sweep is stopped here, letting it finish as authored; a playing dialog
                // cue is left alone.
                if (sweepSound != null && !sweepSound.IsDisposed)
                    sweepSound.Stop(AudioStopOptions.AsAuthored);
            }
        }

        #endregion

        #region Misc.

        public override void UnloadContent()
        {
            base.UnloadContent();
            // Stops the sweep immediately so it does not keep playing after the model is unloaded.
            if (sweepSound != null && !sweepSound.IsDisposed)
                sweepSound.Stop(AudioStopOptions.Immediate);
        }

        #endregion
    }
}
