/*
 * Simulates one player's two-wheeled vehicle in a Box2D world: two dynamic wheel bodies held apart
 * by a distance joint, plus a static sensor circle that follows the vehicle and finds the bodies
 * that shock waves and links can reach. Spawn builds the bodies. Update derives pixel Position and
 * Angle from the wheels and then runs HandleInput for movement, jumps, dashes, links, suicide and
 * shock-wave charging. UpdateExplode turns zero health into Explode and, half a second later,
 * calls Unspawn to tear the bodies down. For Damaged and FallOut deaths, Explode credits kills,
 * assists and streaks to the player whose vehicle last hit this one within five seconds. Start
 * must run before HandleInput, since StartLink and StopLink use the looped grab sound it creates,
 * and the Draw methods read the trail ring buffer, timers and emitters that Update fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpriteSheetRuntime;
using stenciL.InGame.GameModes;
using stenciL.InGame.Particles;
using VectorLevel;
using Microsoft.Xna.Framework.Audio;

namespace stenciL.InGame.GameObjects
{
    /// <summary>
    /// Overrides GameObject's Damage, ApplyShockwave, TryStartLink, NotifyLinkCut, NotifyInFluid,
    /// PhysicsStepUpdate, Update and draw hooks; all physics state lives in bodies that exist only
    /// between Spawn and Unspawn.
    /// </summary>
    public class Vehicle : GameObject
    {
        #region Constants

        // Base
        private const float sfImpulseVehicleDuration = 5f; // in seconds

        // Wheels
        private const float sfWheelMass = 1f;

        // Move
        private const float sfMoveImpulse = 1.5f;
        /// <summary>
        /// Caps wheel angular velocity in both directions; with the wheel inertia of 0.01 set in
        /// Spawn, one MoveRight call at full coefficient adds 150 and is clipped to this.
        /// </summary>
        private const float sfMoveMaxAngularVelocity = 60f;
        /// <summary>
        /// Evaluates to 0.025; sfExternalBoostImpulse below is 0.1 and is also reused as the
        /// per-call trail-fade increment in MoveLeft and MoveRight.
        /// </summary>
        private const float sfMoveBoostImpulse = 50f / 2000f;
        private const float sfExternalBoostImpulse = 200f / 2000f;

        // Immune
        private const float sfImmuneDuration = 1f; // in seconds

        // Explode
        private const float sfExplodeImpulse = 1f;
        /// <summary>
        /// Speed given to the LinearBehavior of the damage emitter used for hits and explosions.
        /// </summary>
        private const float sfExplodeParticleImpulse = 2000f;

        // Rotate
        private const float sfRotateImpulse = 50f / 2000f;

        // Jump
        private const float sfJumpBoostImpulse = 500f / 500f;
        /// <summary>
        /// Time window after a ground jump during which a held Jump keeps adding small 0.05 boosts
        /// in the air.
        /// </summary>
        private const float sfJumpChargeTimeLimit = 0.3f;

        // Suicide
        private const float sfSuicideDelay = 0.3f; // in seconds

        // Dash
        private const float sfDashDuration = 0.5f; // in seconds

        // Link
        private const float sfLinkDuration = 1f; // in seconds

        // Shock Wave
        private const float sfShockWaveDelayDuration = 0.5f; // in seconds
        private const float sfShockWaveAnimationDuration = 0.2f; // in seconds
        /// <summary>
        /// Holding Charge longer than this without release overcharges: a weak, damage-free wave is
        /// emitted and the vehicle takes sfShockWaveMinDamage itself.
        /// </summary>
        private const float sfShockWaveChargeTimeLimit = 3f; // in seconds
        private const float sfShockWaveMinPower = 0.9f;
        private const float sfShockWaveMaxPower = 2.0f;
        /// <summary>
        /// Power grows at 5 per second of charge, so power is min(max(0.9, 5t), 2): 0.1 s gives
        /// 0.9, 0.3 s gives 1.5, and 0.4 s or more gives the 2.0 cap.
        /// </summary>
        private const float sfShockWaveChargeSpeed = 5f;
        /// <summary>
        /// Also used elsewhere as a plain number: the smash-damage divisor in Damage, the last
        /// Initialize argument of the link joint, the trail gap cap and the ring scale factor in
        /// DrawShadow.
        /// </summary>
        private const float sfShockWaveMinDamage = 10f;
        /// <summary>
        /// Evaluates to 2.5; multiplied by current power, so a full 2.0 wave pushes each hit body
        /// with an impulse of 5.
        /// </summary>
        private const float sfShockWaveImpulse = 5f / 2f;
        /// <summary>
        /// Radius of the sensor circle in physics units (12.5), which bounds the bodies
        /// EmitShockWave and StartLink can reach.
        /// </summary>
        private const float sfShockWaveMaxDistance = 25f * 0.5f;

        // Smash Damage
        public const float SmashDamageDuration = 15f; // in seconds
        /// <summary>
        /// With this at 0, the dash landing wave's damage Math.Max(sfShockWaveMinDamage, ...)
        /// always comes out as 10, and a smash-mode charged wave passes 0 damage.
        /// </summary>
        private const float sfSmashDamage = 0f;

        // Trail
        private static int siTrailHistoryMax = 20; // if changed, Bar need update!!
        /// <summary>
        /// Upper bound of mfTrailFade; DrawShadow draws the trail only while that value is
        /// positive.
        /// </summary>
        private const float sfTrailFadeDuration = 0.5f; // in seconds

        // Particles
        private const int siDamageParticleCount = 50;
        private const int siShockWaveParticleCount = 100;
        /// <summary>
        /// Particle speeds for the radial shock-wave burst and for the grab and link particle
        /// behaviours.
        /// </summary>
        private const float sfShockWavePartSpeed = 5000f;
        private const float sfGrabPartSpeed = 2000f;

        #endregion

        #region Attributes

        // Main
        public Vector2 Position;
        /// <summary>
        /// Smoothed look-ahead point updated in HandleInput; Spawn sets it to Position so smoothing
        /// starts from the spawn point.
        /// </summary>
        public Vector2 TargetPosition;
        public float Angle;
        private Vector2 mLeftWheelPosition;
        private Vector2 mRightWheelPosition;
        public Player Player;
        public ExplodeReason VehicleLastExplodeReason;
        public Player LastKillerPlayer;
        /// <summary>
        /// Last vehicle whose shock wave or link hit this one; kept for sfImpulseVehicleDuration
        /// seconds and credited as killer in Explode.
        /// </summary>
        public Vehicle LastImpulseVehicle;
        /// <summary>
        /// The hitter before LastImpulseVehicle; earns a kill assist when it differs from
        /// LastImpulseVehicle.
        /// </summary>
        private Vehicle LastButOneImpulseVehicle;
        /// <summary>
        /// Counts down in Update; at zero both impulse-vehicle fields are cleared, so credit
        /// expires five seconds after the last hit.
        /// </summary>
        private float mfImpulseVehicleTimer;
        /// <summary>
        /// IsInDeadZone from the previous frame; Update copies IsInDeadZone here and clears it, so
        /// whatever sets IsInDeadZone has to do so every frame.
        /// </summary>
        private bool mbWasInDeadZone;
        /// <summary>
        /// Set when hit or linked while in a dead zone; makes a credited kill count as an
        /// execution, and only Unspawn clears it.
        /// </summary>
        private bool mbShockedInDeadZone;
        public int CurrentFlowArea;
        public bool IsInDeadZone;

        // Colors
        private Color mVehicleColor;

        // Health
        private float mfHealth;

        // Move
        private Body mLeftWheelBody;
        private Body mRightWheelBody;
        /// <summary>
        /// Distance joint that keeps the two wheels apart; Explode destroys it so the wheels fly
        /// free, and it stays null until the next Spawn.
        /// </summary>
        private Joint mJoint;

        // Fluid
        private bool mbWasInFluid;
        private bool mbIsInFluid;

        // Spawn / Unspawn
        private float mfFadeInTime;
        /// <summary>
        /// Seconds since Explode; DrawLevel fades the vehicle out over 0.5 s and UpdateExplode
        /// unspawns it after 0.5 s.
        /// </summary>
        private float mfExplodeTime;
        /// <summary>
        /// TotalElapsedTime at the last Unspawn, or a random value below 0.01 before the first
        /// spawn.
        /// </summary>
        private float mfUnspawnTime;
        public float SpawnTime;

        // Immune
        private float mfImmuneTime;

        // Rotate
        private float mfRotateFuel;

        // Power Up
        private float mfGlobalPowerMultiplier;

        // Jump
        private bool mbHasJumped;
        /// <summary>
        /// Seconds Jump has been held in the air after a jump; reset when Jump is released.
        /// </summary>
        private float mfJumpChargeTimer;

        // Suicide
        private float mfSuicideTimer;

        // Dash
        private float mfDashTimer;

        // Link
        private Joint mLinkJoint;
        /// <summary>
        /// Set only when StartLink creates a joint; while Link stays held it stops a new link after
        /// that joint is broken by distance or a shock wave, until Link is released.
        /// </summary>
        private bool mbHasLinked;
        /// <summary>
        /// Objects that linked onto this vehicle through TryStartLink; each gets NotifyLinkCut when
        /// this vehicle is shocked or unspawned, and the list is then emptied.
        /// </summary>
        private List<GameObject> mlLinkedObjects;

        // Shock Wave
        private Body mShockWaveSensorBody;
        /// <summary>
        /// The sensor fixture is public; its static body is moved to Position each Update.
        /// </summary>
        public Fixture mShockWaveSensorFixture;
        /// <summary>
        /// Cool-down after an emitted wave; a new charged wave needs it at 0, and Update counts it
        /// down.
        /// </summary>
        private float mfShockWaveDelay;
        /// <summary>
        /// Counts up to sfShockWaveAnimationDuration after an emission; charging is blocked until
        /// it gets there, and DrawShadow uses it for the expanding ring.
        /// </summary>
        private float mfShockWaveAnimationTimer;
        /// <summary>
        /// Set by an overcharge while Charge is held, so charging cannot restart until Charge is
        /// released.
        /// </summary>
        private bool mbShockWaveEmitted;
        /// <summary>
        /// True from EmitShockWave until the start of the next Update.
        /// </summary>
        public bool HasJustEmittedShockWave;
        /// <summary>
        /// Seconds Charge has been held; in smash mode it is pinned at sfShockWaveChargeTimeLimit
        /// so a release gives full power.
        /// </summary>
        private float mfShockWaveChargeTimer;
        /// <summary>
        /// Power of the latest wave including the global multiplier; kept for the ring drawing and
        /// zeroed once the animation ends with Charge up.
        /// </summary>
        private float mfCurrentShockWavePower;

        // Smash Damage
        public bool SmashDamagePickedUp;
        /// <summary>
        /// Seconds left of the smash-damage effect; reset to SmashDamageDuration on pick-up and on
        /// expiry.
        /// </summary>
        public float SmashDamageTimer;

        // Trail
        private int miTrailHistoryIndex;
        private int miTrailHistorySize;
        private Vector2[] mavVehicleTrailPositions;
        private float[] mafVehicleTrailAngles;
        /// <summary>
        /// Trail visibility time, topped up by moving and dashing and drained in Update; DrawShadow
        /// draws no trail while it is 0.
        /// </summary>
        private float mfTrailFade;
        /// <summary>
        /// Created in Spawn and set to null in Unspawn; Update moves it with the vehicle only while
        /// spawned.
        /// </summary>
        public Light Light;

        // Sprite
        public SpriteSheet SpriteSheet;
        /// <summary>
        /// Source rectangles in SpriteSheet for the current skin, refreshed by
        /// UpdatePlayerSkinTexs.
        /// </summary>
        public Rectangle MarkerSourceRect;
        public Rectangle WheelSourceRect;
        private Texture2D mVehicleBoostTex;
        private Texture2D mWheelGlowTex;
        public Rectangle BarSourceRect;

        // ShockWave
        private Texture2D mShockWaveTex;

        // Particles
        private Emitter mDamageEmitter;
        /// <summary>
        /// Every emitter is rebuilt by UpdatePlayerSkinTexs so particles use the current skin's
        /// sprites.
        /// </summary>
        private Emitter mChargeEmitter;
        private RadialBehavior mShockWavePartBehavior;
        private Emitter mShockWavePartEmitter;
        private SuckerBehavior mGrabPartBehavior;
        private Emitter mGrabPartEmitter;
        /// <summary>
        /// Its Target is set on each frame of an active link to the link's first body, so channel
        /// particles head along the link.
        /// </summary>
        private ChannelBehavior mLinkChannelBehavior;
        private Emitter mLinkChannelEmitter;

        // Sound Effect
        private SoundEffect mShockWaveSFX;
        private SoundEffect mSmashDamageShockwaveSFX;
        private SoundEffect mExplodeSFX;
        private SoundEffect mDamageSFX;
        private SoundEffect mJumpSFX;
        private SoundEffect mSpawnSFX;
        private SoundEffect mDashStartSFX;
        private SoundEffect mGrabSFX;
        /// <summary>
        /// Looped grab sound created in Start and disposed in Stop; StartLink plays it and StopLink
        /// stops it.
        /// </summary>
        private SoundEffectInstance mGrabSFXInstance;

        #endregion

        #region Constructor

        // Initializes a new instance of the Vehicle class.
        public Vehicle(GameInstance _gameInstance, VectorLevel.Entities.Marker _marker, Player _player)
            : base(_gameInstance, _marker)
        {
            Player = _player;

            SpriteSheet = mGameInstance.Content.Load<SpriteSheet>("Sprites/InGame/Vehicles/VehiclesSpriteSheet");
            // Needs Player and SpriteSheet, both set above; builds the skin rectangles and all
            // emitters.
            UpdatePlayerSkinTexs();
            mVehicleBoostTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Vehicles/VehicleBoost");
            mWheelGlowTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Vehicles/WheelGlow");
            mShockWaveTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/ShockWave");

            // No physics bodies exist until Spawn, so the vehicle starts unspawned with no health.
            IsSpawned = false;
            HasExploded = false;
            mfHealth = 0f;

            IsInDeadZone = false;
            mbWasInDeadZone = false;

            SmashDamageTimer = SmashDamageDuration;
            SmashDamagePickedUp = false;

            // Random start value in [0, 0.01) for UnspawnTime before any real unspawn.
            mfUnspawnTime = 0.01f * (float)mGameInstance.Random.NextDouble();
            SpawnTime = 0f;

            // Trail arrays are allocated once here and reused by every spawn through
            // ResetTrailHistory.
            mavVehicleTrailPositions = new Vector2[siTrailHistoryMax];
            mafVehicleTrailAngles = new float[siTrailHistoryMax];

            mDamageSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Damage");
            mShockWaveSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/ShockWave");
            mSmashDamageShockwaveSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/SmashDamageShockwave");
            mJumpSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Jump");
            mExplodeSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Explode");
            mSpawnSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Spawn");
            mDashStartSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/SmashDamageStart");
            mGrabSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Vehicle/Grab");

            // Adds itself to the game instance's PhysicsStepGameObjects list; this vehicle's
            // PhysicsStepUpdate applies the fluid lift.
            mGameInstance.PhysicsStepGameObjects.Add(this);

            mlLinkedObjects = new List<GameObject>();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Picks the player's skin, or the fixed Gravitron skin with the player's smash-damage
        /// colour while smash damage is held, and rebuilds the sprite rectangles and emitters from
        /// it. The emitters are new objects, so particles alive in the old ones stop being updated
        /// and drawn.
        /// </summary>
        public void UpdatePlayerSkinTexs()
        {
            // Player Skin texs
            string lsSkinName;
            if (!SmashDamagePickedUp)
            {
                mVehicleColor = Player.SkinColor;
                lsSkinName = Player.SkinName;
            }
            else
            {
                mVehicleColor = Player.SmashDamageSkinColor;
                lsSkinName = "Gravitron";
            }
            // Sprite frames are looked up by skin name plus suffix, so each skin needs Marker,
            // Wheel, Bar, DamagePart, WavePart and GrabPart frames in the sheet.
            MarkerSourceRect =  SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "Marker"));
            WheelSourceRect =  SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "Wheel"));
            BarSourceRect = SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "Bar"));
            Rectangle lDamagePartRect = SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "DamagePart"));
            // The damage and charge emitters share the DamagePart frame.
            mDamageEmitter = new Emitter(new LinearBehavior(sfExplodeParticleImpulse), mGameInstance, SpriteSheet.Texture, lDamagePartRect, siDamageParticleCount);
            mChargeEmitter = new Emitter(new SuckerBehavior(1000, false), mGameInstance, SpriteSheet.Texture, lDamagePartRect, siShockWaveParticleCount);
            
            // Create ShockWave Particle Emitter
            Rectangle lShockWavePartRect = SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "WavePart"));
            mShockWavePartBehavior = new RadialBehavior(sfShockWavePartSpeed);
            mShockWavePartEmitter = new Emitter(mShockWavePartBehavior, mGameInstance, SpriteSheet.Texture, lShockWavePartRect, siShockWaveParticleCount);

            // Create Grab Particle Emitter
            Rectangle lGrabPartRect = SpriteSheet.SourceRectangle(SpriteSheet.GetIndex(lsSkinName + "GrabPart"));
            mGrabPartBehavior = new SuckerBehavior(sfGrabPartSpeed, true);
            mGrabPartEmitter = new Emitter(mGrabPartBehavior, mGameInstance, SpriteSheet.Texture, lGrabPartRect, siShockWaveParticleCount);

            // Create Link Particle Emitter
            mLinkChannelBehavior = new ChannelBehavior(Vector2.Zero, sfGrabPartSpeed);
            // The link channel reuses the grab particle frame; its target starts at zero and is
            // set while a link is active.
            mLinkChannelEmitter = new Emitter(mLinkChannelBehavior, mGameInstance, SpriteSheet.Texture, lGrabPartRect, siShockWaveParticleCount);
        }

        /// <summary>
        /// Creates the looped grab sound that StartLink plays and StopLink stops; HandleInput calls
        /// StopLink on every frame Link is up, so this must run before the first Update of a
        /// spawned vehicle.
        /// </summary>
        public override void Start()
        {
            mGrabSFXInstance = mGrabSFX.CreateInstance();
            mGrabSFXInstance.IsLooped = true;
        }

        /// <summary>
        /// Releases the sound instance created in Start.
        /// </summary>
        public override void Stop()
        {
            mGrabSFXInstance.Dispose();
        }

        /// <summary>
        /// Tears down the physics state built by Spawn and returns the vehicle to the unspawned
        /// state; UpdateExplode calls it half a second after Explode. Linked objects are told the
        /// link is cut before the list is cleared. The wheel joint is destroyed only if Explode has
        /// not already done so. Smash damage is cleared unless the game mode is in GravitronMode,
        /// where it stays set into the next spawn.
        /// </summary>
        public void Unspawn()
        {
            mbShockedInDeadZone = false;
            IsSpawned = false;
            mfHealth = 0f;
            mfSuicideTimer = 0f;

            foreach (GameObject lObject in mlLinkedObjects)
            {
                lObject.NotifyLinkCut();
            }

            mlLinkedObjects.Clear();

            // Explode destroys and nulls this joint, so after the usual explode path nothing is
            // left to destroy here.
            if (mJoint != null)
            {
                mGameInstance.Physics.DestroyJoint(mJoint);
                mJoint = null;
            }

            HasExploded = false;

            // The three bodies are destroyed without null checks, so Unspawn relies on a prior
            // Spawn having created them.
            mGameInstance.Physics.DestroyBody(mLeftWheelBody);
            mLeftWheelBody = null;

            mGameInstance.Physics.DestroyBody(mRightWheelBody);
            mRightWheelBody = null;

            mGameInstance.Physics.DestroyBody(mShockWaveSensorBody);
            mShockWaveSensorBody = null;
            mbShockWaveEmitted = false;

            // Restores the normal skin and ambient light; in GravitronMode the effect is kept
            // across respawns.
            if (SmashDamagePickedUp && !mGameInstance.GameMode.GravitronMode)
            {
                SmashDamagePickedUp = false;
                SmashDamageTimer = SmashDamageDuration;
                UpdatePlayerSkinTexs();
                mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
            }
            // Exposed through UnspawnTime.
            mfUnspawnTime = mGameInstance.TotalElapsedTime;
            // Update returns early while unspawned, so nothing reads the null Light until the next
            // Spawn creates one.
            Light = null;
        }

        /// <summary>
        /// Builds the wheel bodies, their joint and the shock-wave sensor at _position (pixels),
        /// resets every per-life timer and flag, and gives 1 s of immunity and 100 health. It then
        /// pushes the vehicle in the next of eight spawn directions.
        /// </summary>
        public void Spawn(Vector2 _position)
        {
            SpawnTime = mGameInstance.TotalElapsedTime;
            mfImmuneTime = sfImmuneDuration;
            IsInDeadZone = false;
            mbWasInDeadZone = false;
            mbWasInFluid = false;
            mbIsInFluid = false;
            Position = _position;
            TargetPosition = Position;

            // Create Left Wheel Body
            BodyDef lLeftWheelBodyDef = new BodyDef();
            // Wheels sit 26 pixels either side of the centre; dividing by PhysicsRatio converts
            // pixels to physics units, the inverse of the multiply in Update.
            lLeftWheelBodyDef.position = new Vector2(_position.X - 26f, _position.Y) / GameInstance.PhysicsRatio;
            lLeftWheelBodyDef.type = BodyType.Dynamic;
            lLeftWheelBodyDef.angularDamping = 0.001f;
            lLeftWheelBodyDef.linearDamping = 0.001f;
            // userData lets the contact scans in EmitShockWave and StartLink map a body back to
            // this vehicle.
            lLeftWheelBodyDef.userData = this;

            mLeftWheelBody = mGameInstance.Physics.CreateBody(lLeftWheelBodyDef);

            // Create Right Wheel Body
            BodyDef lRightWheelBodyDef = new BodyDef();
            lRightWheelBodyDef.type = BodyType.Dynamic;
            lRightWheelBodyDef.position = new Vector2(_position.X + 26f, _position.Y) / GameInstance.PhysicsRatio;
            lRightWheelBodyDef.angularDamping = 0.001f;
            lRightWheelBodyDef.linearDamping = 0.001f;
            lRightWheelBodyDef.userData = this;

            mRightWheelBody = mGameInstance.Physics.CreateBody(lRightWheelBodyDef);

            FixtureDef lWheelFixtureDef = new FixtureDef();
            CircleShape lWheelShape = new CircleShape();
            lWheelShape._radius = 1f;
            lWheelFixtureDef.shape = lWheelShape;
            // Density 0 leaves mass to the explicit SetMassData below; high friction gives grip
            // and zero restitution stops bouncing.
            lWheelFixtureDef.density = 0f;
            lWheelFixtureDef.friction = 5f;
            lWheelFixtureDef.restitution = 0f;
            mLeftWheelBody.CreateFixture(lWheelFixtureDef);
            mRightWheelBody.CreateFixture(lWheelFixtureDef);

            // Mass 0.05 and inertia 0.01 per wheel; the small inertia gives an inverse inertia of
            // 100, which scales the spin changes in MoveLeft and MoveRight.
            MassData lData = new MassData();
            lData.mass = sfWheelMass * 0.05f;
            lData.I = 0.01f;
            mLeftWheelBody.SetMassData(ref lData);
            mRightWheelBody.SetMassData(ref lData);

            DistanceJointDef lJointDef = new DistanceJointDef();
            // Anchored at both wheel centres, so the joint holds the current 52-pixel spacing.
            lJointDef.Initialize(mLeftWheelBody, mRightWheelBody, mLeftWheelBody.Position, mRightWheelBody.Position);
            mJoint = mGameInstance.Physics.CreateJoint(lJointDef);

            // Create ShockWave Body
            BodyDef lShockWaveSensorBodyDef = new BodyDef();
            lShockWaveSensorBodyDef.position = _position / GameInstance.PhysicsRatio;
            // Static so the solver never moves it; Update sets its position each frame.
            lShockWaveSensorBodyDef.type = BodyType.Static;
            lShockWaveSensorBodyDef.allowSleep = false;
            lShockWaveSensorBodyDef.userData = this;

            mShockWaveSensorBody = mGameInstance.Physics.CreateBody(lShockWaveSensorBodyDef);

            // Create ShockWave Fixture
            FixtureDef lShockWaveSensorFixtureDef = new FixtureDef();
            CircleShape lShockWaveSensorCircle = new CircleShape();
            lShockWaveSensorCircle._radius = sfShockWaveMaxDistance;
            lShockWaveSensorFixtureDef.shape = lShockWaveSensorCircle;
            // A sensor reports overlaps without colliding, and those overlaps are what
            // EmitShockWave and StartLink iterate.
            lShockWaveSensorFixtureDef.isSensor = true;
            mShockWaveSensorFixture = mShockWaveSensorBody.CreateFixture(lShockWaveSensorFixtureDef);
            
            mfShockWaveChargeTimer = 0f;
            mfShockWaveDelay = 0f;
            mfShockWaveAnimationTimer = 0f;

            mbHasLinked = false;

            Light = new Light(Position, 0f, 512f, mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Light"), mVehicleColor);
            mfFadeInTime = 0f;
            mfRotateFuel = 0f;
            mbHasJumped = false;
            mfDashTimer = 0f;
            mfTrailFade = 0f;
            // Fills all trail slots with the new Position, so no trail streaks back from the
            // previous death spot.
            ResetTrailHistory();
            mfExplodeTime = 0f;
            IsSpawned = true;
            HasExploded = false;
            mfHealth = 100f;
            CurrentFlowArea = 0;
            mSpawnSFX.Play();
            LastImpulseVehicle = null;
            LastButOneImpulseVehicle = null;
            mfImpulseVehicleTimer = 0f;
            mfGlobalPowerMultiplier = 1f;
            mfJumpChargeTimer = 0f;

            // Apply a push in vehicle spawn sequence direction
            float lfAngle = mGameInstance.VehicleSpawnSequence * (float)Math.PI / 4f;
            mGameInstance.VehicleSpawnSequence++;
            Vector2 lVector = new Vector2((float)Math.Cos(lfAngle), (float)Math.Sin(lfAngle)) * sfExternalBoostImpulse;
            mLeftWheelBody.ApplyLinearImpulse(lVector, mLeftWheelBody.GetWorldCenter());
            mRightWheelBody.ApplyLinearImpulse(lVector, mRightWheelBody.GetWorldCenter());
        }

        /// <summary>
        /// Logically empties the ring buffer (index and size 0) and overwrites every slot with
        /// Position.
        /// </summary>
        private void ResetTrailHistory()
        {
            miTrailHistoryIndex = 0;
            miTrailHistorySize = 0;
            for (int i = 0; i < siTrailHistoryMax; i++)
            {
                mavVehicleTrailPositions[i] = Position;
                mafVehicleTrailAngles[i] = 0f;
            }
        }

        /// <summary>
        /// Each call adds inverse inertia × 1.5 × _fCoeff to both wheels' angular velocity, clamped
        /// at 60. With inverse inertia 100, a stick at 0.2 adds 30 per call, so two calls reach the
        /// cap. It also tops up the trail fade by 0.1, up to 0.5.
        /// </summary>
        public void MoveRight(float _fCoeff)
        {
            mLeftWheelBody.SetAngularVelocity(Math.Min(
                sfMoveMaxAngularVelocity, mLeftWheelBody.GetAngularVelocity() + mLeftWheelBody.GetInverseInertia() * sfMoveImpulse * _fCoeff));
            mRightWheelBody.SetAngularVelocity(Math.Min(
                sfMoveMaxAngularVelocity, mRightWheelBody.GetAngularVelocity() + mRightWheelBody.GetInverseInertia() * sfMoveImpulse * _fCoeff));
            mfTrailFade = Math.Min(sfTrailFadeDuration, mfTrailFade + sfExternalBoostImpulse);
        }

        /// <summary>
        /// Mirror of MoveRight: subtracts the same spin and clamps at -60.
        /// </summary>
        public void MoveLeft(float _fCoeff)
        {
            mLeftWheelBody.SetAngularVelocity(Math.Max(
                -sfMoveMaxAngularVelocity, mLeftWheelBody.GetAngularVelocity() + mLeftWheelBody.GetInverseInertia() * -sfMoveImpulse * _fCoeff));
            mRightWheelBody.SetAngularVelocity(Math.Max(
                -sfMoveMaxAngularVelocity, mRightWheelBody.GetAngularVelocity() + mRightWheelBody.GetInverseInertia() * -sfMoveImpulse * _fCoeff));
            mfTrailFade = Math.Min(sfTrailFadeDuration, mfTrailFade + sfExternalBoostImpulse);
        }

        /// <summary>
        /// Angle in radians of the vector from the right wheel to the left wheel; Update computes
        /// the same value from cached positions into Angle.
        /// </summary>
        public float PhysicsComputeAngle()
        {
            return (float)Math.Atan2(mLeftWheelBody.Position.Y - mRightWheelBody.Position.Y, mLeftWheelBody.Position.X - mRightWheelBody.Position.X);
        }

        /// <summary>
        /// Applies equal and opposite impulses of 0.025 perpendicular to the wheel axis, one per
        /// wheel, which turns the pair about its centre without moving it. Each call costs one unit
        /// of rotate fuel. Fuel refills at 80 per second up to 50 in Update, and a call with any
        /// positive fuel still fires, which can leave the fuel below zero.
        /// </summary>
        public void RotateCW()
        {
            if (mfRotateFuel > 0)
            {
                float lfAngle = PhysicsComputeAngle();
                Vector2 lVector1 = new Vector2(-sfRotateImpulse * (float)Math.Sin(lfAngle), sfRotateImpulse * (float)Math.Cos(lfAngle));
                mLeftWheelBody.ApplyLinearImpulse(lVector1, mLeftWheelBody.GetWorldCenter());
                Vector2 lVector2 = new Vector2(sfRotateImpulse * (float)Math.Sin(lfAngle), -sfRotateImpulse * (float)Math.Cos(lfAngle));
                mRightWheelBody.ApplyLinearImpulse(lVector2, mRightWheelBody.GetWorldCenter());
                mfRotateFuel--;
            }
        }

        /// <summary>
        /// Same as RotateCW with both impulse directions reversed.
        /// </summary>
        public void RotateCCW()
        {
            if (mfRotateFuel > 0)
            {
                float lfAngle = PhysicsComputeAngle();
                Vector2 lVector1 = new Vector2(sfRotateImpulse * (float)Math.Sin(lfAngle), -sfRotateImpulse * (float)Math.Cos(lfAngle));
                mLeftWheelBody.ApplyLinearImpulse(lVector1, mLeftWheelBody.GetWorldCenter());
                Vector2 lVector2 = new Vector2(-sfRotateImpulse * (float)Math.Sin(lfAngle), sfRotateImpulse * (float)Math.Cos(lfAngle));
                mRightWheelBody.ApplyLinearImpulse(lVector2, mRightWheelBody.GetWorldCenter());
                mfRotateFuel--;
            }
        }

        /// <summary>
        /// Applies the same impulse to both wheels along _fAngle (radians, 0 along +X), moving the
        /// whole vehicle without turning it. Jumps use -π/2 and the dash push uses π/2.
        /// </summary>
        public void Impulse(float _fAngle, float _fImpulse)
        {
            // Apply Vector boost
            Vector2 lVector1 = new Vector2(_fImpulse * (float)Math.Cos(_fAngle), _fImpulse * (float)Math.Sin(_fAngle));
            mLeftWheelBody.ApplyLinearImpulse(lVector1, mLeftWheelBody.GetWorldCenter());
            Vector2 lVector2 = new Vector2(_fImpulse * (float)Math.Cos(_fAngle), _fImpulse * (float)Math.Sin(_fAngle));
            mRightWheelBody.ApplyLinearImpulse(lVector2, mRightWheelBody.GetWorldCenter());
        }

        /// <summary>
        /// True if either wheel has a touching contact in which neither fixture is a sensor, so
        /// overlapping a sensor does not count as ground.
        /// </summary>
        public bool HasWheelContact()
        {
            // Check for Wheel contact
            ContactEdge lContactEdge = mLeftWheelBody.GetContactList();
            while (lContactEdge != null)
            {
                if (lContactEdge.Contact.IsTouching() && !lContactEdge.Contact.GetFixtureA().IsSensor() && !lContactEdge.Contact.GetFixtureB().IsSensor())
                {
                    return true;
                }
                lContactEdge = lContactEdge.Next;
            }
            lContactEdge = mRightWheelBody.GetContactList();
            while (lContactEdge != null)
            {
                if (lContactEdge.Contact.IsTouching() && !lContactEdge.Contact.GetFixtureA().IsSensor() && !lContactEdge.Contact.GetFixtureB().IsSensor())
                {
                    return true;
                }
                lContactEdge = lContactEdge.Next;
            }
            return false;
        }

        public bool CanJump()
        {
            // A fluid contact reported since the last HandleInput also allows a jump.
            return mbIsInFluid || HasWheelContact();
        }

        /// <summary>
        /// Cancels any dash and, unless smash damage is held, marks the jump as used. It then
        /// pushes along -Y with sfJumpBoostImpulse (1) × _fFactor × the power multiplier: a ground
        /// jump passes 1 for an impulse of 1, and an air top-up passes 0.05.
        /// </summary>
        public void JumpBoost(float _fFactor)
        {
            mfDashTimer = 0f;
            if (!SmashDamagePickedUp)
            {
                mbHasJumped = true;
            }

            float lfImpulse = sfJumpBoostImpulse * _fFactor * mfGlobalPowerMultiplier;
            Impulse(-(float)Math.PI / 2f, lfImpulse);
        }

        /// <summary>
        /// Starts a 0.5 s dash; HandleInput then pushes along +Y each frame and ends the dash on
        /// landing or on release. It also shows the trail for the full dash and, outside smash
        /// mode, uses up the jump.
        /// </summary>
        public void Dash()
        {
            mDashStartSFX.Play();
            mfDashTimer = sfDashDuration;
            mfTrailFade = sfDashDuration;
            if (!SmashDamagePickedUp)
            {
                mbHasJumped = true;
            }
        }

        /// <summary>
        /// Outside push scaled from 0.1; a _fFactor of 1 matches the spawn push.
        /// </summary>
        public void ExternalBoost(float _fAngle, float _fFactor)
        {
           Impulse(_fAngle, sfExternalBoostImpulse * _fFactor);
        }

        /// <summary>
        /// Sets wheel angular damping: level 0 gives near-free spin (0.001), 1 gives 10, and
        /// anything above 1 gives 500. HandleInput uses 0 while moving, 1 when idle and 2 while
        /// Brake is held; negative levels fall back to 0.001.
        /// </summary>
        public void Brake(int _iBrakeLevel)
        {
            float lfAngularDamping = 0.001f;
            if (_iBrakeLevel == 1)
            {
                lfAngularDamping = 10f;
            }
            else if (_iBrakeLevel > 1)
            {
                lfAngularDamping = 500f;
            }
            mLeftWheelBody.SetAngularDamping(lfAngularDamping);
            mRightWheelBody.SetAngularDamping(lfAngularDamping);
        }

        public void Heal(float _fHealing)
        {
            // Ignored unless alive; health is capped at 100.
            if (!IsAlive) return;
            mfHealth = Math.Min(100f, mfHealth + _fHealing);
        }

        /// <summary>
        /// Returns false without effect when the vehicle is not alive, or when level damage hits
        /// during a dash. Smash damage divides incoming damage by 10. Health floors at 0, and
        /// UpdateExplode explodes the vehicle on its next call once it reaches 0. The particle
        /// count is twice the final damage, at least 1: 10 damage gives 20 particles and 0.3 gives
        /// 1.
        /// </summary>
        public bool Damage(float _fDamage, bool _bIsLevel, bool _bPlaySound)
        {
            if (!IsAlive) return false;

            if (_bIsLevel && mfDashTimer > 0f)
            {
                return false;
            }

            if (SmashDamagePickedUp)
            {
                _fDamage /= sfShockWaveMinDamage;
            }

            mfHealth = Math.Max(0f, mfHealth - _fDamage);
            mDamageEmitter.SpawnParticles(Position, Math.Max(1, (int)(_fDamage * 2f)));
            if (_bPlaySound)
            {
                mDamageSFX.Play();
            }
            return true;
        }

        /// <summary>
        /// GameObject override, used by other objects' shock waves; it always plays the hit sound.
        /// </summary>
        public override bool Damage(float _fDamage, bool _bIsLevel)
        {
            return Damage(_fDamage, _bIsLevel, true);
        }

        /// <summary>
        /// Runs once per life, guarded by IsAlive. Records the death, notifies the game mode and
        /// shows a reason message. For Damaged or FallOut it credits the owner of
        /// LastImpulseVehicle as killer. The wheel joint is then destroyed and the wheels are
        /// pushed apart, and UpdateExplode unspawns the vehicle 0.5 s later.
        /// </summary>
        public void Explode(ExplodeReason _reason)
        {
            if (IsAlive)
            {
                mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(Player.PlayerIndex)].Deaths++;
                mGameInstance.GameMode.NotifyVehicleExploded(Player, _reason);
                mExplodeSFX.Play();
                Player lKillerPlayer = null;

                VehicleLastExplodeReason = _reason;
                // Only Damaged and FallOut look up a killer; Crunched, Suicide and Late deaths are
                // credited to no one, and any other reason value only records the reason.
                switch (_reason)
                {
                    case ExplodeReason.Damaged:
                        if (LastImpulseVehicle != null)
                        {
                            lKillerPlayer = LastImpulseVehicle.Player;
                        }

                        Player.DisplayInfo(i18n.Strings.ExplodeReasonBrokenApart);
                        break;
                    case ExplodeReason.Crunched:
                        Player.DisplayInfo(i18n.Strings.ExplodeReasonCrunched);
                        break;
                    case ExplodeReason.FallOut:
                        if (LastImpulseVehicle != null)
                        {
                            lKillerPlayer = LastImpulseVehicle.Player;
                        }

                        Player.DisplayInfo(i18n.Strings.ExplodeReasonFallOut);
                        break;
                    case ExplodeReason.Suicide:
                        Player.DisplayInfo(i18n.Strings.ExplodeReasonSelfExploded);
                        break;
                    case ExplodeReason.Late:
                        Player.DisplayInfo(i18n.Strings.ExplodeReasonTooLate);
                        break;
                }

                if (lKillerPlayer != null)
                {
                    LastKillerPlayer = lKillerPlayer;
                    mGameInstance.GameMode.NotifyKilledVehicle(lKillerPlayer, Player);

                    // Kill credit goes only across teams, and a same-team kill counts as friendly
                    // fire; AddFrag and the multi-kill stats below still run in both cases.
                    if (Player.PlayerTeam != lKillerPlayer.PlayerTeam)
                    {
                        mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].Kills++;

                        // Special achievement
                        if (mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].Kills > 20 &&
                            mGameInstance.GameMode is SpotArenaMode)
                        {
                            mGameInstance.Game.UnlockAchievement(Achievements.Achievement.DoingItWrong);
                        }

                        // Frags and Fraggers are per-opponent counters keyed by player index; a
                        // missing key starts at 0 before it is incremented.
                        if (!lKillerPlayer.Frags.ContainsKey(Player.PlayerIndex))
                        {
                            lKillerPlayer.Frags[Player.PlayerIndex] = 0;
                        }
                        lKillerPlayer.Frags[Player.PlayerIndex]++;
                        if (!Player.Fraggers.ContainsKey(lKillerPlayer.PlayerIndex))
                        {
                            Player.Fraggers[lKillerPlayer.PlayerIndex] = 0;
                        }
                        Player.Fraggers[lKillerPlayer.PlayerIndex]++;
                        // The killer's streak grows and the victim's resets; the killer's
                        // longest-streak stat follows the current streak.
                        lKillerPlayer.CurrentKillStreak++;
                        if (mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].LongestKillStreak < lKillerPlayer.CurrentKillStreak)
                        {
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].LongestKillStreak = lKillerPlayer.CurrentKillStreak;
                        }
                        Player.CurrentKillStreak = 0;

                        // An assist is counted only when an earlier hitter is set and differs from
                        // LastImpulseVehicle.
                        if (LastButOneImpulseVehicle != null && LastButOneImpulseVehicle != LastImpulseVehicle)
                        {
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(LastButOneImpulseVehicle.Player.PlayerIndex)].KillAssists++;
                        }

                        // Counts as an execution when this vehicle was hit or linked while in a
                        // dead zone.
                        if (mbShockedInDeadZone)
                        {
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].Executions++;
                        }
                    }
                    else
                    {
                        mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].FriendlyFires++;
                    }

                    // RecentFrags after AddFrag picks the multi-kill stat: 2 is a double kill and
                    // 3 a genocide; other counts add nothing.
                    lKillerPlayer.AddFrag();
                    switch (lKillerPlayer.RecentFrags)
                    {
                        case 2:
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].DoubleKills++;
                            break;
                        case 3:
                            mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(lKillerPlayer.PlayerIndex)].Genocides++;
                            break;
                    }
                }

                HasExploded = true;
                mfExplodeTime = 0f;
                // Drops this vehicle's own link joint and stops the grab sound before the wheels
                // separate.
                StopLink();

                // Destroy Wheel Distance Joint
                mGameInstance.Physics.DestroyJoint(mJoint);
                mJoint = null;

                // Do Explode
                float lfAngle = PhysicsComputeAngle();
                Vector2 lVector1 = new Vector2(sfExplodeImpulse * (float)Math.Cos(lfAngle), sfExplodeImpulse * (float)Math.Sin(lfAngle));
                mLeftWheelBody.ApplyLinearImpulse(lVector1, mLeftWheelBody.GetWorldCenter());
                lfAngle -= (float)Math.PI;
                Vector2 lVector2 = new Vector2(sfExplodeImpulse * (float)Math.Cos(lfAngle), sfExplodeImpulse * (float)Math.Sin(lfAngle));
                mRightWheelBody.ApplyLinearImpulse(lVector2, mRightWheelBody.GetWorldCenter());

                // Full burst of 50 particles, whatever damage came before.
                mDamageEmitter.SpawnParticles(Position, siDamageParticleCount);
                mGameInstance.Camera.Shake(sfShockWaveAnimationDuration);
                mfHealth = 0f;
            }
        }

        /// <summary>
        /// Turns on smash damage for SmashDamageDuration seconds: switches to the Gravitron skin,
        /// shakes the camera, shows a banner in the new colour and sets the smash ambient light,
        /// which Update then fades back toward the default. The cheat in HandleInput also calls
        /// this.
        /// </summary>
        internal void PickUpSmashDamage()
        {
            SmashDamagePickedUp = true;
            SmashDamageTimer = SmashDamageDuration;
            UpdatePlayerSkinTexs();
            mGameInstance.Camera.Shake(0.5f);
            mGameInstance.DisplayAnimatedText(i18n.Strings.AntiGravity, mVehicleColor);
            mGameInstance.LightMap.AmbientLightColor = mGameInstance.SmashDamageAmbientLightColor;
            mGameInstance.GameMode.NotifySmashDamagePickedUp(Player);
        }

        /// <summary>
        /// Pushes, and may damage, every touching non-sensor body overlapping the sensor circle,
        /// radially away from the sensor centre. Vehicles are affected only when the game mode has
        /// friendly shock waves. Each target's ApplyShockwave may refuse, as an immune vehicle
        /// does, and a refused target gets neither damage nor push.
        /// </summary>
        public void EmitShockWave(float _fPower, float _fDamage)
        {
            mfCurrentShockWavePower = mfGlobalPowerMultiplier * _fPower;

            // 20 particles at power 2, and 9 at 0.9 after truncation.
            int liParticleCount = (int)(20f * mfCurrentShockWavePower / 2f);
            mShockWavePartEmitter.SpawnParticles(Position, liParticleCount);

            // Impulse all objects in range
            ContactEdge lContactEdge = mShockWaveSensorBody.GetContactList();
            while (lContactEdge != null)
            {
                if (lContactEdge.Contact.IsTouching())
                {
                    Body lOtherBody;
                    GameObject lOtherObject;
                    bool lbIsSensor;

                    // A contact holds two fixtures; the other side is fixture A when A's body
                    // belongs to something other than this vehicle, and fixture B otherwise.
                    if (lContactEdge.Contact.GetFixtureA().GetBody().GetUserData() != this && 
                        lContactEdge.Contact.GetFixtureA().GetBody().GetUserData() != null)
                    {
                        lOtherBody = lContactEdge.Contact.GetFixtureA().GetBody();
                        lOtherObject = lOtherBody.GetUserData() as GameObject;
                        lbIsSensor = lContactEdge.Contact.GetFixtureA().IsSensor();
                    }
                    else
                    {
                        lOtherBody = lContactEdge.Contact.GetFixtureB().GetBody();
                        lOtherObject = lOtherBody.GetUserData() as GameObject;
                        lbIsSensor = lContactEdge.Contact.GetFixtureB().IsSensor();
                    }

                    if (lOtherObject != null && this != lOtherObject && !lbIsSensor)
                    {
                        Vector2 lShockDirectionVector = lOtherBody.Position - mShockWaveSensorBody.Position;
                        float lfAngle = (float)Math.Atan2(lShockDirectionVector.Y, lShockDirectionVector.X);
                        // Impulse of 2.5 × power along the direction from the sensor centre to the
                        // target body, whatever the distance: a power-2 wave gives 5.
                        float lfImpulse = sfShockWaveImpulse * mfCurrentShockWavePower;
                        Vector2 lVector = new Vector2(lfImpulse * (float)Math.Cos(lfAngle), lfImpulse * (float)Math.Sin(lfAngle));
                        if (!(lOtherObject is Vehicle) || mGameInstance.GameMode.HasFriendlyShockwave)
                        {
                            if (lOtherObject.ApplyShockwave(this))
                            {
                                // Damage is applied before the push, and only when positive;
                                // overcharge and smash-mode waves pass 0.
                                if (_fDamage > 0f)
                                {
                                    lOtherObject.Damage(_fDamage, false);
                                }
                                lOtherBody.ApplyLinearImpulse(lVector, lOtherBody.GetWorldCenter());
                            }
                        }
                    }
                }
                lContactEdge = lContactEdge.Next;
            }

            HasJustEmittedShockWave = true;
        }

        /// <summary>
        /// Called by another object's shock wave; returns false while this vehicle is immune, so
        /// the caller skips damage and push. Otherwise it records a vehicle source for kill credit
        /// for five seconds and flags a hit in a dead zone. It then breaks every link that touches
        /// this vehicle: the incoming ones in mlLinkedObjects and its own joint.
        /// </summary>
        public override bool ApplyShockwave(GameObject _object)
        {
            if (mfImmuneTime > 0)
            {
                return false;
            }

            Vehicle lVehicle = _object as Vehicle;
            if (lVehicle != null)
            {
                // Shifts the previous hitter down so Explode can grant an assist.
                LastButOneImpulseVehicle = LastImpulseVehicle;
                LastImpulseVehicle = lVehicle;
                mfImpulseVehicleTimer = sfImpulseVehicleDuration;
            }

            if (mbWasInDeadZone)
            {
                mbShockedInDeadZone = true;
            }

            foreach (GameObject lObject in mlLinkedObjects)
            {
                lObject.NotifyLinkCut();
            }
            mlLinkedObjects.Clear();
            if (mLinkJoint != null)
            {
                StopLink();
            }

            return true;
        }

        public override void NotifyInFluid(FluidBox _fluidBox)
        {
            mbIsInFluid = true;
        }

        /// <summary>
        /// Called on the target by another vehicle's StartLink, and refused while immune. Being
        /// grabbed counts like being shocked for kill credit and dead-zone executions, and the
        /// grabber is stored so it can get NotifyLinkCut later.
        /// </summary>
        public override bool TryStartLink(GameObject _object)
        {
            if (mfImmuneTime > 0)
            {
                return false;
            }

            Vehicle lVehicle = _object as Vehicle;
            if (lVehicle != null)
            {
                LastButOneImpulseVehicle = LastImpulseVehicle;
                LastImpulseVehicle = lVehicle;
                mfImpulseVehicleTimer = sfImpulseVehicleDuration;
            }

            if (mbWasInDeadZone)
            {
                mbShockedInDeadZone = true;
            }

            mlLinkedObjects.Add(_object);
            return true;
        }

        /// <summary>
        /// Finds the touching non-sensor body in the sensor circle that is closest to either wheel
        /// and remembers which wheel was closer. If that object accepts through TryStartLink, it
        /// joins that wheel to the body with a springy max-distance joint (3 Hz, damping ratio 1);
        /// collideConnected keeps the linked bodies colliding. Grab particles and the looped sound
        /// start even when nothing is found.
        /// </summary>
        public void StartLink()
        {
            // Search nearest
            Body lNearest = null;
            float lfNearestLengthSquared = float.PositiveInfinity;
            bool lbIsFirstWheel = true;
            ContactEdge lContactEdge = mShockWaveSensorBody.GetContactList();
            while (lContactEdge != null)
            {
                if (lContactEdge.Contact.IsTouching())
                {
                    Body lOtherBody;
                    GameObject lOtherObject;
                    bool lbIsSensor;

                    if (lContactEdge.Contact.GetFixtureA().GetBody().GetUserData() != this && 
                        lContactEdge.Contact.GetFixtureA().GetBody().GetUserData() != null)
                    {
                        lOtherBody = lContactEdge.Contact.GetFixtureA().GetBody();
                        lOtherObject = lOtherBody.GetUserData() as GameObject;
                        lbIsSensor = lContactEdge.Contact.GetFixtureA().IsSensor();
                    }
                    else
                    {
                        lOtherBody = lContactEdge.Contact.GetFixtureB().GetBody();
                        lOtherObject = lOtherBody.GetUserData() as GameObject;
                        lbIsSensor = lContactEdge.Contact.GetFixtureB().IsSensor();
                    }

                    if (lOtherObject != null && this != lOtherObject && !lbIsSensor)
                    {
                        Vector2 lOtherWheel1Vector = lOtherBody.Position - mLeftWheelBody.Position;
                        Vector2 lOtherWheel2Vector = lOtherBody.Position - mRightWheelBody.Position;
                        // Compares squared lengths: a body 3 units from the left wheel and 5 from
                        // the right gives 9 against 25, so 9 is used and the left wheel is chosen.
                        float lfMinLength = Math.Min(lOtherWheel1Vector.LengthSquared(), lOtherWheel2Vector.LengthSquared());
                        if (lfMinLength < lfNearestLengthSquared)
                        {
                            lNearest = lOtherBody;
                            lfNearestLengthSquared = lfMinLength;
                            lbIsFirstWheel = (lOtherWheel1Vector.LengthSquared() < lOtherWheel2Vector.LengthSquared());
                        }
                    }
                }
                lContactEdge = lContactEdge.Next;
            }
            if (lNearest != null)
            {
                // The filter above only keeps bodies whose userData casts to a non-null
                // GameObject, so this cast holds.
                GameObject lOtherObgect = (GameObject)(lNearest.GetUserData());
                if (lOtherObgect.TryStartLink(this))
                {
                    // Link
                    MaxDistanceJointDef lDistanceJointDef = new MaxDistanceJointDef();
                    lDistanceJointDef.Initialize(
                        lbIsFirstWheel ? mLeftWheelBody : mRightWheelBody, lNearest, 
                        lbIsFirstWheel ? mLeftWheelBody.Position : mRightWheelBody.Position, lNearest.Position,
                        sfShockWaveMinDamage);
                    lDistanceJointDef.collideConnected = true;
                    lDistanceJointDef.frequencyHz = 3f;
                    lDistanceJointDef.dampingRatio = 1.0f;
                    mLinkJoint = mGameInstance.Physics.CreateJoint(lDistanceJointDef);
                    mbHasLinked = true;
                }
            }

            mGrabPartEmitter.SpawnParticles(Position, 1);
            mGrabSFXInstance.Play();
        }

        /// <summary>
        /// Called on every frame Link is up; stops the grab sound and destroys the link joint only
        /// if one exists.
        /// </summary>
        public void StopLink()
        {
            mGrabSFXInstance.Stop();
            if (mLinkJoint != null)
            {
                mGameInstance.Physics.DestroyJoint(mLinkJoint);
                mLinkJoint = null;
            }
        }

        /// <summary>
        /// Another object's link to this vehicle was cut, so this vehicle's own link is dropped
        /// too.
        /// </summary>
        public override void NotifyLinkCut()
        {
            StopLink();
        }

        #endregion

        #region Update

        /// <summary>
        /// Advances fade-in and all five emitters, then drives the death sequence: an exploded
        /// vehicle unspawns once more than 0.5 s has passed, and a living one with exactly zero
        /// health explodes as Damaged. Damage clamps health at 0, so the equality test can be
        /// reached.
        /// </summary>
        public void UpdateExplode(float _fElapsedTime)
        {
            if (!IsSpawned) return;

            mfFadeInTime += _fElapsedTime;

            mChargeEmitter.Update(_fElapsedTime);
            mDamageEmitter.Update(_fElapsedTime);
            mShockWavePartEmitter.Update(_fElapsedTime);
            mGrabPartEmitter.Update(_fElapsedTime);
            mLinkChannelEmitter.Update(_fElapsedTime);

            if (HasExploded)
            {
                mfExplodeTime += _fElapsedTime;
                if (mfExplodeTime > 0.5f)
                {
                    Unspawn();
                }
            }
            else if (mfHealth == 0f)
            {
                Explode(ExplodeReason.Damaged);
            }
        }

        /// <summary>
        /// Reads the player's input once per Update and applies, in order: movement and braking,
        /// camera-target smoothing, rotation, the dash-or-jump state, dash start, suicide, linking,
        /// shock-wave charging and the cheat, then shifts the fluid flag. The dash branch comes
        /// before the jump branch, so an active dash suppresses normal jumping.
        /// </summary>
        private void HandleInput(float _fElapsedTime)
        {
            bool lbMoving = false;
            if (Player.InputState.Left)
            {
                // Stick magnitude scales wheel spin, plus a direct 0.025 push along -X (angle π)
                // times the power multiplier, which moves the vehicle even without wheel contact.
                MoveLeft(Math.Abs(Player.InputState.Move));
                Impulse((float)Math.PI, sfMoveBoostImpulse * mfGlobalPowerMultiplier);
                lbMoving = true;
            }
            if (Player.InputState.Right)
            {
                MoveRight(Math.Abs(Player.InputState.Move));
                Impulse(0f, sfMoveBoostImpulse * mfGlobalPowerMultiplier);
                lbMoving = true;
            }
            // Average wheel velocity, multiplied into pixel units.
            Vector2 lCenterSpeed = (mLeftWheelBody.GetLinearVelocity() + mRightWheelBody.GetLinearVelocity()) / 2f * GameInstance.PhysicsRatio;
            // Moves a quarter of the way each frame toward Position plus a look-ahead of a third
            // of horizontal and a sixth of vertical speed: with target (0,0), Position (100,0) and
            // speed (300,0), the new target X is (0 + 200) / 4 = 50.
            TargetPosition = (TargetPosition * 3 + (Position + new Vector2(lCenterSpeed.X / 3f, lCenterSpeed.Y / 6f))) / 4;
            int liBrakeLevel = 1;
            if (Player.InputState.Brake)
            {
                liBrakeLevel = 2;
            }
            else if (lbMoving)
            {
                liBrakeLevel = 0;
            }
            Brake(liBrakeLevel);
            if (Player.InputState.RotateCCW)
            {
                RotateCCW();
            }
            if (Player.InputState.RotateCW)
            {
                RotateCW();
            }
            // Inside the map horizontally and above its bottom edge, with no upper Y bound; dash
            // and suicide work only here.
            bool lbIsInLevel = Position.X >= 0 && Position.X < mGameInstance.LevelRenderer.MapWidth && Position.Y < mGameInstance.LevelRenderer.MapHeight;

            // Dash
            if (mfDashTimer > 0f)
            {
                // A dash ends on wheel contact or when Dash is released; only a landing with Dash
                // still held triggers the smash wave at power 0.9 with 10 damage and a camera
                // shake.
                if (HasWheelContact() || !Player.InputState.Dash)
                {
                    if (Player.InputState.Dash)
                    {
                        mSmashDamageShockwaveSFX.Play();
                        mGameInstance.Camera.Shake(sfShockWaveAnimationDuration, 20);
                        EmitShockWave(sfShockWaveMinPower, Math.Max(sfShockWaveMinDamage, sfSmashDamage * (sfDashDuration - mfDashTimer) / sfDashDuration));
                    }
                    mfDashTimer = 0f;
                }
                else
                {
                    // While still airborne with Dash held, the timer counts down and the vehicle
                    // is pushed along +Y with impulse 1 × the multiplier each frame; once the
                    // timer hits 0 the push stops with no landing wave.
                    mfDashTimer = Math.Max(0, mfDashTimer - _fElapsedTime);
                    float lfImpulse = 1f * mfGlobalPowerMultiplier;
                    Impulse(0.5f * (float)Math.PI, lfImpulse);
                    // Releasing Jump mid-dash re-arms the jump.
                    if (!Player.InputState.Jump)
                    {
                        mbHasJumped = false;
                    }
                }
            }
            // Jump
            else if (Player.InputState.Jump)
            {
                // In smash mode every frame Jump is held adds an impulse of 0.1, with no ground
                // check.
                if (SmashDamagePickedUp)
                {
                    JumpBoost(sfExternalBoostImpulse);
                }
                else if (CanJump())
                {
                    // A ground jump fires once per press; mbHasJumped blocks repeats until Jump is
                    // released.
                    if (!mbHasJumped)
                    {
                        mJumpSFX.Play();
                        JumpBoost(sfJumpBoostImpulse);
                    }
                }
                else
                {
                    // Airborne after a jump, each held frame adds a 0.05 boost until 0.3 s of hold
                    // have built up.
                    if (mbHasJumped)
                    {
                        mfJumpChargeTimer += _fElapsedTime;
                        if (mfJumpChargeTimer < sfJumpChargeTimeLimit)
                        {
                            JumpBoost(0.05f);
                        }
                    }
                }
            }
            else if (Player.PreviousInputState.Jump)
            {
                // The release edge resets the charge window and re-arms jumping.
                mfJumpChargeTimer = 0f;
                mbHasJumped = false;
            }
            // A dash starts only on the press edge, and only while airborne inside the level.
            if (Player.InputState.Dash && !Player.PreviousInputState.Dash)
            {
                if (!HasWheelContact() && lbIsInLevel)
                {
                    Dash();
                }
            }
            // Suicide
            if (Player.InputState.Suicide && lbIsInLevel)
            {
                // Suicide must be held for 0.3 s; releasing it or leaving the level resets the
                // timer. KillsDenied counts a suicide right after being in a dead zone, and
                // UselessDeaths counts any other.
                mfSuicideTimer += _fElapsedTime;
                if (mfSuicideTimer >= sfSuicideDelay)
                {
                    if (mbWasInDeadZone)
                    {
                        mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(Player.PlayerIndex)].KillsDenied++;
                    }
                    else
                    {
                        mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(Player.PlayerIndex)].UselessDeaths++;
                    }
                    Explode(ExplodeReason.Suicide);
                }
            }
            else
            {
                mfSuicideTimer = 0f;
            }
            // Link
            bool lbLink = Player.InputState.Link;
            // Tries to link on each frame Link is held until one attempt succeeds; mbHasLinked
            // then blocks re-linking until release.
            if (lbLink && mLinkJoint == null && !mbHasLinked)
            {
                StartLink();
            }
            else if (!lbLink)
            {
                StopLink();
                mbHasLinked = false;
            }
            else if (mLinkJoint != null)
            {
                // A link breaks when the two joined bodies are more than 25 physics units apart,
                // twice the sensor radius; otherwise a channel particle is spawned at body B and
                // aimed at body A, both converted to pixels.
                if (Vector2.Distance(mLinkJoint.GetBodyA().Position, mLinkJoint.GetBodyB().Position) > 25f)
                {
                    StopLink();
                }
                else
                {
                    mLinkChannelBehavior.Target = mLinkJoint.GetBodyA().Position * GameInstance.PhysicsRatio;
                    mLinkChannelEmitter.SpawnParticles(mLinkJoint.GetBodyB().Position * GameInstance.PhysicsRatio, 1);
                }
            }
            // Shock Wave
            if (!Player.InputState.Charge)
            {
                // On release, a positive charge timer fires a charged wave if the cool-down and
                // immunity allow. Power comes from hold time and damage is 10 × power / 2, which
                // is 4.5 at 0.9 and 10 at 2. The charge is discarded either way.
                mbShockWaveEmitted = false;
                if (mfShockWaveChargeTimer > 0)
                {
                    if (!mbShockWaveEmitted && mfShockWaveDelay <= 0f && mfImmuneTime <= 0f)
                    {
                        mfShockWaveDelay = sfShockWaveDelayDuration;
                        mfShockWaveAnimationTimer = 0f;
                        float lfPower = MathHelper.Min(Math.Max(sfShockWaveMinPower, mfShockWaveChargeTimer * sfShockWaveChargeSpeed), sfShockWaveMaxPower);
                        mShockWaveSFX.Play();
                        EmitShockWave(lfPower, SmashDamagePickedUp ? sfSmashDamage : sfShockWaveMinDamage * lfPower / 2f);
                    }
                    mfShockWaveChargeTimer = 0;
                }
                else
                {
                    // With no charge pending, the stored power is cleared once the ring animation
                    // has finished.
                    if (mfShockWaveAnimationTimer >= sfShockWaveAnimationDuration)
                    {
                        mfCurrentShockWavePower = 0f;
                    }
                }
            }
            else
            {
                // While Charge is held, charging runs only after the last ring animation has
                // finished and while no overcharge has happened during this hold.
                if (!mbShockWaveEmitted && mfShockWaveAnimationTimer >= sfShockWaveAnimationDuration)
                {
                    if (!SmashDamagePickedUp)
                    {
                        mfShockWaveChargeTimer += _fElapsedTime;
                        // Overcharged past 3 s: the timer resets and the hold is marked used. A
                        // 0.9-power wave with no damage fires if the cool-down and immunity allow,
                        // and the vehicle takes 10 damage itself, with the hit sound.
                        if (mfShockWaveChargeTimer > sfShockWaveChargeTimeLimit)
                        {
                            mfShockWaveChargeTimer = 0;
                            mbShockWaveEmitted = true;
                            if (mfShockWaveDelay <= 0f && mfImmuneTime <= 0f)
                            {
                                mfShockWaveDelay = sfShockWaveDelayDuration;
                                mfShockWaveAnimationTimer = 0f;
                                mShockWaveSFX.Play();
                                EmitShockWave(sfShockWaveMinPower, SmashDamagePickedUp ? sfSmashDamage : 0);
                            }
                            Damage(sfShockWaveMinDamage, false);
                        }
                        else
                        {
                            // Charge particles number 100 × 0.03 × power / 2, at least 1: 1 at
                            // power 0.9 and 2 at 1.5, and none once power reaches the 2.0 cap.
                            float snfShockWaveChargePower = MathHelper.Min(Math.Max(sfShockWaveMinPower, mfShockWaveChargeTimer * sfShockWaveChargeSpeed), sfShockWaveMaxPower);
                            if (snfShockWaveChargePower < sfShockWaveMaxPower)
                            {
                                int liParticleCount = Math.Max(1, (int)(siShockWaveParticleCount * 0.03f * snfShockWaveChargePower / 2f));
                                mChargeEmitter.SpawnParticles(Position, liParticleCount);
                            }
                        }
                    }
                    else
                    {
                        // Smash mode skips timing and pins the charge at the limit, so a release
                        // gives power 2 and the smash damage of 0.
                        mfShockWaveChargeTimer = sfShockWaveChargeTimeLimit;
                    }
                }
            }

            // With cheats on, the cheat button plus a fresh Jump press grants smash damage.
            if (mGameInstance.GameMode.HasCheats && Player.InputState.AntiGravityCheat && Player.InputState.Jump && !Player.PreviousInputState.Jump)
            {
                mGameInstance.GameMode.NotifyUseCheat(Player);
                PickUpSmashDamage();
            }

            // The copy drives PhysicsStepUpdate's lift; NotifyInFluid must set the flag again
            // before the next HandleInput for it to stay on.
            mbWasInFluid = mbIsInFluid;
            mbIsInFluid = false;
        }

        /// <summary>
        /// While alive and in fluid as of the last HandleInput, pushes each wheel against gravity
        /// with an impulse of gravity / 40 times the step time; if gravity were (0, 40) and the
        /// step 0.5 s, each wheel would get (0, -0.5).
        /// </summary>
        public override void PhysicsStepUpdate(float _fElapsedTime)
        {
            if (IsAlive)
            {
                // External Boost under Fluid Surface
                if (mbWasInFluid)
                {
                    mLeftWheelBody.ApplyLinearImpulse(-mGameInstance.Physics.Gravity / 40f * _fElapsedTime, mLeftWheelBody.Position);
                    mRightWheelBody.ApplyLinearImpulse(-mGameInstance.Physics.Gravity / 40f * _fElapsedTime, mRightWheelBody.Position);
                }
            }
        }

        /// <summary>
        /// Per-frame driver. Clears the one-frame shock-wave flag, then runs UpdateExplode, which
        /// may unspawn and null the bodies, hence the early return. It derives pixel Position and
        /// Angle from the wheels and, while alive, runs dead-zone tracking, smash timing, input,
        /// light and trail updates and moves the sensor. The timers at the end tick whenever the
        /// vehicle is spawned, including during the explosion.
        /// </summary>
        public override void Update(float _fElapsedTime)
        {
            HasJustEmittedShockWave = false;
            UpdateExplode(_fElapsedTime);
            if (!IsSpawned)
            {
                return;
            }

            // Wheel positions are cached in physics units for DrawLevel; Position is their
            // midpoint in pixels.
            mLeftWheelPosition = mLeftWheelBody.Position;
            mRightWheelPosition = mRightWheelBody.Position;
            Position = (mLeftWheelPosition + mRightWheelPosition) / 2f * GameInstance.PhysicsRatio;
            Angle = (float)Math.Atan2(mLeftWheelPosition.Y - mRightWheelPosition.Y, mLeftWheelPosition.X - mRightWheelPosition.X);

            if (IsAlive)
            {
                // Survival Instinct (for unarchived match stat)
                if (!IsInDeadZone && mbWasInDeadZone && Position.X >= 0 && Position.Y >= 0 && Position.X < mGameInstance.LevelRenderer.MapWidth && Position.Y < mGameInstance.LevelRenderer.MapHeight)
                {
                    // Counted once when the vehicle leaves a dead zone while still inside all four
                    // map bounds.
                    mGameInstance.MatchGamerStats.MatchGamerStatsData[(int)(Player.PlayerIndex)].SurvivalInstincts++;
                    mbWasInDeadZone = false;
                }
                // Keeps last frame's value and clears the current one, so IsInDeadZone is true
                // only if something sets it again before the next Update.
                mbWasInDeadZone = IsInDeadZone;
                IsInDeadZone = false;

                // Reset to 1 each frame before HandleInput reads it.
                mfGlobalPowerMultiplier = 1f;

                // Immunity can go negative; every check compares it against 0.
                mfImmuneTime -= _fElapsedTime;

                // SmashDamage
                if (SmashDamagePickedUp)
                {
                    // While counting down, the ambient light lerps from the smash colour toward
                    // the default by the elapsed fraction: 15 s left gives 0 (full smash colour)
                    // and 7.5 s gives halfway. In GravitronMode the timer keeps counting past 0
                    // and the effect never expires here.
                    if (SmashDamageTimer > 0 || mGameInstance.GameMode.GravitronMode)
                    {
                        SmashDamageTimer -= _fElapsedTime;
                        mGameInstance.LightMap.AmbientLightColor = Color.Lerp(mGameInstance.SmashDamageAmbientLightColor, mGameInstance.DefaultAmbientLightColor, 1 - (SmashDamageTimer / SmashDamageDuration));
                    }
                    else
                    {
                        // Expiry outside GravitronMode restores the skin and the default light.
                        SmashDamagePickedUp = false;
                        SmashDamageTimer = SmashDamageDuration;
                        UpdatePlayerSkinTexs();
                        mGameInstance.LightMap.AmbientLightColor = mGameInstance.DefaultAmbientLightColor;
                    }
                }

                HandleInput(_fElapsedTime);
                // Once the mode is complete and not frozen, the vehicle keeps driving right every
                // frame.
                if (!mGameInstance.GameMode.FreezeOnComplete && mGameInstance.GameMode.IsCompleted())
                {
                    MoveRight(1f);
                }

                // Light range moves toward 1024 × the multiplier at 1000 units per second from
                // either side, clamped so it does not overshoot.
                if (Light.Range < 1024 * mfGlobalPowerMultiplier)
                {
                    Light.Range += _fElapsedTime * 1000;
                    if (Light.Range > 1024 * mfGlobalPowerMultiplier) Light.Range = 1024 * mfGlobalPowerMultiplier;
                }
                else if (Light.Range > 1024 * mfGlobalPowerMultiplier)
                {
                    Light.Range -= _fElapsedTime * 1000;
                    if (Light.Range < 1024 * mfGlobalPowerMultiplier) Light.Range = 1024 * mfGlobalPowerMultiplier;
                }
                Light.Position = Position;
                Light.Angle = Angle;

                // Writes the newest trail sample at the index, advances and wraps the index, and
                // grows the size up to capacity.
                mavVehicleTrailPositions[miTrailHistoryIndex] = Position;
                mafVehicleTrailAngles[miTrailHistoryIndex] = Angle;
                miTrailHistoryIndex++;
                miTrailHistorySize = Math.Min(siTrailHistoryMax, miTrailHistorySize + 1);
                if (miTrailHistoryIndex >= siTrailHistoryMax)
                {
                    miTrailHistoryIndex = 0;
                }

                // Shock Wave Sensor
                mShockWaveSensorBody.Position = Position / GameInstance.PhysicsRatio;
            }
            else
            {
                // Dead but not yet unspawned: the light shrinks toward 0 at 8000 units per second.
                if (Light.Range > 0)
                {
                    Light.Range -= _fElapsedTime * 8000f;
                    if (Light.Range < 0) Light.Range = 0;
                }
            }
            
            // Rotate fuel refills at 80 per second up to 50, so it fills from empty in 0.625 s.
            mfRotateFuel = Math.Min(50f, mfRotateFuel + 80f * _fElapsedTime);
            mfTrailFade = Math.Max(0f, mfTrailFade - _fElapsedTime);
            mfShockWaveDelay = Math.Max(0f, mfShockWaveDelay - _fElapsedTime);
            // The animation timer saturates at 0.2 s, the state that lets charging restart.
            mfShockWaveAnimationTimer = Math.Min(sfShockWaveAnimationDuration, mfShockWaveAnimationTimer + _fElapsedTime);
            mfImpulseVehicleTimer = Math.Max(0f, mfImpulseVehicleTimer - _fElapsedTime);
            // After five seconds without a hit, the kill-credit and assist trackers are both
            // dropped.
            if (mfImpulseVehicleTimer == 0)
            {
                LastImpulseVehicle = null;
                LastButOneImpulseVehicle = null;
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws the fading trail and the shock-wave ring beneath the vehicle; draws nothing once
        /// exploded.
        /// </summary>
        public void DrawShadow(float _fAlpha)
        {
            if (!IsSpawned || HasExploded) return;

            if (mfTrailFade > 0f)
            {
                // Trail (Shadows)
                Vector2 lLastPosition = Vector2.Zero;
                bool lbIsFirst = true;
                mGameInstance.LevelRenderer.BatchStartSprite(mVehicleBoostTex);
                for (int i = 0; i < siTrailHistoryMax; i++)
                {
                    // Slot filter on the ring buffer; with a full buffer every slot passes.
                    if (i > miTrailHistoryIndex - miTrailHistorySize)
                    {
                        // Age rank of slot i counted from the oldest: the slot at the index ranks
                        // 0 and the slot just before it ranks siTrailHistoryMax - 1. With index 5,
                        // slot 5 gives 0 and slot 4 gives 19.
                        int liReverseAbsIndex = i - miTrailHistoryIndex;
                        if (i < miTrailHistoryIndex)
                        {
                            liReverseAbsIndex += siTrailHistoryMax;
                        }
                        // The oldest slot gets lfAlpha 1 (fully lerped to transparent) and the
                        // newest gets 0.05. The factor (64 × fade - 32 × lfAlpha) / 255 fades old
                        // samples further and fades the whole trail as mfTrailFade drains: at fade
                        // 0.5 it is 0 for the oldest and about 0.12 for the newest.
                        float lfAlpha = 1f - (float)liReverseAbsIndex / (float)siTrailHistoryMax;
                        Color lColor = Color.Lerp(mVehicleColor, Color.Transparent, lfAlpha) * (Math.Max(0f, 64f *mfTrailFade - lfAlpha * 32f) / 255f);
                        mGameInstance.LevelRenderer.BatchDrawSprite(mavVehicleTrailPositions[i], lColor, mafVehicleTrailAngles[i], new Vector2(mVehicleBoostTex.Width / 2f, mVehicleBoostTex.Height / 2f), 1f);
                        if (!lbIsFirst)
                        {
                            // In array order the oldest slot follows the newest, so no filler is
                            // drawn across that wrap.
                            if (liReverseAbsIndex != 0)
                            {
                                float lfGap = (lLastPosition - mavVehicleTrailPositions[i]).Length();
                                // Only draw pointer path if there is a gap bewteen two references
                                if (lfGap > 4f)
                                {
                                    int liComplementCount = 0;
                                    // Fills gaps of more than 4 pixels with at most three extra
                                    // sprites: a gap of 10 gives samples at 0, 0.4 and 0.8 of the
                                    // way from the previous point.
                                    float lfTrickCount = Math.Min(sfShockWaveMinDamage, lfGap);
                                    while (liComplementCount < lfTrickCount / 4f)
                                    {
                                        Vector2 lComplementPosition = Vector2.Lerp(lLastPosition, mavVehicleTrailPositions[i], liComplementCount / lfTrickCount * 4f);
                                        mGameInstance.LevelRenderer.BatchDrawSprite(lComplementPosition, lColor, mafVehicleTrailAngles[i], new Vector2(mVehicleBoostTex.Width / 2f, mVehicleBoostTex.Height / 2f), 1f);
                                        liComplementCount++;
                                    }
                                }
                            }
                        }
                        lLastPosition = mavVehicleTrailPositions[i];
                        lbIsFirst = false;
                    }
                }
                mGameInstance.LevelRenderer.BatchEndSprite();
            }

            // Time left in the ring animation: 0.2 right after an emission and 0 when done. The
            // ring scale 2 - 10t grows from 0 to 2 while its brightness 3t × (1 + power / 2) / 1.5
            // falls to 0; at emission with power 2 that brightness is 0.8.
            float lfShockWaveAnimationTimer = sfShockWaveAnimationDuration - mfShockWaveAnimationTimer;
            Color lShockWaveColor = mVehicleColor * (lfShockWaveAnimationTimer * 3f * (1f + mfCurrentShockWavePower / 2f) / sfMoveImpulse);
            mGameInstance.LevelRenderer.DrawSprite(
                mShockWaveTex, Position, lShockWaveColor, Angle, 
                new Vector2(mShockWaveTex.Width / 2f, mShockWaveTex.Height / 2f), 2f - lfShockWaveAnimationTimer * sfShockWaveMinDamage
            );
        }

        public override void DrawUnder()
        {
            // Link channel particles are drawn in this under layer, apart from the emitters drawn
            // in DrawLevel.
            mLinkChannelEmitter.Draw();
        }

        /// <summary>
        /// Draws particles, the bar body (only before exploding) and both wheels with fade-in,
        /// explosion fade-out and immunity blinking, plus a wheel glow while charging.
        /// </summary>
        public override void DrawLevel()
        {
            if (!IsSpawned) return;

            float lfAlpha = 1f;
            if (mfImmuneTime > 0f)
            {
                // Pulses eight times per second of immunity: |cos(8πt)| is 1 at t = 1 and 0 at t =
                // 0.9375.
                lfAlpha = (float)Math.Abs(Math.Cos(mfImmuneTime * Math.PI * 8f));
            }

            DrawShadow(lfAlpha);

            // Vehicle
            float lfFadeOut = Math.Min(1f, mfFadeInTime * 3);
            if (HasExploded)
            {
                lfFadeOut = Math.Max(0f, 1 - mfExplodeTime * 2f);
            }
            Color lColor = Color.White * lfFadeOut * lfAlpha;

            // Charge
            mChargeEmitter.Draw();
            mDamageEmitter.Draw();
            mShockWavePartEmitter.Draw();
            mGrabPartEmitter.Draw();

            if (!HasExploded)
            {
                mGameInstance.LevelRenderer.DrawSprite(
                    SpriteSheet.Texture, Position, BarSourceRect, lColor, Angle,
                    new Vector2(BarSourceRect.Width / 2f, BarSourceRect.Height / 2f), 1f
                );
            }
            // Wheel sprites turn at a third of the body rotation.
            float lfLeftWheeldAngle = mLeftWheelBody.Rotation / 3f;
            float lfRighttWheelAngle = mRightWheelBody.Rotation / 3f;
            mGameInstance.LevelRenderer.DrawSprite(
                SpriteSheet.Texture, mLeftWheelPosition * GameInstance.PhysicsRatio, WheelSourceRect, lColor, lfLeftWheeldAngle,
                new Vector2(WheelSourceRect.Width / 2f, WheelSourceRect.Height / 2f), 1f
            );
            mGameInstance.LevelRenderer.DrawSprite(
                SpriteSheet.Texture, mRightWheelPosition * GameInstance.PhysicsRatio, WheelSourceRect, lColor, lfRighttWheelAngle,
                new Vector2(WheelSourceRect.Width / 2f, WheelSourceRect.Height / 2f), 1f
            );
            // WheelGlow
            if (mfShockWaveChargeTimer > 0f)
            {
                // Glow strength is the charge time in seconds multiplied into the colour, so it
                // brightens over the first second of charge; smash mode's pinned charge keeps it
                // lit while Charge is held.
                mGameInstance.LevelRenderer.DrawSprite(
                    mWheelGlowTex, mLeftWheelPosition * GameInstance.PhysicsRatio, lColor * mfShockWaveChargeTimer, lfLeftWheeldAngle,
                    new Vector2(mWheelGlowTex.Width / 2f, mWheelGlowTex.Height / 2f), 1f
                );
                mGameInstance.LevelRenderer.DrawSprite(
                    mWheelGlowTex, mRightWheelPosition * GameInstance.PhysicsRatio, lColor * mfShockWaveChargeTimer, lfRighttWheelAngle,
                    new Vector2(mWheelGlowTex.Width / 2f, mWheelGlowTex.Height / 2f), 1f
                );
            }
        }
        #endregion

        #region Getters
        /// <summary>
        /// Average wheel velocity in physics units, not multiplied by PhysicsRatio, unlike
        /// Position.
        /// </summary>
        public Vector2 GetVelocity()
        {
            return (mLeftWheelBody.GetLinearVelocity() + mRightWheelBody.GetLinearVelocity()) / 2f;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Only the constructor, Spawn and Unspawn change it.
        /// </summary>
        public bool IsSpawned { get; private set; }

        public float Health
        {
            get
            {
                return mfHealth;
            }
        }

        /// <summary>
        /// Set true only by Explode; cleared by the constructor, Spawn and Unspawn.
        /// </summary>
        public bool HasExploded { get; private set; }

        /// <summary>
        /// True between a Spawn and its Explode; Heal, Damage, Explode and PhysicsStepUpdate do
        /// nothing outside this window.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                return IsSpawned && !HasExploded;
            }
        }

        public float UnspawnTime { get { return mfUnspawnTime; } }

        #endregion
    }
}
