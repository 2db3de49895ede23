/*
 * Implements a stationary turret character that watches for the player with a large detection
 * sphere, turns its head toward them and fires a particle stream that removes hit points while it
 * can see them. A three-state machine drives it: Idle fires on a visible living target, Fire falls
 * back to FireToIdle when the target dies, hides or leaves, and FireToIdle eases the head back to
 * rest over three seconds unless a visible target in range restarts firing. The sphere's enter and
 * leave events set the range flag and the target that Update reads, and IsCharacterVisible tests
 * the line to the target against the scene's other collision models. The fire cue is kept so it
 * can be stopped when firing ends or content unloads.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;
using XEngine;
using XEngine.Framework;
using XEngine.Framework.Audio;
using XEngine.Framework.Core;
using XEngine.Framework.Graphics;
using XEngine.Framework.Content;
using XEngine.Framework.Design;
using XEngine.Framework.Network;
using XEngine.Framework.Input;

namespace Nonsentience
{
    [XmlSerializable]
    public class TourettesTurret : Character
    {
        #region Constants

        /// <summary>
        /// The number of seconds it takes for the turret to lower
        /// its head after firing.
        /// </summary>
        const float fireToIdleTransitionTime = 3.0f;

        /// <summary>
        /// The amount of damage the turret inflicts with each hit.
        /// </summary>
        const int hitPointsPerHit = 1;

        /// <summary>
        /// The number of seconds between times when the Tourette's Turret speaks.
        /// </summary>
        const double timeBetweenDialog = 15.0;

        #endregion

        #region State

        enum State : int
        {
            Idle = 0,
            Fire = 1,
            FireToIdle = 2,
        }

        #endregion

        #region Fields

        State state;

        Sphere detectionSphere = new Sphere();

        BonePose headPose;

        /// <summary>
        /// Set on sphere entry and kept after leaving, so the FireToIdle head turn can still track
        /// the last target.
        /// </summary>
        Character fireTarget;

        /// <summary>
        /// The head bone's default translation, kept so each frame's head rotation can be rebuilt
        /// without losing the joint's offset.
        /// </summary>
        Matrix headTranslation;

        float transitionTime;

        TargetableModel collisionModel = new TargetableModel("Models\\TourettesTurret\\TourettesTurretCollision");

        TurretParticleSystem particleSystem = new TurretParticleSystem();

        bool isCharacterInRange;

        /// <summary>
        /// Set once the collision model's bounding box has been scaled, so the scaling is not
        /// applied a second time.
        /// </summary>
        bool isBoundingBoxSet;

        // We store the cue that's playing so that we can stop it if
        // the player leaves the radius of the turret.
        Cue fireSound;
        #endregion

        #region Initialization

        public TourettesTurret()
        {
            Construct();
        }

        public TourettesTurret(string modelName)
            : base(modelName)
        {
            Construct();
        }

        /// <summary>
        /// The copy gets its own detection sphere, handlers and helpers from Construct, and keeps
        /// the turret's scale.
        /// </summary>
        public TourettesTurret(TourettesTurret turret)
            : base(turret)
        {
            Construct();
            Scale = turret.Scale;
        }

        void Construct()
        {
            Scale = new Vector3(0.075f);
            SoundRange = 7.5f;
            // The sphere is raised 5 units and sized 500 on each axis; its events are the only
            // place the range flag and target are set.
            detectionSphere.PositionY = 5;
            detectionSphere.Size = new Vector3(500);
            detectionSphere.ObjectEnter += new BoundingVolume.IntersectionEventHandler(detectionSphere_ObjectEnter);
            detectionSphere.ObjectLeave += new BoundingVolume.IntersectionEventHandler(detectionSphere_ObjectLeave);
            collisionModel.IsVisible = false;
            collisionModel.OverlayName = "Tourette's Turret";
            particleSystem.IsFiring = false;
        }

        /// <summary>
        /// All helper objects share the instance count in their names and are parented to this
        /// turret's Name, which IsCharacterVisible later uses to skip the turret's own collision
        /// model. The sphere is registered here only with the player object.
        /// </summary>
        public override void AddToScene(Scene scene, bool addPrimaryObject)
        {
            int objectIndex = Character.InstanceCount;

            if (addPrimaryObject)
                scene.AddObject("tourettesTurret" + objectIndex, null, this);

            scene.AddObject("tourettesTurretDetection" + objectIndex, Name, detectionSphere);
            scene.AddObject("tourettesTurretCollision" + objectIndex, Name, collisionModel);
            scene.AddObject("tourettesTurretParticleSystem" + objectIndex, Name, particleSystem);

            detectionSphere.RegisterTestObject(scene.GetObject(PlayerCharacter.SceneName));
        }

        #endregion

        #region Public Methods

        public override void HandleInput(Camera camera)
        {
        }

        public override void LoadContent(GraphicsDevice device, ContentManager content)
        {
            // In game, the mesh list comes from the real-world XML model description, deserialized
            // with the registered serializable types, and replaces Meshes before base.LoadContent
            // runs.
            if (IsInGame)
            {
                ContentName = "Models\\TourettesTurret\\TourettesTurret";
                Stream fileStream = File.OpenRead(
                            "Content\\Models\\TourettesTurret\\TourettesTurretRealWorld.xml");
                System.Xml.Serialization.XmlSerializer serializer = new
                    System.Xml.Serialization.XmlSerializer(typeof(SkinnedModel), 
                    NonsentienceGame.SerializableTypes);
                SkinnedModel skinnedModel = serializer.Deserialize(fileStream)
                                                                       as SkinnedModel;
                fileStream.Close();
                Meshes = skinnedModel.Meshes;
            }
            base.LoadContent(device, content);

            CurrentAnimationName = "Idle";
            // Requires a bone named joint1; this is the head that Update rotates toward the
            // target.
            headPose = BonePoses["joint1"];
            headTranslation = Matrix.CreateTranslation(headPose.DefaultTransform.Translation);
            particleSystem.PositionY = 10;
        }

        public override void UnloadContent()
        {
            base.UnloadContent();

            // Stop the sound if it's still playing.
            if (fireSound != null && !fireSound.IsDisposed)
            {
                fireSound.Stop(AudioStopOptions.Immediate);
            }
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);

            if (!IsInGame)
                return;

            // The box is scaled in the first in-game update rather than at load; with Scale 0.075
            // a Max of (100, 200, 100) becomes (7.5, 15, 7.5).
            if (!isBoundingBoxSet)
            {
                collisionModel.DefaultBoundingBox = new BoundingBox(
                    collisionModel.DefaultBoundingBox.Min * Scale,
                    collisionModel.DefaultBoundingBox.Max * Scale);
                isBoundingBoxSet = true;
            }

            if (isCharacterInRange)
            {
                switch (state)
                {
                    case State.Idle:
                        if (fireTarget.IsAlive && IsCharacterVisible())
                            StartFiring();
                        break;

                    case State.Fire:
                        if (!fireTarget.IsAlive || !IsCharacterVisible())
                            StopFiring();
                        break;

                    case State.FireToIdle:
                        if (fireTarget.IsAlive && IsCharacterVisible())
                            StartFiring();
                        break;
                }
            }

            if (state == State.Fire || state == State.FireToIdle)
            {
                Vector3 direction = fireTarget.Position - Position;
                // Atan alone covers only the front half, so Pi is added when the target is behind:
                // direction (1, 0, -1) gives atan(-1) = -Pi/4, then 3Pi/4. Angles thus fall
                // between -Pi/2 and 3Pi/2.
                float angle = (float)Math.Atan(direction.X / direction.Z);
                if (direction.Z < 0) angle += MathHelper.Pi;

                if (this.state == State.FireToIdle)
                {
                    transitionTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (transitionTime > fireToIdleTransitionTime)
                    {
                        state = State.Idle;
                        CurrentAnimationName = "Idle";
                        return;
                    }
                    else
                    {
                        // The head eases toward whichever rest angle, 0 or 2Pi, is nearer within
                        // that range; after 1.5 s amount is 0.5, so smoothstep puts the head
                        // halfway back.
                        float amount = transitionTime / fireToIdleTransitionTime;
                        if (angle > MathHelper.Pi)
                            angle = MathHelper.SmoothStep(angle, MathHelper.TwoPi, amount);
                        else angle = MathHelper.SmoothStep(angle, 0, amount);
                    }
                }

                // The yaw is taken relative to the turret's own orientation, and the stored
                // translation keeps the head on its joint.
                headPose.DefaultTransform = Matrix.CreateRotationY(angle - OrientationY) *
                    headTranslation;
                particleSystem.ParticleScale = ScaleX;
                particleSystem.OrientationY = angle;
                // Hits are counted each frame while in Fire or FireToIdle and subtracted directly
                // from the target's hit points.
                int hitCount = particleSystem.GetTargetHitCount(fireTarget);
                fireTarget.HitPoints -= hitCount;
            }
            else
            {
                if (IsInSoundRange())
                {
                    if (TimeSinceLastSound.TotalSeconds > timeBetweenDialog)
                        PlaySound("TourettesSpeak");
                }
            }
        }

        #endregion

        #region Private Methods

        void detectionSphere_ObjectEnter(object sender,
            BoundingVolume.IntersectionEventArgs e)
        {
            isCharacterInRange = true;
            fireTarget = e.IntersectingObject as Character;
        }

        /// <summary>
        /// Only Fire needs stopping; in FireToIdle the head keeps easing back, and with the range
        /// flag cleared Update no longer restarts firing.
        /// </summary>
        void detectionSphere_ObjectLeave(object sender,
            BoundingVolume.IntersectionEventArgs e)
        {
            isCharacterInRange = false;
            if (state == State.Fire)
                StopFiring();
        }

        /// <summary>
        /// Each collision model is tested in its own local space, so both ends of the
        /// turret-to-target segment are moved through its inverse transform, and any hit means the
        /// view is blocked. A scene with no other collision models always counts as visible.
        /// </summary>
        bool IsCharacterVisible()
        {
            float dist;
            Vector3 normal;
            Vector2 textureCoordinates;
            foreach (CollisionModel collisionModel in ParentScene.CollisionModels)
            {
                if (collisionModel.ParentObjectName == Name)
                    continue;

                Vector3 start = Vector3.Transform(Position,
                    collisionModel.InverseTransformation);
                Vector3 end = Vector3.Transform(fireTarget.Position,
                    collisionModel.InverseTransformation);
                if (collisionModel.CollisionMesh.PointIntersect(start, end, out dist,
                    out normal, out textureCoordinates))
                {
                    return false;
                }
            }

            return true;
        }

        void StartFiring()
        {
            state = State.Fire;
            CurrentAnimationName = "Fire";
            headPose.CurrentController = null;
            particleSystem.IsFiring = true;
            // Ideally, we'd only play the sound once, when the turret shifts from its Idle state
            // to firing, but the original game had a bug which caused the sound to be played
            // again when the character reenters the radius of the turret. We don't want to
            // replace that sound with the one which was supposed to appear in the original game.
            if (fireSound == null || fireSound.IsDisposed)
                fireSound = AudioManager.PlayCue("TurretFire", this);
        }

        /// <summary>
        /// transitionTime starts from zero so each FireToIdle lasts the full three seconds, and the
        /// fire cue is cut off immediately.
        /// </summary>
        void StopFiring()
        {
            state = State.FireToIdle;
            CurrentAnimationName = "Idle";
            headPose.CurrentController = null;
            particleSystem.IsFiring = false;
            transitionTime = 0;

            // Stop the turret from making sound.
            if (fireSound != null && !fireSound.IsDisposed)
            {
                fireSound.Stop(AudioStopOptions.Immediate);
            }
        }

        #endregion
    }
}
