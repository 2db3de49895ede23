/*
 * Runs a laser wall placed in a level. It tracks whether the player's bounding box overlaps its
 * own, switches visibility and collision together through activation, and keeps a hum playing
 * while the camera is near. Geometry comes from a serialized model description read in LoadContent
 * when running in the game. Update finds the player by scene name on its first in-game pass and
 * tests the overlap only from the next pass onward, and the Idle and Triggered states follow that
 * overlap frame by frame. Outside the game only the base update runs.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Audio;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using System.ComponentModel;
using XEngine.Framework.Content;


namespace Nonsentience
{
    [XmlSerializable]
    public class LaserArray : TargetableModel
    {
        private enum LaserState
        {
            Idle,
            Triggered,
            Deactivated
        }

        /// <summary>
        /// Sentinel position assigned by the parameterless constructor until the instance is
        /// placed.
        /// </summary>
        private readonly Vector3 invalidPosition = new Vector3(-100f, -100f, -100f);

        private LaserState state = LaserState.Idle;

        /// <summary>
        /// Player looked up lazily from the parent scene; a copy shares the source's reference.
        /// </summary>
        private PlayerCharacter character = null;

        /// <summary>
        /// Current hum cue, replaced whenever it is missing or disposed while in sound range.
        /// </summary>
        private Cue hum = null;

        [Description("Laser Array is Visible and Collidable")]
        [Category("Laser Array")]
        [DisplayName("Is Active")]
        public bool IsActive
        {
            get { return state != LaserState.Deactivated; }
            // Setting the property goes through Activate or Deactivate, so state, visibility and
            // collision change together.
            set { if (value) Activate(); else Deactivate(); }
        }

        /// <summary>
        /// Construction
        /// </summary>
        public LaserArray()
            : base()
        {
            Position = invalidPosition;
            OverlayName = "Laser Security System";
        }

        /// <summary>
        /// Creates a laser array by modelName
        /// </summary>
        public LaserArray(string modelName)
            : base(modelName)
        {
        }

        /// <summary>
        /// Creates a LaserArray that is a copy of the one passed in.
        /// </summary>
        /// <param name="laser">Copied laser array</param>
        public LaserArray(LaserArray laser)
            : base(laser)
        {
            state = laser.state;
            character = laser.character;
        }

        /// <summary>
        /// Deactivates the laser array
        /// </summary>
        public void Deactivate()
        {
            state = LaserState.Deactivated;
            IsVisible = false;
            IsUsedInCollisions = false;
        }

        public void Activate()
        {
            state = LaserState.Idle;
            IsVisible = true;
            IsUsedInCollisions = true;
        }

       
        public bool isActive()
        {
            return state != LaserState.Deactivated;
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            // current running functionality of the parent class
            base.Update(gameTime, device);
            if (!IsInGame) return;

            // check for trigger presence
            bool isTriggered = false;
            // On the first in-game update the player is fetched and no test runs, so isTriggered
            // stays false for that frame; a null lookup is retried on the next frame.
            if (character == null)
            {
                character = ParentScene.GetObject(PlayerCharacter.SceneName) as PlayerCharacter;
            }
            else
            {
                isTriggered = BoundingBox.Intersects(character.BoundingBox);
            }

            // Determines the configuration's state
            switch (state)
            {
                case LaserState.Idle:
                    {

                        if (isTriggered)
                            state = LaserState.Triggered;
                        
                        break;
                    }
                case LaserState.Triggered:
                    {
                        // Triggered returns to Idle as soon as the overlap ends; Deactivated
                        // ignores overlap until Activate resets it to Idle.
                        if (!isTriggered) state = LaserState.Idle;
                        break;
                    }
                case LaserState.Deactivated:
                    break;
            }

            if (IsInSoundRange())
            {
                // A new cue starts only when none is live, so the hum is not stacked each frame
                // while the camera stays in range.
                if (hum == null || hum.IsDisposed)
                {
                    hum = AudioManager.PlayCue("LazerWall", this);
                }
            }
            else if (hum != null && !hum.IsDisposed)
            {
                // Leaving range stops the hum as authored but keeps the reference; back in range,
                // a new cue is played only if this one reports disposed.
                hum.Stop(AudioStopOptions.AsAuthored);
            }
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            // if it's running in the game
            if (IsInGame)
            {

                // gets the ContentName of this collision model
                ContentName = @"Models\LaserSystem\LaserSystem";

                // opens the content for reading
                Stream stream = File.OpenRead(@"Content\Models\LaserSystem\LaserSystem.xml");

                // creates a serializer for ModelX use
                XmlSerializer serializer = new XmlSerializer(typeof(ModelX), NonsentienceGame.SerializableTypes);

                // deserializes the content file
                ModelX model = serializer.Deserialize(stream) as ModelX;

                // closes the file
                stream.Close();

                // links the ModelX properties to this collision model's
                Meshes = model.Meshes;
                
                DefaultBoundingBox = model.DefaultBoundingBox;
            }

            // loads the content
            base.LoadContent(device, content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            // Unloading stops any live hum immediately rather than letting it play out.
            if (hum != null && !hum.IsDisposed)
                hum.Stop(AudioStopOptions.Immediate);
        }

    }
}
