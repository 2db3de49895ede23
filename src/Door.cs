#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XEngine.Framework;
using XEngine.Framework.Audio;
using XEngine.Framework.Design;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.BoundingVolume;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
#endregion

namespace Nonsentience
{
    /// <summary>
    /// Creates user interactive door
    /// </summary>
    [XmlSerializable]
    public class Door : TargetableModel
    {
        /// <summary>
        /// Marker for "not yet set"; a real door can never sit at this exact spot.
        /// </summary>
        private readonly Vector3 invalidPosition = new Vector3(-100f, -100f, -100f);
        /// <summary>
        /// A door slides 5 units along X to open and comes back 5 units to close.
        /// </summary>
        private readonly Vector3 doorMovement = new Vector3(5f, 0f, 0f);

        private DoorState state = DoorState.Closed;

        private Vector3 finalPosition;
        private Vector3 initialPosition;
         
        private PlayerCharacterHand hand = null;
        
        private DoorMode mode = DoorMode.Action;

        
        /// <summary>
        /// Enumeration that describes modes opening doors.
        /// </summary>
        public enum DoorMode
        {
            /// <summary>
            /// Opens door through a proxy detection box.
            /// </summary>
            Proxy,
            /// <summary>
            /// Opens the door through user action
            /// </summary>
            Action,
        }
        
        /// <summary>
        /// Specifies the door mode.
        /// </summary>
        [Category("Door")]
        [DisplayName("Mode")]
        [Description("Mode the door is in.")]
        public DoorMode Mode 
        {
            get { return mode; }
            set { mode = value; }
        }

        /// <summary>
        /// the internal states of the door.
        /// </summary>
        private enum DoorState
        {
            Open,
            Opening,
            Closed,
            Closing,
        }

        /// <summary>
        /// Creates a door with no external model.
        /// </summary>
        public Door()
            : base()
        {
            // The empty constructor starts every position at the marker, and the closed state
            // records the real spot once placed.
            Position = invalidPosition;
            finalPosition = invalidPosition;
            initialPosition = invalidPosition;
            Scale = new Vector3(.225f);
            OverlayName = "Door";
        }

        /// <summary>
        /// Creates a door with a model data.
        /// </summary>
        public Door(string modelName)
            : base(modelName)
        {
            finalPosition = invalidPosition;
            initialPosition = invalidPosition;
            Scale = new Vector3(.225f);
        }

        /// <summary>
        /// Creates a new Door that is copy of the Door passed in.
        /// </summary>
        /// <param name="door">Door to copy from</param>
        public Door(Door door)
            : base(door)
        {
            finalPosition = invalidPosition;
            initialPosition = invalidPosition;
            mode = door.mode;
        }

        
        public override string GetActionName()
        {
            if (mode == DoorMode.Action)
            {
                if (state == DoorState.Closed || state == DoorState.Closing)
                {
                    return "Open";
                }
                else
                {
                    return "Close";
                }
            }
            return " ";
        }

        public override bool CanPerformAction(PlayerCharacter player)
        {
            // Action mode only, not while moving, and within 2 units of the player.
            return (mode == DoorMode.Action) &&
            (state != DoorState.Opening && state != DoorState.Closing) &&
            (Vector3.Distance(Position, player.Position) <= 2f);
        }

        public override void PerformAction(PlayerCharacter player)
        {
            // Both Opening and Closed lead to opening, but CanPerformAction keeps calls out of the
            // moving states.
            if (state == DoorState.Open)
            {
                AudioManager.PlayCue("DoorClose");
                state = DoorState.Closing;
            }
            else
            {
                AudioManager.PlayCue("DoorOpen");
                state = DoorState.Opening;
            }
        }

        /// <summary>
        /// Loads content required by the door.
        /// </summary>
        /// <param name="device">Reference to the active Graphics Device.</param>
        /// <param name="content">Reference to the game's content.</param>
        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            // if it's running in the game
            if (IsInGame)
            {

                // gets the ContentName of this collision model
                ContentName = @"Models\Door\Door";

                // opens the content for reading
                Stream stream = File.OpenRead(@"Content\Models\Door\Door.xml");
                
                // creates a serializer for ModelX use
                XmlSerializer serializer = new XmlSerializer(typeof(ModelX), NonsentienceGame.SerializableTypes);

                // deserializes the content file
                ModelX model = serializer.Deserialize(stream) as ModelX;

                // closes the file
                stream.Close();

                // links the ModelX properties to this collision model's
                Meshes = model.Meshes;
                
                // Bounds must come from the loaded model, since the base load below uses them.
                DefaultBoundingBox = model.DefaultBoundingBox;
            }
            
            // loads the content
            base.LoadContent(device, content);
        }

        /// <summary>
        /// Updates the state of the door
        /// </summary>
        /// <param name="gameTime">Reference to the elapsed time since the last update (frame, in game).</param>
        /// <param name="device">Reference to the Graphics Device</param>
        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);

            // Editor instances keep their place and never animate.
            if (!IsInGame) return;

            if (mode == DoorMode.Proxy)
            {
                // tries to find the player's hand, if it's being looked for
                if (hand == null)
                {
                    hand = ParentScene.GetObject(PlayerCharacterHand.SceneName) as PlayerCharacterHand;
                    // The detection box stays where the closed door stands, 2 units each way;
                    // the hand leaving it closes the door.
                    Box detectionBox = new Box();
                    detectionBox.Position = Position;
                    detectionBox.Size = new Vector3(4f);
                    detectionBox.RegisterTestObject(hand);
                    detectionBox.ObjectEnter += detectionBox_ObjectEnter;
                    detectionBox.ObjectLeave += detectionBox_ObjectLeave;
                    ParentScene.AddObject(Name + "DetectionBox", null, detectionBox);
                }
                // Assumes the hand object exists in the scene once looked up; a missing hand would
                // fail here.
                if (hand.IsControlled)
                {
                    bool isInDistance = Vector3.Distance(Position, hand.Position) <= 2f;
                    // The dot product is positive only when the hand is on the door's backward
                    // side, so proximity opens from one side only.
                    bool isFacing = Vector3.Dot(Transformation.Backward,
                        (hand.Position - Position)) > 0f;
                    if (state == DoorState.Closed && isInDistance && isFacing)
                    {
                        AudioManager.PlayCue("DoorOpen");
                        state = DoorState.Opening;
                    }
                }
            }

            switch(state)
            {
                case DoorState.Opening:
                    // The first Opening frame only records the target, so movement starts one
                    // frame later.
                    if (finalPosition == invalidPosition)
                    {
                        finalPosition = Position + doorMovement;
                    }
                    else
                    {
                        if (PositionX <= finalPosition.X)
                        {
                            // Moves 1/30 of the distance per update, about 30 updates, no matter
                            // how much time has passed.
                            PositionX += doorMovement.X / 30f;
                        }
                        else
                        {
                            // Snaps to the target because steps overshoot by up to one step, then
                            // clears the target for the next move.
                            PositionX = finalPosition.X;
                            finalPosition = invalidPosition;
                            state = DoorState.Open;
                        }
                    }
                    break;
                case DoorState.Closed:
                    // Records the resting spot once, after the door leaves the marker value.
                    if (initialPosition == invalidPosition && Position != invalidPosition)
                    {
                        initialPosition = Position;
                    }
                    break;
                case DoorState.Closing:
                    if (finalPosition == invalidPosition)
                    {
                        finalPosition = Position - doorMovement;
                    }
                    else
                    {
                        if (PositionX >= finalPosition.X)
                        {
                            PositionX -= doorMovement.X / 30f;
                        }
                        else
                        {
                            PositionX = finalPosition.X;
                            finalPosition = invalidPosition;
                            state = DoorState.Closed;
                        }
                    }
                    break;
                case DoorState.Open:
                    break;
            }
        }

        /// <summary>
        /// Kept as a detection box handler; it does nothing.
        /// </summary>
        private void detectionBox_ObjectEnter(object sender, IntersectionEventArgs e)
        {
        }

        private void detectionBox_ObjectLeave(object sender, IntersectionEventArgs e)
        {
            if (mode == DoorMode.Proxy)
            {
                if (state == DoorState.Open)
                {
                    state = DoorState.Closing;
                }
                else if (state == DoorState.Opening)
                {
                    // Closing a half-open door sets the target straight to the recorded resting
                    // spot, not back 5 units from where it stopped.
                    finalPosition = initialPosition;
                    state = DoorState.Closing;
                }
            }
        }
    }
}
