using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XEngine.Framework.Graphics;
using XEngine.Framework.Audio;
using System.ComponentModel;
using System.Xml.Serialization;
using XEngine.Framework.Design;

namespace Nonsentience
{
    /// <summary>
    /// Represents a character.
    /// </summary>
    [XmlSerializable()]
    public abstract class Character : SkinnedModel
    {
        /// <summary>
        /// Shared across every Character subclass, so the numbers come from one sequence for all of
        /// them, starting at 1.
        /// </summary>
        private static int instanceCount;
        /// <summary>
        /// Both start at 100, so a new Character is at full health; regenRate is in hit points per
        /// second.
        /// </summary>
        private float hitPoints = 100.0f, maxHitPoints = 100.0f, regenRate = 10.0f;
        private bool isControlled;
        private bool isInGame;
        /// <summary>
        /// Starts at zero, so a Character waits a full interval before its first timed sound.
        /// </summary>
        private TimeSpan timeSinceLastSound = TimeSpan.Zero;
        private float soundRange = 10.0f;

        /// <summary>
        /// An event that is raised when the health of this Character changes.
        /// </summary>
        public event EventHandler HealthChanged;
        /// <summary>
        /// An event that is raised when the health of this Character increases.
        /// </summary>
        public event EventHandler HealthIncreased;
        /// <summary>
        /// An event that is raised when the health of this Character decreases.
        /// </summary>
        public event EventHandler HealthDecreased;


        /// <summary>
        /// Initializes a new instance of the Character class.
        /// </summary>
        public Character()
        {
            // Characters built with no ScreenManager (for example in an editor or while
            // deserializing) are not in a game and skip regeneration and sound timing.
            isInGame = NonsentienceGame.ScreenManager != null;
        }

        /// <summary>
        /// Initializes a new instance of the Character class.
        /// </summary>
        public Character(string modelName)
            : base(modelName)
        {
            isInGame = NonsentienceGame.ScreenManager != null;
        }

        /// <summary>
        /// Initializes a new instance of the Character class.
        /// </summary>
        public Character(Character character)
            : base(character)
        {
            // The copy keeps the source's flag rather than checking ScreenManager again.
            isInGame = character.isInGame;
        }

        public override void Update(GameTime gameTime, GraphicsDevice device)
        {
            base.Update(gameTime, device);
            // Outside a game nothing regenerates and the sound timer is frozen.
            if (!isInGame)
                return;
            // Dead characters never regenerate; a Character at zero stays dead until HitPoints is
            // set directly.
            if (Health > 0.0f)
            {
                var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Only the upper end of this clamp matters, since the result is never negative for
                // a non-negative rate. Example: 10 per second at 60 frames gives about 0.167 per
                // frame. The HitPoints setter clamps the total to maxHitPoints, so a full
                // Character raises no events.
                HitPoints += MathHelper.Clamp(regenRate * elapsed, 0.0f, maxHitPoints);
            }
            timeSinceLastSound += gameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Each read increments the counter, so read it once per object and keep the value.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        protected static int InstanceCount { get { return ++instanceCount; } }

        /// <summary>
        /// Represents a chain of events that occur when this Character dies.
        /// </summary>
        public virtual void OnDeath() { }

        /// <summary>
        /// Adds this Character to the specified Scene.
        /// </summary>
        public abstract void AddToScene(Scene scene, bool addPrimaryObject);

        /// <summary>
        /// Updates this Character based on the current input.
        /// </summary>
        public abstract void HandleInput(Camera camera);

        /// <summary>
        /// Gets whether this Character is currently targeting something.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public virtual bool IsTargeting { get { return false; } }

        /// <summary>
        /// Gets whether this Character is moving.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public bool IsMoving { get { return VelocityX != 0.0f || VelocityZ != 0.0f; } }

        /// <summary>
        /// Gets the scalar that should be applied to CameraOffset.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public virtual float CameraScale { get { return 1.0f; } }
        /// <summary>
        /// Gets the offset between this Character and the position of the Camera.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public virtual Vector3 CameraOffset { get { return Vector3.UnitZ; } }
        /// <summary>
        /// Gets the offset between this Character and the point the Camera should face.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public virtual Vector3 CameraFocusOffset { get { return Vector3.Zero; } }

        /// <summary>
        /// Gets or sets the amounts of damage that can be withstood before death.
        /// </summary>
        /// <value>Greater than or equal to 0.0f and less than or equal to MaxHitPoints.</value>
        [Browsable(false), XmlIgnore()]
        public float HitPoints
        {
            get { return this.hitPoints; }
            set
            {
                // The old value is kept so the events fire only on a real change; setting the same
                // or an out-of-range value that clamps to the current one raises nothing.
                float oldHitPoints = this.hitPoints;
                this.hitPoints = MathHelper.Clamp(value, 0.0f, this.maxHitPoints);

                // HealthChanged always fires before the more specific event, and only after the
                // new value is stored, so handlers see the updated HitPoints.
                if (this.hitPoints > oldHitPoints)  // healed
                {
                    if (HealthChanged != null)
                        HealthChanged(this, EventArgs.Empty);
                    if (HealthIncreased != null)
                        HealthIncreased(this, EventArgs.Empty);
                }
                else if (this.hitPoints < oldHitPoints)  // damaged
                {
                    if (HealthChanged != null)
                        HealthChanged(this, EventArgs.Empty);
                    if (HealthDecreased != null)
                        HealthDecreased(this, EventArgs.Empty);

                    // OnDeath runs only on a drop, so setting zero when already at zero does not
                    // call it again; after the event handlers.
                    if (this.hitPoints <= 0)
                        OnDeath();
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum amount of hit points this Character can have.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public float MaxHitPoints
        {
            get { return this.maxHitPoints; }
            // Lowering this does not clamp the current hitPoints, so Health can exceed 1 until
            // HitPoints is next set.
            protected set { this.maxHitPoints = value; }
        }

        /// <summary>
        /// Gets or sets the amount of hit points that are regenerated per second.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public float RegenRate
        {
            get { return this.regenRate; }
            protected set { this.regenRate = value; }
        }

        /// <summary>
        /// Gets a value representing the health of this Character.
        /// </summary>
        /// <value>Greater than or equal to 0.0f and less than or equal to 1.0f.</value>
        [Browsable(false), XmlIgnore()]
        public float Health { get { return this.hitPoints / this.maxHitPoints; } }

        /// <summary>
        /// Gets whether this Character is alive.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public bool IsAlive { get { return this.hitPoints > 0.0f; } }

        /// <summary>
        /// Gets or sets whether this Character's movement is controlled by input.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        public bool IsControlled
        {
            get { return this.isControlled; }
            set { this.isControlled = value; }
        }

        /// <summary>
        /// Gets whether this Character was created while a game is running.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        protected bool IsInGame { get { return isInGame; } }

        /// <summary>
        /// Gets the amount of time elapsed since this Character last played a sound.
        /// </summary>
        [XmlIgnore, Browsable(false)]
        protected TimeSpan TimeSinceLastSound { get { return timeSinceLastSound; } }
        /// <summary>
        /// Gets or sets the maximum distance from a sound this Character can hear the sound from.
        /// </summary>
        [Browsable(false), XmlIgnore()]
        protected float SoundRange
        {
            get { return this.soundRange; }
            set { this.soundRange = value; }
        }

        /// <summary>
        /// The blend factor is only written when there is a blend controller; with null the bones
        /// keep their previous factor.
        /// </summary>
        protected void RunAnimation(Xclna.Xna.Animation.AnimationController controller, Xclna.Xna.Animation.AnimationController blendController, float blendFactor)
        {
            foreach (var pose in BonePoses)
            {
                pose.CurrentController = controller;
                pose.CurrentBlendController = blendController;
                if (blendController != null)
                    pose.BlendFactor = blendFactor;
            }
        }

        protected void PlaySound(string cueName)
        {
            AudioManager.PlayCue(cueName, this);
            // Resets the timer that subclasses use to space out their timed sounds.
            timeSinceLastSound = TimeSpan.Zero;
        }

        /// <summary>
        /// Needs ParentScene and its Camera set; distance is compared inclusively against
        /// SoundRange.
        /// </summary>
        public bool IsInSoundRange() { return Vector3.Distance(ParentScene.Camera.Position, this.Position) <= soundRange; }
    }
}
