using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xclna.Xna.Animation;
using XEngine.Framework.Audio;
using XEngine.Framework.Graphics;
using XEngine.Framework.Graphics.ModelX;
using XEngine.Framework.GameState;

namespace Nonsentience
{
	/// <summary>
	/// Defines the player character.
	/// </summary>
	public class PlayerCharacter : Character
	{
		#region Delegates

		/// <summary>
		/// A delegate for an ability method.
		/// </summary>
		public delegate void AbilityMethod();

		#endregion

		#region Enums

		/// <summary>
		/// The state of the player character.
		/// </summary>
		public enum State
		{
			Idle,
			IdleToWalk,
			WalkToIdle,
			Walk,
			WalkToRun,
			RunToWalk,
			Run,
			ToStrafeLeft,
			ToStrafeRight,
			StrafeLeft,
			StrafeRight,
			StrafeToIdle,
			StrafeToWalk,
			StrafeToRun,
			ToCrouch,
			Crouch,
			ToJump,
			Jump,
			Land,
			DetachIntro,
			DetachOutro,
			ActionIntro,
			ActionOutro,
			SwapIntro,
			SwapOutro,
			Death,
			DeathToMenu,
			EndMenu,
		}

		#endregion
		
		#region Events

		/// <summary>
		/// An event handler for when the targeted model changes.
		/// </summary>
		public event EventHandler TargetedModelChanged;

		/// <summary>
		/// An event handler for when the player hand has been detached.
		/// </summary>
		public event EventHandler HandDetached;

		/// <summary>
		/// An event handler for when the player performs an action.
		/// </summary>
		public event EventHandler PerformedAction;

		#endregion

		#region Fields
		
		public static readonly string SceneName = "playerCharacter";
		public static readonly string FacingTargetSceneName = "playerCharacterFacingTarget";

		const float turnStiffness = 10.0f;
		const float walkingSpeed = 0.5539f;
		const float runningSpeed = 1.913f;
		const float jumpingSpeed = 2.0f;
		const float strafeSpeed = 1.4781f;
		const float gravity = -0.1f;
		const float jumpForce = 2.5f;
		const double strafeThreshold = 0.75;
		const double timeBetweenHitSounds = 2.0;
		const double timeBetweenStepsWalking = 0.5;
		const double timeBetweenStepsRunning = 0.333;
		const double timeBetweenStepsStrafing = 0.417;

		ObjectX facingTarget = new ObjectX();
		Vector3 desiredTargetPosition = Vector3.Zero;

		Game game;
		Camera playerCamera;
		TargetableModel targetedModel;

		bool isOnGround = true;
		bool isMovingForward = true;
		bool isNewState;
		bool isHandDetached = false;

		float moveAngle;
		float blendFactor;
		float currentSpeed;
		
		TimeSpan timeSinceLastStepSound = TimeSpan.Zero;
		
		State currentState;

		AnimationController movementController;
		AnimationController idleAnimation;
		AnimationController walkAnimation;
		AnimationController runAnimation;
		AnimationController strafeLeftAnimation;
		AnimationController strafeRightAnimation;
		AnimationController crouchAnimation;
		AnimationController toJumpAnimation, jumpAnimation, landAnimation;
		AnimationController detachIntroAnimation, detachOutroAnimation;
		AnimationController actionIntroAnimation, actionOutroAnimation;
		AnimationController swapIntroAnimation, swapOutroAnimation;
		AnimationController deathAnimation;
		Mesh handMesh;

		AbilityMethod abilityMethod;
		
		#endregion
		
		#region Construction and Destruction

		/// <summary>
		/// Constructs the player character.
		/// </summary>
		/// <param name="game">The game to bind this component to.</param>
		/// <param name="levelType">The type of level the character is in.</param>
		public PlayerCharacter(Game game, Type levelType)
		{
			this.game = game;

			HealthDecreased += new EventHandler(PlayerCharacter_HealthDecreased);

			this.ContentName = @"Models\Delta\Delta";
			
			IsControlled = true;
			TargetName = FacingTargetSceneName;
			IsAutoTargetingEnabled = true;
			IsCollisionEnabled = true;
			
			facingTarget.PositionX = 1.0f;

			string xmlStateFilename;
			// Picks the real-world or data-world model state by level type, including subclasses.
			// Every other level type uses the data-world file.
			if (levelType == typeof(RealWorldLevelScreen) || levelType.IsSubclassOf(typeof(RealWorldLevelScreen)))
				xmlStateFilename = @"Content\Models\Delta\DeltaRealWorld.xml";
			else
				xmlStateFilename = @"Content\Models\Delta\DeltaDataWorld.xml";

			// Construct from model state XML
			Stream stream = File.OpenRead(xmlStateFilename);
			XmlSerializer serializer = new XmlSerializer(typeof(SkinnedModel), NonsentienceGame.SerializableTypes);
			SkinnedModel skinnedModel = serializer.Deserialize(stream) as SkinnedModel;
			stream.Close();
			// Only the meshes are taken from the deserialized model. The file is read
			// synchronously during construction.
			Meshes = skinnedModel.Meshes;
		}
		
		/// <summary>
		/// Hit sounds are throttled by the base class's sound timer, so damage within 2 seconds of
		/// any sound stays silent.
		/// </summary>
		void PlayerCharacter_HealthDecreased(object sender, EventArgs e)
		{
			// Only play sounds if the last hit sound has finished
			if (TimeSinceLastSound.TotalSeconds > timeBetweenHitSounds)
				PlaySound("DeltaHit");
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Adds the player character to the specified scene.
		/// </summary>
		/// <param name="scene">The scene to add the player to.</param>
		/// <param name="addPrimaryObject">Set to true to add the primary object to the scene,
		/// false to just add the supporting objects (such as the facing target).</param>
		public override void AddToScene(Scene scene, bool addPrimaryObject)
		{
			// Add the player character object if desired
			if (addPrimaryObject)
				scene.AddObject(SceneName, null, this);

			// Add the facing target
			scene.AddObject(FacingTargetSceneName, null, facingTarget);
		}

		/// <summary>
		/// Loads the content for the player character.
		/// </summary>
		/// <param name="device">The graphics device.</param>
		/// <param name="content">The content manager.</param>
		public override void LoadContent(GraphicsDevice device, Microsoft.Xna.Framework.Content.ContentManager content)
		{
			base.LoadContent(device, content);
			
			// Add the animations
			idleAnimation = new AnimationController(game, Animations["Idle"]);
			walkAnimation = new AnimationController(game, Animations["Walk"]);
			runAnimation = new AnimationController(game, Animations["Run"]);
			strafeLeftAnimation = new AnimationController(game, Animations["StrafeLeft"]);
			strafeRightAnimation = new AnimationController(game, Animations["StrafeRight"]);
			crouchAnimation = new AnimationController(game, Animations["Crouch"]);
			toJumpAnimation = new AnimationController(game, Animations["ToJump"]);
			jumpAnimation = new AnimationController(game, Animations["Jump"]);
			landAnimation = new AnimationController(game, Animations["Land"]);
			detachIntroAnimation = new AnimationController(game, Animations["DetachIntro"]);
			detachOutroAnimation = new AnimationController(game, Animations["DetachOutro"]);
			actionIntroAnimation = new AnimationController(game, Animations["ActionIntro"]);
			actionOutroAnimation = new AnimationController(game, Animations["ActionOutro"]);
			swapIntroAnimation = new AnimationController(game, Animations["SwapIntro"]);
			swapOutroAnimation = new AnimationController(game, Animations["SwapOutro"]);
			deathAnimation = new AnimationController(game, Animations["Death"]);
			
			// Stop all the animations
			idleAnimation.Enabled = false;
			walkAnimation.Enabled = false;
			runAnimation.Enabled = false;
			strafeLeftAnimation.Enabled = false;
			strafeRightAnimation.Enabled = false;
			crouchAnimation.Enabled = false;
			toJumpAnimation.Enabled = false;
			jumpAnimation.Enabled = false;
			landAnimation.Enabled = false;
			detachIntroAnimation.Enabled = false;
			detachOutroAnimation.Enabled = false;
			actionIntroAnimation.Enabled = false;
			actionOutroAnimation.Enabled = false;
			swapIntroAnimation.Enabled = false;
			swapOutroAnimation.Enabled = false;
			deathAnimation.Enabled = false;

			// Initialize walk animation
			walkAnimation.SpeedFactor = 0.0;
			
			// Initialize run animation
			runAnimation.SpeedFactor = 0.0;
			
			// Init jump animation
			toJumpAnimation.IsLooping = false;
			toJumpAnimation.AnimationEnded += new EventHandler(toJumpAnimation_AnimationEnded);
			
			// Init land animation
			landAnimation.IsLooping = false;
			
			// Init detach intro animation
			detachIntroAnimation.IsLooping = false;
			detachIntroAnimation.AnimationEnded += new EventHandler(detachIntroAnimation_AnimationEnded);
			
			// Init detach outro animation
			detachOutroAnimation.IsLooping = false;
			
			// Init action animations
			actionIntroAnimation.IsLooping = false;
			actionIntroAnimation.AnimationEnded += new EventHandler(actionIntroAnimation_AnimationEnded);
			actionOutroAnimation.IsLooping = false;
			actionOutroAnimation.AnimationEnded += new EventHandler(actionOutroAnimation_AnimationEnded);
			
			// Init ability animations
			swapIntroAnimation.IsLooping = false;
			swapIntroAnimation.AnimationEnded += new EventHandler(swapIntroAnimation_AnimationEnded);
			swapOutroAnimation.IsLooping = false;
			swapOutroAnimation.AnimationEnded += new EventHandler(swapOutroAnimation_AnimationEnded);

			// Init death animation
			deathAnimation.IsLooping = false;

			// Set the default pose to be the idle animation
			idleAnimation.Enabled = true;
			// Idle must be set as the movement controller here, since later blends and the Land
			// state read it before any other state has set it.
			RunAnimation(idleAnimation, null, 0.0f);
			movementController = idleAnimation;

			// Get the hand mesh
			handMesh = Meshes.Find(IsHandMesh);
			
			// Setup default bounding box
			DefaultBoundingBox = new BoundingBox(new Vector3(-0.175f, 0.0f, -0.175f),
				new Vector3(0.175f, 1.1f, 0.175f));
		}
		
		/// <summary>
		/// Unloads the content for the player character.
		/// </summary>
		public override void UnloadContent()
		{
			base.UnloadContent();
			
			if (idleAnimation != null)
				idleAnimation.Dispose();
			if (walkAnimation != null)
				walkAnimation.Dispose();
			if (runAnimation != null)
				runAnimation.Dispose();
			if (strafeLeftAnimation != null)
				strafeLeftAnimation.Dispose();
			if (strafeRightAnimation != null)
				strafeRightAnimation.Dispose();
			if (crouchAnimation != null)
				crouchAnimation.Dispose();
			if (toJumpAnimation != null)
				toJumpAnimation.Dispose();
			if (jumpAnimation != null)
				jumpAnimation.Dispose();
			if (landAnimation != null)
				landAnimation.Dispose();
			if (detachIntroAnimation != null)
				detachIntroAnimation.Dispose();
			if (detachOutroAnimation != null)
				detachOutroAnimation.Dispose();
			if (actionIntroAnimation != null)
				actionIntroAnimation.Dispose();
			if (actionOutroAnimation != null)
				actionOutroAnimation.Dispose();
			if (swapIntroAnimation != null)
				swapIntroAnimation.Dispose();
			if (swapOutroAnimation != null)
				swapOutroAnimation.Dispose();
			if (deathAnimation != null)
				deathAnimation.Dispose();
		}

		bool IsHandMesh(Mesh mesh)
		{
			return mesh.Name == "left_hand";
		}
		
		/// <summary>
		/// Updates the object.
		/// </summary>
		/// <param name="gameTime">The game time.</param>
		/// <param name="device">The graphics device.</param>
		public override void Update(GameTime gameTime, GraphicsDevice device)
		{
			base.Update(gameTime, device);
			
			// Don't do this stuff if it's not currently in-game
			if (!IsInGame)
				return;

			// Keep track of when the last step sound was played
			timeSinceLastStepSound += gameTime.ElapsedGameTime;

			// Stabilize the facing target
			desiredTargetPosition.Y = PositionY;
			facingTarget.PositionY = PositionY;
			// A spring pulls the facing target toward its desired point at stiffness 10. It is
			// kept at the player's height so turning stays level.
			facingTarget.Velocity = (desiredTargetPosition - facingTarget.Position) * turnStiffness;
			
			// Apply gravity
			VelocityY += gravity;

			// Do looping animations
			switch (currentState)
			{
				case State.Idle:
					if (isNewState)
					{
						idleAnimation.Enabled = true;
						RunAnimation(idleAnimation, null, 0.0f);
						movementController = idleAnimation;
						isNewState = false;
					}
					break;
				case State.IdleToWalk:
					if (isNewState)
					{
						walkAnimation.Enabled = true;
						walkAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						idleAnimation.Enabled = false;
						currentState = State.Walk;
						isNewState = true;
					}
					else
					{
						// Advance the walking animation
						AdvanceAnimation(walkAnimation, gameTime);
						
						// Run the animations
						RunAnimation(idleAnimation, walkAnimation, blendFactor);
					}
					break;
				case State.WalkToIdle:
					if (isNewState)
					{
						idleAnimation.Enabled = true;
						idleAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						walkAnimation.Enabled = false;
						currentState = State.Idle;
						isNewState = true;
					}
					else
					{
						// Advance the walking animation
						AdvanceAnimation(walkAnimation, gameTime);
						
						// Run the animations
						RunAnimation(walkAnimation, idleAnimation, blendFactor);
					}
					break;
				case State.Walk:
					if (isNewState)
					{
						walkAnimation.Enabled = true;
						RunAnimation(walkAnimation, null, 0.0f);
						movementController = walkAnimation;
						isNewState = false;
					}
					AdvanceAnimation(walkAnimation, gameTime);
					break;
				case State.WalkToRun:
					if (isNewState)
					{
						runAnimation.Enabled = true;
						
						// Set the starting positions to be the same.
						runAnimation.ElapsedTime = 0;
						
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.05f;
					if (blendFactor >= 1.0f)
					{
						walkAnimation.Enabled = false;
						currentState = State.Run;
						isNewState = true;
					}
					else
					{
						// Advance the walk animation
						AdvanceAnimation(walkAnimation, gameTime);
						
						// Advance runAnimation to walkAnimation's position
						double factor = (double)walkAnimation.ElapsedTime / walkAnimation.Duration;
						// Keeps the run clip at the same fraction of its cycle as the walk clip,
						// so feet line up during the blend. At 40% through a 1.0s walk, a 0.6s run
						// is set to 0.24s.
						runAnimation.ElapsedTime = (long)(factor * runAnimation.Duration);
						
						// Run the animations
						RunAnimation(walkAnimation, runAnimation, blendFactor);
					}
					break;
				case State.RunToWalk:
					if (isNewState)
					{
						walkAnimation.Enabled = true;
						
						// Set the starting positions to be the same.
						walkAnimation.ElapsedTime = 0;
						
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.05f;
					if (blendFactor >= 1.0f)
					{
						runAnimation.Enabled = false;
						currentState = State.Walk;
						isNewState = true;
					}
					else
					{
						// Advance the run animation
						AdvanceAnimation(runAnimation, gameTime);
						
						// Advance walkAnimation to runAnimation's position
						double factor = (double)runAnimation.ElapsedTime / runAnimation.Duration;
						// Mirrors the walk-to-run sync: the walk clip follows the run clip's phase
						// so the cross-fade doesn't snap the legs.
						walkAnimation.ElapsedTime = (long)(factor * walkAnimation.Duration);
						
						// Run the animations
						RunAnimation(runAnimation, walkAnimation, blendFactor);
					}
					break;
				case State.Run:
					if (isNewState)
					{
						runAnimation.Enabled = true;
						RunAnimation(runAnimation, null, 0.0f);
						movementController = runAnimation;
						isNewState = false;
					}
					AdvanceAnimation(runAnimation, gameTime);
					break;
				case State.ToStrafeLeft:
					if (isNewState)
					{
						strafeLeftAnimation.Enabled = true;
						strafeLeftAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						// The old movement clip is disabled only after the blend, and strafing
						// then becomes the movement controller that later blends and Land use.
						movementController.Enabled = false;
						movementController = strafeLeftAnimation;
						currentState = State.StrafeLeft;
						isNewState = true;
					}
					else
					{
						// Run the animations
						RunAnimation(movementController, strafeLeftAnimation, blendFactor);
					}
					break;
				case State.ToStrafeRight:
					if (isNewState)
					{
						strafeRightAnimation.Enabled = true;
						strafeRightAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						movementController.Enabled = false;
						movementController = strafeRightAnimation;
						currentState = State.StrafeRight;
						isNewState = true;
					}
					else
					{
						// Run the animations
						RunAnimation(movementController, strafeRightAnimation, blendFactor);
					}
					break;
				case State.StrafeLeft:
					if (isNewState)
					{
						strafeLeftAnimation.Enabled = true;
						RunAnimation(strafeLeftAnimation, null, 0.0f);
						movementController = strafeLeftAnimation;
						isNewState = false;
					}
					break;
				case State.StrafeRight:
					if (isNewState)
					{
						strafeRightAnimation.Enabled = true;
						RunAnimation(strafeRightAnimation, null, 0.0f);
						movementController = strafeRightAnimation;
						isNewState = false;
					}
					break;
				case State.StrafeToIdle:
					if (isNewState)
					{
						idleAnimation.Enabled = true;
						idleAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						movementController.Enabled = false;
						currentState = State.Idle;
						isNewState = true;
					}
					else
					{
						// Run the animations
						RunAnimation(movementController, idleAnimation, blendFactor);
					}
					break;
				case State.StrafeToWalk:
					if (isNewState)
					{
						walkAnimation.Enabled = true;
						walkAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						movementController.Enabled = false;
						currentState = State.Walk;
						isNewState = true;
					}
					else
					{
						// Advance the walking animation
						AdvanceAnimation(walkAnimation, gameTime);
						
						// Run the animations
						RunAnimation(movementController, walkAnimation, blendFactor);
					}
					break;
				case State.StrafeToRun:
					if (isNewState)
					{
						runAnimation.Enabled = true;
						runAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						movementController.Enabled = false;
						currentState = State.Run;
						isNewState = true;
					}
					else
					{
						AdvanceAnimation(runAnimation, gameTime);
						
						// Run the animations
						RunAnimation(movementController, runAnimation, blendFactor);
					}
					break;
				case State.ToCrouch:
					if (isNewState)
					{
						crouchAnimation.Enabled = true;
						crouchAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						movementController.Enabled = false;
						currentState = State.Crouch;
						isNewState = true;
					}
					else
					{
						// Run the animations
						RunAnimation(movementController, crouchAnimation, blendFactor);
					}
					break;
				case State.Crouch:
					if (isNewState)
					{
						crouchAnimation.Enabled = true;
						RunAnimation(crouchAnimation, null, 0.0f);
						isNewState = false;
					}
					break;
				case State.ToJump:
					if (isNewState)
					{
						toJumpAnimation.Enabled = true;
						toJumpAnimation.ElapsedTime = 0;
						RunAnimation(toJumpAnimation, null, 0.0f);
						isNewState = false;
					}
					break;
				case State.Jump:
					if (isNewState)
					{
						toJumpAnimation.Enabled = false;
						
						jumpAnimation.Enabled = true;
						jumpAnimation.ElapsedTime = 0;
						RunAnimation(jumpAnimation, null, 0.0f);
						isNewState = false;
					}
					break;
				case State.Land:
					if (isNewState)
					{
						jumpAnimation.Enabled = false;
						landAnimation.Enabled = true;
						movementController.Enabled = true;
						landAnimation.ElapsedTime = 0;
						movementController.ElapsedTime = 0;
						// Starts the blend at -0.1 rather than zero, so the landing pose holds
						// for one extra frame. That makes twelve 0.1 steps before the blend
						// reaches 1.
						blendFactor = -0.1f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						landAnimation.Enabled = false;
						// Returns to whichever looping state the movement controller belongs to by
						// parsing its animation name as a State. This only works while every clip
						// that can be the movement controller has a name matching a State member
						// ignoring case, such as Idle, Walk, Run, StrafeLeft or StrafeRight; any
						// other name throws.
						currentState = (State)Enum.Parse(typeof(State),movementController.AnimationSource.Name, true);
						isNewState = true;
					}
					else
					{
						RunAnimation(landAnimation, movementController, blendFactor);
					}
					break;
				case State.DetachIntro:
					if (isNewState)
					{
						detachIntroAnimation.Enabled = true;
						detachIntroAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						idleAnimation.Enabled = false;
						RunAnimation(detachIntroAnimation, null, 0.0f);
					}
					else
					{
						RunAnimation(idleAnimation, detachIntroAnimation, blendFactor);
					}
					break;
				case State.DetachOutro:
					if (isNewState)
					{
						detachIntroAnimation.Enabled = false;
						
						idleAnimation.Enabled = true;
						idleAnimation.ElapsedTime = 0;
						
						detachOutroAnimation.Enabled = true;
						detachOutroAnimation.ElapsedTime = 0;
						RunAnimation(detachOutroAnimation, null, 0.0f);
						blendFactor = 0.0f;
						isNewState = false;
					}
					// Waits for the non-looping outro to reach its full Duration before blending
					// back to idle.
					if (detachOutroAnimation.ElapsedTime >= detachOutroAnimation.Duration)
					{
						// Increment the blend factor
						blendFactor += 0.1f;
						if (blendFactor >= 1.0f)
						{
							detachOutroAnimation.Enabled = false;
							currentState = State.Idle;
							isNewState = true;
						}
						else
						{
							RunAnimation(detachOutroAnimation, idleAnimation, blendFactor);
						}
					}
					break;
				case State.ActionIntro:
					if (isNewState)
					{
						actionIntroAnimation.Enabled = true;
						actionIntroAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
					{
						RunAnimation(actionIntroAnimation, null, 0.0f);
					}
					else
					{
						RunAnimation(idleAnimation, actionIntroAnimation, blendFactor);
					}
					break;
				case State.ActionOutro:
					if (isNewState)
					{
						actionOutroAnimation.Enabled = true;
						actionOutroAnimation.ElapsedTime = 0;
						RunAnimation(actionOutroAnimation, null, 0.0f);
						blendFactor = 0.0f;
						isNewState = false;
					}
					// The outro's end handler disables the clip, and that is what starts the blend
					// back to Idle. Without that handler this state would never leave.
					if (!actionOutroAnimation.Enabled)
					{
						// Increment the blend factor
						blendFactor += 0.1f;
						if (blendFactor >= 1.0f)
						{
							currentState = State.Idle;
							isNewState = true;
						}
						else
						{
							RunAnimation(actionOutroAnimation, idleAnimation, blendFactor);
						}
					}
					break;
				case State.SwapIntro:
					if (isNewState)
					{
						swapIntroAnimation.Enabled = true;
						swapIntroAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;

						// Camera collision is turned off for the whole swap and turned back on
						// only when SwapOutro finishes its blend to Idle.
						if (playerCamera != null)
							playerCamera.IsCollisionEnabled = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
						RunAnimation(swapIntroAnimation, null, 0.0f);
					else
						RunAnimation(idleAnimation, swapIntroAnimation, blendFactor);
					break;
				case State.SwapOutro:
					if (isNewState)
					{
						swapOutroAnimation.Enabled = true;
						swapOutroAnimation.ElapsedTime = 0;
						RunAnimation(swapOutroAnimation, null, 0.0f);
						blendFactor = 0.0f;
						isNewState = false;
					}
					if (!swapOutroAnimation.Enabled)
					{
						// Increment the blend factor
						blendFactor += 0.1f;
						if (blendFactor >= 1.0f)
						{
							currentState = State.Idle;
							isNewState = true;

							if (playerCamera != null)
								playerCamera.IsCollisionEnabled = true;
						}
						else
						{
							RunAnimation(swapOutroAnimation, idleAnimation, blendFactor);
						}
					}
					break;
				case State.Death:
					if (isNewState)
					{
						deathAnimation.Enabled = true;
						deathAnimation.ElapsedTime = 0;
						blendFactor = 0.0f;
						isNewState = false;
					}
					
					// Increment the blend factor
					blendFactor += 0.1f;
					if (blendFactor >= 1.0f)
						RunAnimation(deathAnimation, null, 0.0f);
					else
						RunAnimation(movementController, deathAnimation, blendFactor);
					
					if (deathAnimation.ElapsedTime >= deathAnimation.Duration)
					{
						// isNewState is not set because DeathToMenu has no setup step.
						currentState = State.DeathToMenu;
					}
					break;
				case State.DeathToMenu:
					// Spawn the death menu
					NonsentienceGame.ScreenManager.AddScreen(new DeathScreen());

					// Make sure to update state
					currentState = State.EndMenu;
					break;
			}
		}

		void AdvanceAnimation(AnimationController animation, GameTime gameTime)
		{
			// Advance the animation, looping around if it reaches the end of the duration
			if (isMovingForward)
			{
				long futureElapsedTime = animation.ElapsedTime + gameTime.ElapsedGameTime.Ticks;
				if (futureElapsedTime > animation.Duration)
					futureElapsedTime -= animation.Duration;
				// Wraps forward past the end by subtracting one Duration, so a tick of 0.2s on a
				// 1.0s clip at 0.9s lands at 0.1s. Assumes a single frame never spans more than
				// one full Duration.
				animation.ElapsedTime = futureElapsedTime;
			}
			else
			{
				long futureElapsedTime = animation.ElapsedTime - gameTime.ElapsedGameTime.Ticks;
				// Playing backwards wraps below zero to the tail: at 0.1s with a 0.2s frame on a
				// 1.0s clip, the new time is 1.0 - 0.1 = 0.9s.
				if (futureElapsedTime < 0)
					futureElapsedTime = animation.Duration + futureElapsedTime;
				animation.ElapsedTime = futureElapsedTime;
			}
		}
		
		/// <summary>
		/// Handles input for this player character.
		/// </summary>
		/// <param name="camera">The camera to use.</param>
		public override void HandleInput(Camera camera)
		{
			if (!IsAlive)
				return;

			// Store the camera for later
			playerCamera = camera;

			HandleTargeting();
			HandleAction();
			HandleJump();
			HandleMovement(camera);
			HandleDetachHand();
		}

		void HandleTargeting()
		{
			Directions scrollDirection;
			bool newTarget = ControlHelper.NewTarget(out scrollDirection);
			bool cancelTarget = ControlHelper.CancelTarget();
			if (newTarget && !cancelTarget)
			{
				// Find all the targetable models in the scene
				List<TargetableModel> targetableModels = new List<TargetableModel>();
				foreach (CollisionModel collisionModel in ParentScene.CollisionModels)
				{
					if (collisionModel is TargetableModel && (collisionModel as TargetableModel).IsTargetable(this, true))
						targetableModels.Add(collisionModel as TargetableModel);
				}

				// Make sure to include the player's targeted model, even if it's no longer targetable.
				// This is to make sure the targeted model can be dropped if the view rotates it out of
				// targetable range.
				if (targetedModel != null && !targetableModels.Contains(targetedModel))
					targetableModels.Add(targetedModel);
				
				if (targetableModels.Count > 0)
				{
					// Sort by angle from center
					targetableModels.Sort(TargetableModelsComparison);

					if (targetedModel == null)
					{
						// Grab the first one since there is no target to use to scroll
						AudioManager.PlayCue("TargetShift");
						targetedModel = targetableModels[0];
					}
					else
					{
						// Find the current target and scroll to the left or right
						int targetIndex = targetableModels.IndexOf(targetedModel);
						if (targetIndex < 0)
						{
							cancelTarget = true;
						}
						else
						{
							// Scrolling wraps at both ends: Right past the last entry goes to
							// index 0, and Left before index 0 goes to the last entry.
							targetIndex = (scrollDirection == Directions.Right) ? targetIndex + 1 : targetIndex - 1;
							
							// Clamp to min and max
							if (targetIndex >= targetableModels.Count)
								targetIndex = 0;
							else if (targetIndex < 0)
								targetIndex = targetableModels.Count - 1;
							
							AudioManager.PlayCue("TargetShift");
							targetedModel = targetableModels[targetIndex];
						}
					}
				}
				else
				{
					cancelTarget = true;
				}
			}
			else if (targetedModel != null && !targetedModel.IsTargetable(this, false))
			{
				cancelTarget = true;
			}
			if (cancelTarget && targetedModel != null)
				targetedModel = null;
			
			// Raised on every target button press, even when the scroll lands on the same model,
			// and on every cancel.
			if (newTarget || cancelTarget)
			{
				// Let everyone know the player targeted something new
				if (TargetedModelChanged != null)
					TargetedModelChanged(this, EventArgs.Empty);
			}
			
			// Reorient the facing target
			if (targetedModel != null)
				desiredTargetPosition = targetedModel.AbsolutePosition;
		}
		
		int TargetableModelsComparison(TargetableModel a, TargetableModel b)
		{
			// Transform a and b into screen coordinates
			Camera camera = ParentScene.Camera;
			Matrix viewProjection = camera.ViewMatrix * camera.ProjectionMatrix;
			Vector3 screenCoordsA = Vector3.Transform(a.AbsolutePosition, viewProjection);
			Vector3 screenCoordsB = Vector3.Transform(b.AbsolutePosition, viewProjection);
			
			// Find the angle of each model from the center of the screen
			double angleA = Math.Acos(screenCoordsA.Z / Math.Sqrt(Math.Pow(screenCoordsA.Z, 2) + Math.Pow(screenCoordsA.X, 2)));
			double angleB = Math.Acos(screenCoordsB.Z / Math.Sqrt(Math.Pow(screenCoordsB.Z, 2) + Math.Pow(screenCoordsB.X, 2)));
			// Adds a sign by screen side only when a target already exists, so scrolling walks
			// left to right. For a first pick the unsigned angle puts the model closest to centre
			// at index 0.
			if (targetedModel != null)
			{
				if (screenCoordsA.X < 0)
					angleA = -angleA;
				if (screenCoordsB.X < 0)
					angleB = -angleB;
			}
			return angleA.CompareTo(angleB);
		}

		void HandleAction()
		{
			// See if the player wants to perform an action
			if (targetedModel != null && ControlHelper.Action() && targetedModel.CanPerformAction(this) &&
				currentState == State.Idle)
			{
				currentState = State.ActionIntro;
				isNewState = true;
			}
		}

		void actionIntroAnimation_AnimationEnded(object sender, EventArgs e)
		{
			if (currentState == State.ActionIntro)
			{
				// Perform action on the targeted model, unless the target was dropped during the intro
				if (targetedModel != null)
					targetedModel.PerformAction(this);
				
				actionIntroAnimation.Enabled = false;
				currentState = State.ActionOutro;
				isNewState = true;
				
				// Let everyone know the player performed an action
				if (PerformedAction != null)
					PerformedAction(this, EventArgs.Empty);
			}
		}

		void actionOutroAnimation_AnimationEnded(object sender, EventArgs e)
		{
			if (currentState == State.ActionOutro)
			{
				actionOutroAnimation.Enabled = false;
			}
		}

		public bool PerformAbility(AbilityMethod abilityMethod, Type levelType)
		{
			this.abilityMethod = abilityMethod;
			if (levelType == typeof(DataWorldLevelScreen) || levelType.IsSubclassOf(typeof(DataWorldLevelScreen)))
			{
				if (currentState == State.Idle)
				{
					currentState = State.SwapIntro;
					isNewState = true;
					return true;
				}
			}

			// Only a DataWorldLevelScreen level in Idle starts the swap. The method is stored
			// before that check, so even a rejected call replaces the stored abilityMethod.
			return false;
		}

		void swapIntroAnimation_AnimationEnded(object sender, EventArgs e)
		{
			if (currentState == State.SwapIntro)
			{
				// Runs at the end of the intro animation, between the two halves of the swap. The
				// outro then blends back to Idle.
				abilityMethod();
				swapIntroAnimation.Enabled = false;
				currentState = State.SwapOutro;
				isNewState = true;
			}
		}

		void swapOutroAnimation_AnimationEnded(object sender, EventArgs e)
		{
			if (currentState == State.SwapOutro)
			{
				swapOutroAnimation.Enabled = false;
			}
		}

		void HandleJump()
		{
			// Check if the player wants to crouch
			if (isOnGround && ControlHelper.Crouch())
			{
				currentState = State.ToCrouch;
				isNewState = true;
			}

			// If he's already crouching, make sure he doesn't move
			if (currentState == State.Crouch)
			{
				// Velocity is zeroed here, but HandleMovement returns early while crouched, so
				// nothing sets it again in that state.
				VelocityX = 0;
				VelocityZ = 0;
			}

			// Check if the player wants to jump
			if (isOnGround && ControlHelper.Jump())
			{
				AudioManager.PlayCue("Jumping");
				VelocityY += jumpForce;
				// Once in the air the player can't jump or crouch again until an upward collision
				// sets isOnGround back to true.
				isOnGround = false;
				currentState = State.ToJump;
				isNewState = true;
			}
		}

		protected override void RespondToCollision(Vector3 collisionPosition, Vector3 collisionNormal)
		{
			base.RespondToCollision(collisionPosition, collisionNormal);

			// Only surfaces facing mostly upward, with a normal Y above 0.75, count as ground.
			// Walls keep vertical velocity and leave isOnGround alone.
			if (collisionNormal.Y > 0.75f)
			{
				VelocityY = 0.0f;
				isOnGround = true;
				
				if (currentState == State.Jump)
				{
					AudioManager.PlayCue("Landing");
					currentState = State.Land;
					isNewState = true;
				}
			}
		}
		
		void toJumpAnimation_AnimationEnded(object sender, System.EventArgs e)
		{
			if (currentState == State.ToJump)
			{
				currentState = State.Jump;
				isNewState = true;
			}
		}
		
		void HandleMovement(Camera camera)
		{
			// During Crouch and the detach states the stick is ignored, so velocity and moveAngle
			// stay as they are.
			if (currentState == State.Crouch || currentState == State.DetachIntro || currentState == State.DetachOutro)
				return;
			
			// Move
			bool controlUpdated = ControlHelper.UpdateMoveAngle(ref moveAngle);
			bool running = ControlHelper.Run();

			// Calculate walk/run direction
			if (IsTargeting)
			{
				// Check if the character is moving forward or not
				isMovingForward = (Math.Sin(moveAngle) > 0);
			}
			else
			{
				isMovingForward = true;
			}
			
			switch (currentState)
			{
				case State.Idle:
					if (controlUpdated)
					{
						currentState = State.IdleToWalk;
						isNewState = true;

						// If locked on, change state to strafe
						if (IsTargeting)
						{
							// Cos of the move angle is the sideways part of the stick. Past ±0.75,
							// roughly within 41 degrees of straight left or right, the move
							// becomes a strafe; otherwise it stays a walk.
							double moveDirectionDot = Math.Cos(moveAngle);
							if (moveDirectionDot < -strafeThreshold)
							{
								currentState = State.ToStrafeLeft;
							}
							else if (moveDirectionDot > strafeThreshold)
							{
								currentState = State.ToStrafeRight;
							}
						}
					}
					currentSpeed = 0.0f;
					break;
				case State.IdleToWalk:
					currentSpeed = blendFactor * walkingSpeed;
					break;
				case State.WalkToIdle:
					currentSpeed = (1.0f - blendFactor) * walkingSpeed;
					break;
				case State.Walk:
					if (!controlUpdated)
					{
						currentState = State.WalkToIdle;
						isNewState = true;
					}
					// Handle strafing
					else if (IsTargeting)
					{
						double moveDirectionDot = Math.Cos(moveAngle);
						if (moveDirectionDot < -strafeThreshold)
						{
							currentState = State.ToStrafeLeft;
							isNewState = true;
						}
						else if (moveDirectionDot > strafeThreshold)
						{
							currentState = State.ToStrafeRight;
							isNewState = true;
						}
						else if (running)
						{
							currentState = State.WalkToRun;
							isNewState = true;
						}
					}
					else if (running)
					{
						currentState = State.WalkToRun;
						isNewState = true;
					}
					currentSpeed = walkingSpeed;
					break;
				case State.WalkToRun:
					currentSpeed = walkingSpeed + blendFactor * (runningSpeed - walkingSpeed);
					break;
				case State.RunToWalk:
					currentSpeed = walkingSpeed + (1.0f - blendFactor) * (runningSpeed - walkingSpeed);
					break;
				case State.Run:
					if (!controlUpdated)
					{
						currentState = State.RunToWalk;
						isNewState = true;
					}
					// Handle strafing
					else if (IsTargeting)
					{
						double moveDirectionDot = Math.Cos(moveAngle);
						if (moveDirectionDot < -strafeThreshold)
						{
							currentState = State.ToStrafeLeft;
							isNewState = true;
						}
						else if (moveDirectionDot > strafeThreshold)
						{
							currentState = State.ToStrafeRight;
							isNewState = true;
						}
						else if (!running)
						{
							currentState = State.RunToWalk;
							isNewState = true;
						}
					}
					else if (!running)
					{
						currentState = State.RunToWalk;
						isNewState = true;
					}
					currentSpeed = runningSpeed;
					break;
				case State.ToStrafeLeft:
				case State.ToStrafeRight:
					currentSpeed = blendFactor * strafeSpeed;
					break;
				case State.StrafeLeft:
				case State.StrafeRight:
				{
					if (!controlUpdated)
					{
						currentState = State.StrafeToIdle;
						isNewState = true;
					}
					
					// See if the direction changed
					double moveDirectionDot = Math.Cos(moveAngle);
					if (moveDirectionDot < -strafeThreshold)
					{
						if (currentState == State.StrafeRight)
						{
							currentState = State.ToStrafeLeft;
							isNewState = true;
						}
					}
					else if (moveDirectionDot > strafeThreshold)
					{
						if (currentState == State.StrafeLeft)
						{
							currentState = State.ToStrafeRight;
							isNewState = true;
						}
					}
					else
					{
						if (running)
							currentState = State.StrafeToRun;
						else
							currentState = State.StrafeToWalk;
						isNewState = true;
					}
					currentSpeed = strafeSpeed;
					break;
				}
				case State.StrafeToIdle:
					currentSpeed = (1.0f - blendFactor) * strafeSpeed;
					break;
				case State.StrafeToWalk:
					currentSpeed = blendFactor * walkingSpeed + (1.0f - blendFactor) * strafeSpeed;
					break;
				case State.StrafeToRun:
					currentSpeed = blendFactor * runningSpeed + (1.0f - blendFactor) * strafeSpeed;
					break;
				case State.Crouch:
					// Crouch is never reached through HandleMovement, which returns early for it,
					// so this ramp-down doesn't run.
					currentSpeed -= 0.1f;
					if (currentSpeed < 0)
						currentSpeed = 0;
					break;
				case State.ToJump:
				case State.Jump:
					// In the air the speed depends only on whether the stick is held. Releasing it
					// stops horizontal motion at once.
					currentSpeed = (controlUpdated) ? jumpingSpeed : 0.0f;
					break;
			}

			// Rotate the player
			if (controlUpdated)
			{
				Vector3 targetDirection = Vector3.Normalize(new Vector3(camera.Forward.X, 0, camera.Forward.Z));
				// Yaw of the camera's flattened forward from -Z, signed by the side X falls on, so
				// stick angles become relative to the camera. The Normalize assumes the camera
				// isn't looking straight up or down.
				float facingOffset = (float)Math.Acos(Vector3.Dot(-Vector3.UnitZ, targetDirection));
				if (targetDirection.X > 0)
					facingOffset *= -1;
				// The camera offset is added only on frames with input, so the angle used later
				// for the velocity and facing target is already camera-relative.
				moveAngle += facingOffset;
			}
			
			// Update the move direction
			if (targetedModel == null)
			{
				desiredTargetPosition.X = PositionX + (float)Math.Cos(moveAngle);
				// Z uses -angle so that angle 0 faces +X and positive angles turn toward -Z, the
				// XNA forward direction. The velocity below uses the same convention.
				desiredTargetPosition.Z = PositionZ + (float)Math.Sin(-moveAngle);
			}
			VelocityX = (float)Math.Cos(moveAngle) * currentSpeed;
			VelocityZ = (float)Math.Sin(-moveAngle) * currentSpeed;
			
			// Update footstep sounds
			if (controlUpdated)
			{
				// Find the time between steps
				double timeBetweenSteps = double.PositiveInfinity;
				switch (currentState)
				{
					case State.IdleToWalk:
						// Scales the step interval by the blend, so early in the blend, near 0, a
						// step plays almost at once and the first footstep isn't delayed.
						timeBetweenSteps = timeBetweenStepsWalking * blendFactor;
						break;
					case State.Walk:
						timeBetweenSteps = timeBetweenStepsWalking;
						break;
					case State.WalkToIdle:
						timeBetweenSteps = timeBetweenStepsWalking * (1.0 - blendFactor);
						break;
					case State.WalkToRun:
						timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsWalking,
							(float)timeBetweenStepsRunning, blendFactor);
						break;
					case State.RunToWalk:
						timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsRunning,
							(float)timeBetweenStepsWalking, blendFactor);
						break;
					case State.Run:
						timeBetweenSteps = timeBetweenStepsRunning;
						break;
					case State.ToStrafeLeft:
					case State.ToStrafeRight:
						if (movementController == runAnimation)
						{
							timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsRunning,
								(float)timeBetweenStepsStrafing, blendFactor);
						}
						else if (movementController == walkAnimation)
						{
							timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsWalking,
								(float)timeBetweenStepsStrafing, blendFactor);
						}
						else if (movementController == idleAnimation)
						{
							timeBetweenSteps = timeBetweenStepsStrafing * blendFactor;
						}
						break;
					case State.StrafeLeft:
					case State.StrafeRight:
						timeBetweenSteps = timeBetweenStepsStrafing;
						break;
					case State.StrafeToIdle:
						timeBetweenSteps = timeBetweenStepsStrafing * (1.0 - blendFactor);
						break;
					case State.StrafeToWalk:
						timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsStrafing,
							(float)timeBetweenStepsWalking, blendFactor);
						break;
					case State.StrafeToRun:
						timeBetweenSteps = MathHelper.Lerp((float)timeBetweenStepsStrafing,
							(float)timeBetweenStepsRunning, blendFactor);
						break;
				}

				if (timeSinceLastStepSound.TotalSeconds > timeBetweenSteps)
				{
					AudioManager.PlayCue("Walking", this);
					timeSinceLastStepSound = TimeSpan.Zero;
				}
			}
			else
			{
				// Reset the walking sound back to its first sound
				timeSinceLastStepSound = TimeSpan.Zero;
			}
		}
		
		public void HandleDetachHand()
		{
			// Detaching is only allowed from Idle with the hand attached, so it can't interrupt
			// movement, jumps or actions.
			if (!isHandDetached && ControlHelper.DetachHand() && currentState == State.Idle)
			{
				// Dropping the target keeps the facing target on the move direction while the hand
				// is out.
				targetedModel = null;
				currentState = State.DetachIntro;
				isNewState = true;
			}
		}
		
		void detachIntroAnimation_AnimationEnded(object sender, EventArgs e)
		{
			if (currentState == State.DetachIntro)
			{
				currentState = State.DetachOutro;
				isNewState = true;
				// The hand is hidden and input control released as the intro ends. The outro then
				// plays while the detached hand is driven elsewhere until ReattachHand.
				IsControlled = false;
				handMesh.IsVisible = false;
				
				if (HandDetached != null)
					HandDetached(this, EventArgs.Empty);
				
				isHandDetached = true;
			}
		}

		public void ReattachHand()
		{
			IsControlled = true;
			// Restores control and the hand mesh but leaves the state alone. The player is
			// expected to be back in Idle after DetachOutro.
			handMesh.IsVisible = true;
			isHandDetached = false;

			// We can consider the hand detachment a targeting failure, so
			// make sure the player's target is cleared.
			targetedModel = null;
		}
		
		public override void OnDeath()
		{
			currentState = State.Death;
			isNewState = true;
			Velocity= Vector3.Zero;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the object that the player's last visual should be facing.
		/// </summary>
		protected ObjectX FacingTarget
		{
			get { return facingTarget; }
		}

		/// <summary>
		/// Gets or sets the model that is targeted.  Set to null to untarget.
		/// </summary>
		public TargetableModel TargetedModel
		{
			get { return targetedModel; }
			set { targetedModel = value; }
		}

		/// <summary>
		/// Gets whether the character is targeting an object.
		/// </summary>
		public override bool IsTargeting
		{
			get { return (targetedModel != null); }
		}

		/// <summary>
		/// Gets whether the player's hand is currently detached.
		/// </summary>
		public bool IsHandDetached
		{
			get { return isHandDetached; }
		}

		/// <summary>
		/// Gets the scale to use for the camera.
		/// </summary>
		public override float CameraScale
		{
			get { return 0.1f; }
		}

		/// <summary>
		/// Gets the offset to use for the camera.
		/// </summary>
		public override Vector3 CameraOffset
		{
			get { return new Vector3(0, 1.25f, -1.5f); }
		}
		
		/// <summary>
		/// Gets the offset to use for the camera focus.
		/// </summary>
		public override Vector3 CameraFocusOffset
		{
			get { return new Vector3(0, 0.75f, 0.0f); }
		}

		public State CurrentState
		{
			get { return currentState; }
		}
		#endregion
	}
}
