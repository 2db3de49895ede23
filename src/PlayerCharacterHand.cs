/*
 * Controls the player's detachable hand as a character of its own. While attached it takes its
 * position from the transform handed in through CombinedTransform. After the player's HandDetached
 * event it becomes visible and controlled, falls under its own gravity and plays an idle/run
 * blend. HandleInput moves a four-state machine and sets velocity from the input angle turned to
 * match the camera's heading, and Update then runs the blend for the current state. A
 * HandSwapableModel shadows the hand: it follows the hand while controlled, and the hand follows
 * it otherwise. A facing target, used as the hand's auto-target, trails one unit ahead in the move
 * direction.
 */
using System;
using Xclna.Xna.Animation;
using XEngine.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.IO;
using BoxCollider;
using XEngine.Framework.Physics;
using XEngine.Framework.Audio;
using Microsoft.Xna.Framework.Audio;

namespace Nonsentience
{
    public class PlayerCharacterHand : Character, IAttachable
    {
        /// <summary>
        /// Names used when AddToScene places the hand and its two companion objects; the facing
        /// target's name is also the hand's TargetName.
        /// </summary>
        public static readonly string SceneName = "playerCharacterHand";
        public static readonly string FacingTargetSceneName = "playerCharacterHandFacingTarget";
        public static readonly string SwapableModelSceneName = "playerCharacterHandSwapableModel";

        #region Constants

        /// <summary>
        /// The facing target's velocity is its remaining offset from the desired position times
        /// this value, so it eases in instead of snapping.
        /// </summary>
        const float turnStiffness = 10;
        const float runningSpeed = 0.95f;

        /// <summary>
        /// Added to VelocityY on every detached Update, so the fall speeds up by 0.1 per update
        /// until an upward-facing collision zeroes it.
        /// </summary>
        const float gravity = -0.1f;

        #endregion

        public enum State
        {
            Idle,
            IdleToRun,
            RunToIdle,
            Run
        }

        #region Private Fields

        Game game;

        ObjectX facingTarget = new ObjectX();
        Vector3 desiredTargetPosition = Vector3.Zero;

        HandSwapableModel swapableModel;

        /// <summary>
        /// Set whenever currentState changes, so the next Update runs that state's one-time setup
        /// and then clears it.
        /// </summary>
        bool isNewState;

        float moveAngle;
        /// <summary>
        /// Goes from 0 to 1 during IdleToRun and RunToIdle; it weights the animation blend and,
        /// through HandleMovement, the speed.
        /// </summary>
        float blendFactor;
        float currentSpeed;
        State currentState;
        AnimationController idleAnimation;
        AnimationController runAnimation;

        PlayerCharacter playerCharacter;
        BonePose wristBonePose;
        /// <summary>
        /// Written through CombinedTransform; while the hand is attached, its translation becomes
        /// the hand's position.
        /// </summary>
        Matrix attachedTransformation;

        Cue moveSound;

        #endregion

        #region Protected Properties

        protected ObjectX FacingTarget { get { return facingTarget; } }

        #endregion

        #region Public Properties

        public override float CameraScale { get { return 0.1f; } }
        public override Vector3 CameraOffset { get { return new Vector3(0, 0.15f, -0.5f); } }
        public override Vector3 CameraFocusOffset { get { return new Vector3(0, 0.05f, 0); } }

        public State CurrentState { get { return currentState; } }

        #endregion

        #region Constructors

        public PlayerCharacterHand(Game game, Type levelType, PlayerCharacter playerCharacter)
        {
            this.game = game;

            ContentName = @"Models\Delta\DeltaHand";
            TargetName = FacingTargetSceneName;
            IsAutoTargetingEnabled = true;
            IsCollisionEnabled = true;

            IsVisible = false;

            facingTarget.PositionX = 1;

            swapableModel = new HandSwapableModel(this);

            string filename;

            // Real-world levels and their subclasses load the real-world hand meshes; every other
            // level type gets the data-world file.
            if (levelType == typeof(RealWorldLevelScreen) ||
                levelType.IsSubclassOf(typeof(RealWorldLevelScreen)))
            {
                filename = @"Content\Models\Delta\DeltaHandRealWorld.xml";
            }
            else
            {
                filename = @"Content\Models\Delta\DeltaHandDataWorld.xml";
            }

            Stream stream = File.OpenRead(filename);
            XmlSerializer serializer = new XmlSerializer(typeof(SkinnedModel), NonsentienceGame.SerializableTypes);
            SkinnedModel skinnedModel = serializer.Deserialize(stream) as SkinnedModel;
            stream.Close();

            this.Meshes = skinnedModel.Meshes;

            this.playerCharacter = playerCharacter;
            // Once the player detaches the hand, the handler makes this object visible and
            // controlled, which starts the detached branch of Update.
            playerCharacter.HandDetached += new EventHandler(playerCharacter_HandDetached);
        }

        #endregion

        #region Character Implementation

        public override void AddToScene(Scene scene, bool addPrimaryObject)
        {
            if (addPrimaryObject)
            {
                scene.AddObject(SceneName, null, this);
            }

            scene.AddObject(FacingTargetSceneName, null, facingTarget);

            scene.AddObject(SwapableModelSceneName, null, swapableModel);
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            base.LoadContent(device, content);

            idleAnimation = new AnimationController(game, Animations["Idle"]);
            runAnimation = new AnimationController(game, Animations["Run"]);

            // Both controllers are disabled first and only idle is re-enabled, so the hand begins
            // in the plain Idle pose with no blend.
            idleAnimation.Enabled = false;
            runAnimation.Enabled = false;

            idleAnimation.Enabled = true;

            RunAnimation(idleAnimation, null, 0);

            // The player's left wrist pose is exposed through AttachedBone, and the hand adds
            // itself to the player's AttachedObjects list.
            wristBonePose = playerCharacter.BonePoses["left_Wrist_BASE"];
            playerCharacter.AttachedObjects.Add(this);

            this.DefaultBoundingBox = new BoundingBox(new Vector3(-0.1f, 0, -0.1f),
                                                      new Vector3(0.1f, 0.1f, 0.1f));

        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            if (moveSound != null && !moveSound.IsDisposed)
            {
                moveSound.Stop(AudioStopOptions.Immediate);
            }

            if (idleAnimation != null) { idleAnimation.Dispose(); }
            if (runAnimation != null) { runAnimation.Dispose(); }
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            // Outside the game only the base update runs, with no physics, swap tracking or
            // animation states.
            if (!IsInGame) { base.Update(gameTime, device); return; }

            if (playerCharacter.IsHandDetached)
            {
                base.Update(gameTime, device);

                #region Update the target to face.

                // The facing target is held level with the hand before its velocity is set toward
                // desiredTargetPosition, so it only leads horizontally.
                desiredTargetPosition.Y = PositionY;
                facingTarget.PositionY = PositionY;
                facingTarget.Velocity = (desiredTargetPosition - facingTarget.Position) * turnStiffness;

                #endregion

                VelocityY += gravity;

                if (IsControlled)
                {
                    swapableModel.IsUsedInCollisions = false;
                    swapableModel.Position = this.Position;
                }
                else
                {
                    swapableModel.IsUsedInCollisions = true;
                    this.Position = swapableModel.Position;
                }

                switch (currentState)
                {
                    case State.Idle:
                        if (isNewState)
                        {
                            idleAnimation.Enabled = true;
                            RunAnimation(idleAnimation, null, 0);
                            isNewState = false;
                        }
                        break;

                    // Each Update adds 0.1 to blendFactor, so a transition takes about ten
                    // updates; on reaching 1 the old controller is disabled and the next state's
                    // setup runs on the following update.
                    case State.IdleToRun:
                        if (isNewState)
                        {
                            runAnimation.Enabled = true;
                            runAnimation.ElapsedTime = 0;
                            blendFactor = 0;
                            isNewState = false;
                        }

                        blendFactor += 0.1f;

                        if (blendFactor >= 1)
                        {
                            idleAnimation.Enabled = false;
                            currentState = State.Run;
                            isNewState = true;
                        }
                        else
                        {
                            RunAnimation(idleAnimation, runAnimation, blendFactor);
                        }
                        break;

                    // Mirrors IdleToRun with the two controllers swapped, resetting idle to its
                    // start and blending run out.
                    case State.RunToIdle:
                        if (isNewState)
                        {
                            idleAnimation.Enabled = true;
                            idleAnimation.ElapsedTime = 0;
                            blendFactor = 0;
                            isNewState = false;
                        }

                        blendFactor += 0.1f;

                        if (blendFactor >= 1)
                        {
                            runAnimation.Enabled = false;
                            currentState = State.Idle;
                            isNewState = true;
                        }
                        else
                        {
                            RunAnimation(runAnimation, idleAnimation, blendFactor);
                        }
                        break;

                    case State.Run:
                        if (isNewState)
                        {
                            runAnimation.Enabled = true;
                            runAnimation.SpeedFactor = 1;
                            RunAnimation(runAnimation, null, 0);
                            isNewState = false;
                        }
                        break;
                }
            }
            else
            {
                Position = attachedTransformation.Translation;
                swapableModel.Position = Position;
                base.Update(gameTime, device);
            }
        }

        protected override void RespondToCollision(Vector3 collisionPosition, Vector3 collisionNormal)
        {
            base.RespondToCollision(collisionPosition, collisionNormal);

            // Only surfaces whose normal points mostly upward (Y above 0.75) count as floor and
            // stop the fall; walls leave vertical velocity as it is.
            if (collisionNormal.Y > 0.75f)
            {
                VelocityY = 0;
            }
        }

        public override void HandleInput(Camera camera)
        {
            HandleMovement(camera);
        }

        #endregion

        #region Other Methods

        private void HandleMovement(Camera camera)
        {
            // moveAngle is updated by reference, and the return value says whether there is
            // movement input this frame.
            bool isMoving = ControlHelper.UpdateMoveAngle(ref moveAngle);

            // Adding movement.
            switch (currentState)
            {
                case State.Idle:
                    if (isMoving)
                    {
                        currentState = State.IdleToRun;
                        isNewState = true;
                    }

                    // Speed follows the blend during transitions: halfway through IdleToRun (blend
                    // 0.5) it is 0.5 × 0.95 = 0.475, and RunToIdle brings it back down the same
                    // way.
                    currentSpeed = 0;
                    break;
                case State.IdleToRun:
                    currentSpeed = blendFactor * runningSpeed;
                    break;
                case State.RunToIdle:
                    currentSpeed = (1 - blendFactor) * runningSpeed;
                    break;

                case State.Run:
                    if (!isMoving)
                    {
                        currentState = State.RunToIdle;
                        isNewState = true;
                    }

                    currentSpeed = runningSpeed;
                    break;
            }

            if (isMoving)
            {
                // The move cue starts only when none is live, so holding input keeps one sound
                // playing instead of restarting it each frame.
                if (moveSound == null || moveSound.IsDisposed)
                {
                    moveSound = AudioManager.PlayCue("HandMove");
                }
            }
            else
            {
                if(moveSound != null && !moveSound.IsDisposed)
                {
                    moveSound.Stop(AudioStopOptions.Immediate);
                }
            }

            // Handling the camera lock.
            if (isMoving)
            {
                // The camera's forward vector is flattened onto XZ, and its angle from -Z is added
                // to moveAngle so input is relative to the view. Forward along -Z adds 0, and
                // forward along +X gives acos(0) = π/2, which is negated to -π/2 because X is
                // positive.
                Vector3 normalizedForward = Vector3.Normalize(new Vector3(camera.Forward.X, 0, camera.Forward.Z));
                float lockAngle = (float)Math.Acos(Vector3.Dot(-Vector3.UnitZ, normalizedForward));

                if (normalizedForward.X > 0)
                {
                    lockAngle *= -1;
                }

                moveAngle += lockAngle;
            }

            // Setting up target.
            desiredTargetPosition.X = PositionX + (float)Math.Cos(moveAngle);
            // Angle 0 points along +X and π/2 along -Z, because Z uses sin(-angle); the velocity
            // below uses the same direction scaled by currentSpeed.
            desiredTargetPosition.Z = PositionZ + (float)Math.Sin(-moveAngle);

            // Impart velocity on the character.
            VelocityX = (float)Math.Cos(moveAngle) * currentSpeed;
            VelocityZ = (float)Math.Sin(-moveAngle) * currentSpeed;
        }

        #endregion

        void playerCharacter_HandDetached(object sender, EventArgs e)
        {
            // The detach cue plays at the hand, and from then on it is drawn and takes input.
            AudioManager.PlayCue("HandDetach", this);
            IsVisible = true;
            IsControlled = true;
        }

        public void ReattachHand()
        {
            IsControlled = false;
            IsVisible = false;
            swapableModel.IsUsedInCollisions = false;
        }

        public BonePose AttachedBone { get { return wristBonePose; } }
        public Matrix CombinedTransform { get { return attachedTransformation; } set { attachedTransformation = value; } }
        /// <summary>
        /// Identity means the hand adds no offset of its own on top of the attached bone.
        /// </summary>
        public Matrix LocalTransform { get { return Matrix.Identity; } }
    }
}
