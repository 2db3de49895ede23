/*
 * Drives a scene character that reads its meshes from an XML-serialized SkinnedModel, plays its
 * Idle animation, and makes sound only while in sound range. Inside that range Update keeps one
 * looping sweep cue alive and adds a dialog line whenever enough time has passed since the last
 * sound. Outside the range the sweep cue is stopped as authored, and UnloadContent stops it at
 * once.
 */
using XEngine.Framework.Graphics;
using XEngine.Framework.Design;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;
using System.IO;
using XEngine.Framework.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Nonsentience
{
    [XmlSerializable]
    public class OCDBots : Character
    {
        /// <summary>
        /// Seconds that TimeSinceLastSound must exceed before the dialog line plays again; this
        /// check is only reached while in sound range.
        /// </summary>
        const double timeBetweenDialog = 10;

        Cue sweepSound;

        #region Constructors

        public OCDBots()
            : base() { Construct(); }

        public OCDBots(string modelName)
            : base(modelName) { Construct(); }

        /// <summary>
        /// The copy constructor skips Construct, so Scale and SoundRange are not reset to the
        /// defaults set there.
        /// </summary>
        public OCDBots(OCDBots ocdbots)
            : base(ocdbots) { }

        private void Construct()
        {
            Scale = new Vector3(0.05f);
            SoundRange = 5;
        }

        #endregion

        #region Character Implementation

        public override void AddToScene(Scene scene, bool addPrimaryObject)
        {
            // The scene name is "ocdBots" followed by InstanceCount, e.g. "ocdBots3" when the
            // count is 3.
            int count = InstanceCount;

            if (addPrimaryObject)
            {
                scene.AddObject("ocdBots" + count, null, this);
            }
        }

        public override void HandleInput(Camera camera)
        {
            // Do nothing.
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            // The XML meshes are read only when IsInGame; otherwise base.LoadContent works with
            // whatever Meshes already holds.
            if (IsInGame)
            {
                ContentName = @"Models\OCDBots\OCDBots";

                Stream stream = File.OpenRead(@"Content\Models\OCDBots\OCDBots.xml");
                XmlSerializer serializer = new XmlSerializer(typeof(SkinnedModel), NonsentienceGame.SerializableTypes);
                SkinnedModel skinnedModel = serializer.Deserialize(stream) as SkinnedModel;
                stream.Close();

                this.Meshes = skinnedModel.Meshes;
            }

            base.LoadContent(device, content);

            CurrentAnimationName = "Idle";
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);

            if (!IsInGame) { return; }

            if (IsInSoundRange())
            {
                // A null or disposed cue means no sweep is playing, so a new one starts; a live
                // cue is left alone, so copies never stack up.
                if (sweepSound == null || sweepSound.IsDisposed)
                {
                    sweepSound = AudioManager.PlayCue("OCDSweep", this);
                }

                if (TimeSinceLastSound.TotalSeconds > timeBetweenDialog)
                {
                    PlaySound("MultipleOCDBots");
                }
            }
            else
            {
                if (sweepSound != null && !sweepSound.IsDisposed)
                {
                    // AsAuthored lets the cue end the way it was authored, unlike the Immediate
                    // stop used when unloading.
                    sweepSound.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            if (sweepSound != null && !sweepSound.IsDisposed)
            {
                sweepSound.Stop(AudioStopOptions.Immediate);
            }
        }

        #endregion
    }
}
