/*
 * Simulates an enemy disc that sleeps until a living vehicle comes within 800 pixels, then rolls
 * toward it and periodically pushes nearby objects away with a shockwave. Start spawns it unless
 * its marker name is among the saved destroyed enemies, and Spawn builds an inactive physics body.
 * Update wakes the body when it is on screen and deactivates it after 2 seconds off screen. It
 * also drives the chase and the shockwave cycle, and explodes the enemy when Health reaches zero.
 * An explosion reports the kill to the game mode, credited to the last targeted vehicle's player,
 * and the body is unspawned 0.5 seconds later while DrawLevel fades it out.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VectorLevel.Entities;
using Microsoft.Xna.Framework.Audio;
using Box2D.XNA;
using stenciL.InGame.Particles;

namespace stenciL.InGame.GameObjects
{
    public class Swarmer : GameObject
    {
        private Texture2D mSmasherSleepingTex;
        private Texture2D mSmasherAwakeTex;
        private Texture2D mSmasherGlowTex;
        private Texture2D mDamageParticleTex;
        /// <summary>
        /// This count is also the particle burst size used by Explode.
        /// </summary>
        private const int siDamageParticleCount = 50;

        private Emitter mDamageEmitter;
        private SoundEffect mDamageSFX;
        private SoundEffect mExplodeSFX;
        private SoundEffect mShockWaveSFX;

        /// <summary>
        /// Counts seconds the active body has spent off screen. Reaching sfDeactiveDelay
        /// deactivates the body.
        /// </summary>
        private float mfDeactivateTimer;
        private const float sfDeactiveDelay = 2.0f;

        public Vector2 Position { get; private set; }

        public bool IsSpawned { get; private set; }
        public bool IsAwake { get; private set; }
        public bool HasExploded { get; private set; }

        private float mfExplodeTime;

        /// <summary>
        /// Body is null whenever the enemy is not spawned. Update and DrawLevel check IsSpawned
        /// before using it.
        /// </summary>
        public Body Body;
        /// <summary>
        /// This fixture is created when the shockwave timer runs out and destroyed when the wave
        /// fires on a later awake frame.
        /// </summary>
        private Fixture mShockwaveSensorFixture;

        /// <summary>
        /// These shapes are shared by every Swarmer. The shockwave sensor's radius of 12.5 is ten
        /// times the body radius of 1.25, in physics units.
        /// </summary>
        public static CircleShape SwarmerShape;
        public static CircleShape SwarmerShockwaveSensorShape;

        /// <summary>
        /// This is the vehicle credited with the kill. Waking, shockwaves and links set it, and it
        /// is kept after that vehicle moves away.
        /// </summary>
        private Vehicle mTargetVehicle;

        /// <summary>
        /// Health starts at Max (30) on each spawn, and Damage clamps it at zero.
        /// </summary>
        public float Health;

        private float mfAngle;

        //shock wave stuff


        private float mfShockwaveTimer;


        private Texture2D mWavePartTex;
        private const int siShockWaveParticleCount = 100;
        private const float sfShockWavePartSpeed = 5000.0f;
        private RadialBehavior mWavePartBehavior;
        private Emitter mWavePartEmitter;


        static Swarmer()
        {
            SwarmerShape = new CircleShape();
            SwarmerShape._radius = 1.25f;

            SwarmerShockwaveSensorShape = new CircleShape();
            SwarmerShockwaveSensorShape._radius = 12.5f;

        }

        public Swarmer(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            mSmasherSleepingTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Swarmer");
            mSmasherAwakeTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/SwarmerAwake");
            mSmasherGlowTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/SwarmerGlow");

            mDamageParticleTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/DamagePart");
            mDamageEmitter = new Emitter(new LinearBehavior(2000.0f), mGameInstance, mDamageParticleTex, siDamageParticleCount);


            mWavePartTex = mGameInstance.Content.Load<Texture2D>(@"Sprites/InGame/WavePart");
            mWavePartBehavior = new RadialBehavior(Swarmer.sfShockWavePartSpeed);
            mWavePartEmitter = new Emitter(mWavePartBehavior, mGameInstance, mWavePartTex, Swarmer.siShockWaveParticleCount);

            mDamageSFX = mGameInstance.Content.Load<SoundEffect>(@"Sounds/InGame/Vehicle/Damage");
            mExplodeSFX = mGameInstance.Content.Load<SoundEffect>(@"Sounds/InGame/Vehicle/Explode");
            mShockWaveSFX = mGameInstance.Content.Load<SoundEffect>(@"Sounds/InGame/ShockWaveSwarmer");

            IsSpawned = false;
            IsAwake = false;
            mfAngle = 0.0f;
            mfExplodeTime = 0.0f;
        }

        public override void Start()
        {
                // An enemy recorded as destroyed in saved progress is never spawned.
                if (!mGameInstance.SavedDestroyedEnemies.Contains(Marker.Name))
                {
                    Spawn(Marker.Position);
                }

        }

        public void Spawn(Vector2 _vPosition)
        {
            BodyDef myBodyDef = new BodyDef();
            // The body is placed at the marker corner plus half the sprite size, without applying
            // the marker rotation.
            myBodyDef.position = (_vPosition + new Vector2(mSmasherSleepingTex.Width / 2.0f, mSmasherSleepingTex.Height / 2.0f)) / GameInstance.PhysicsRatio;
            myBodyDef.type = BodyType.Dynamic;
            myBodyDef.userData = this;
            // High angular damping bleeds off the spin that the chase's angular impulses add.
            myBodyDef.angularDamping = 50.0f;

            Body = mGameInstance.Physics.CreateBody(myBodyDef);
            Position = Body.Position * GameInstance.PhysicsRatio;

            FixtureDef myFixtureDef = new FixtureDef();
            myFixtureDef.shape = SwarmerShape;
            myFixtureDef.density = 0.01f;
            myFixtureDef.friction = 0.5f;
            myFixtureDef.restitution = 0.3f;

            Body.CreateFixture(myFixtureDef);
            // The body starts inactive and is only simulated once Update sees it on screen.
            Body.SetActive(false);

            IsSpawned = true;

            IsAwake = false;
            mfAngle = 0.0f;
            
            Health = Max;
            mfExplodeTime = 0.0f;
            mTargetVehicle = null;

            // This reset makes the next timer expiry add the sensor fixture first and fire later.
            mbWillEmitShockwave = false;
            SetupShockwaveTimer();
        }

        public void Unspawn()
        {
            IsSpawned = false;
            mGameInstance.Physics.DestroyBody(Body);
            Body = null;
        }

        const float Max = 30.0f;

        /// <summary>
        /// Being hit by another object's shockwave retargets this enemy onto a hitting vehicle. It
        /// always accepts the impulse.
        /// </summary>
        public override bool ApplyShockwave(GameObject _object)
        {
            Vehicle vehicle = _object as Vehicle;
            if (vehicle != null)
            {
                mTargetVehicle = vehicle;
            }

            return true;
        }

        /// <summary>
        /// A link is always accepted, and a linking vehicle becomes the target.
        /// </summary>
        public override bool TryStartLink(GameObject _object)
        {
            Vehicle vehicle = _object as Vehicle;
            if (vehicle != null)
            {
                mTargetVehicle = vehicle;
            }

            return true;
        }

        /// <summary>
        /// Damage is refused once the enemy has exploded. Otherwise the particle count is twice the
        /// damage, truncated, with a minimum of 1. For example, 2.3 damage gives 4 particles, and
        /// 0.4 damage still gives 1.
        /// </summary>
        public override bool Damage(float _fDamage, bool _bIsLevel)
        {
            if (HasExploded)
            {
                return false;
            }

            Health = Math.Max(0.0f, Health - _fDamage);


            mDamageEmitter.SpawnParticles(Position, Math.Max(1,(int)(_fDamage*2)));
            mDamageSFX.Play(mGameInstance.GetVolumeAt(Position), 0.0f, 0.0f);

            return true;
        }

        /// <summary>
        /// The guard limits the sound, particles and kill notification to once per spawn.
        /// </summary>
        public void Explode()
        {
            if (!HasExploded)
            {
                mExplodeSFX.Play(mGameInstance.GetVolumeAt(Position), 0.0f, 0.0f);
                HasExploded = true;
                IsAwake = false;
                mfExplodeTime = 0.0f;


                mDamageEmitter.SpawnParticles(Position, Swarmer.siDamageParticleCount);

                if (mTargetVehicle != null)
                {
                    mGameInstance.GameMode.NotifyEnemyDestroyed(mTargetVehicle.Player, Marker.Name);
                }
                else
                {
                    mGameInstance.GameMode.NotifyEnemyDestroyed(null, Marker.Name);
                }
            }
        }

        public void EmitShockwave()
        {
            mWavePartEmitter.SpawnParticles(Position, 20);
            mShockWaveSFX.Play(mGameInstance.GetVolumeAt(Position), 0.0f, 0.0f);

            // Only touching contacts between the shockwave sensor and a non-sensor fixture of
            // another game object receive a push.
            for (ContactEdge contactEdge = Body.GetContactList(); contactEdge != null; contactEdge = contactEdge.Next)
            {
                if (contactEdge.Contact.IsTouching())
                {
                    Body other;
                    GameObject otherObject;
                    bool bOtherIsSensor, bOurShokcwaveSensor;
                    // If fixture A belongs to a body with other user data, A is the other side and
                    // B should be ours. Otherwise B is taken as the other side.
                    if (contactEdge.Contact.GetFixtureA().GetBody().GetUserData() != this
                        && contactEdge.Contact.GetFixtureA().GetBody().GetUserData() != null)
                    {
                        other = contactEdge.Contact.GetFixtureA().GetBody();
                        otherObject = (other.GetUserData() as GameObject);
                        bOtherIsSensor = contactEdge.Contact.GetFixtureA().IsSensor();
                        bOurShokcwaveSensor = contactEdge.Contact.GetFixtureB() == mShockwaveSensorFixture;
                    }
                    else
                    {
                        other = contactEdge.Contact.GetFixtureB().GetBody();
                        otherObject = (other.GetUserData() as GameObject);
                        bOtherIsSensor = contactEdge.Contact.GetFixtureB().IsSensor();
                        bOurShokcwaveSensor = contactEdge.Contact.GetFixtureA() == mShockwaveSensorFixture;
                    }

                    if (bOurShokcwaveSensor && otherObject != null && this != otherObject && !bOtherIsSensor)
                    {
                        // The impulse has a fixed magnitude of 2.5, pointing from this body's
                        // centre to the other's, so distance does not weaken it. For example, an
                        // object straight to the right gets (2.5, 0).
                        Vector2 vForceDir = other.Position - Body.Position;
                        float fAngle = (float)Math.Atan2(vForceDir.Y, vForceDir.X);

                        float fForceMagnitude = 2.5f;

                        Vector2 vForce = new Vector2(fForceMagnitude * (float)Math.Cos(fAngle),
                            fForceMagnitude * (float)Math.Sin(fAngle));
                        // The target can refuse the push by returning false from ApplyShockwave.
                        if (otherObject.ApplyShockwave(this))
                        {
                            other.ApplyLinearImpulse(vForce, other.GetWorldCenter());
                        }

                
                    }
                    
                    
                   
                }
            }
        }

        
        private void SetupShockwaveTimer()
        {
            // Sets a random delay of 1 to 5 seconds until the next shockwave.
            mfShockwaveTimer = 1.0f + (float)mGameInstance.Random.NextDouble() * 4.0f; 
        }

        public override void Update(float _fElapsedTime)
        {
            if (!IsSpawned)
                return;

            // Position is cached in pixels for the distance checks and for drawing.
            Position = Body.Position * GameInstance.PhysicsRatio;

            //deactivate when off screen for a while
            if (!Body.IsActive())
            {
                if (mGameInstance.IsOnScreen(Position))
                {
                    Body.SetActive(true);
                    mfDeactivateTimer = 0.0f;
                }
            }
            else
                if (!mGameInstance.IsOnScreen(Position))
                {
                    // Coming back on screen clears this count, so only 2 continuous seconds off
                    // screen deactivate the body.
                    mfDeactivateTimer += _fElapsedTime;
                    if (mfDeactivateTimer >= sfDeactiveDelay)
                    {
                        Body.SetActive(false);
                    }
                }
                else
                {
                    mfDeactivateTimer = 0.0f;
                }

            // IsAwake is recomputed every frame, so it turns false as soon as no living vehicle is
            // within range, and stays false after exploding.
            IsAwake = false;
            //check if awake
            Vehicle targetVehicle = null;

            if (!HasExploded)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    if (player.Vehicle.IsAlive && Vector2.Distance(player.Vehicle.Position, Position) < 800.0f)
                    {
                        IsAwake = true;
                        targetVehicle = player.Vehicle;
                        break;
                    }
                }
            }

            if (IsAwake)
            {
                mTargetVehicle = targetVehicle;

                mfAngle = (float)Math.Atan2(mTargetVehicle.Position.Y - Position.Y, mTargetVehicle.Position.X - Position.X);
                // The chase uses only which side the target is on. Each frame it adds a spin of
                // 1.5 times the elapsed time and a sideways push of 0.5 times the elapsed time,
                // and nothing when the two are exactly level.
                if (mTargetVehicle.Position.X < Position.X)
                {
                    Body.ApplyAngularImpulse(-1.5f * _fElapsedTime);
                    Body.ApplyLinearImpulse(new Vector2(-0.5f * _fElapsedTime, 0.0f), Body.GetWorldCenter());
                }
                else if (mTargetVehicle.Position.X > Position.X)
                {
                    Body.ApplyAngularImpulse(1.5f * _fElapsedTime);
                    Body.ApplyLinearImpulse(new Vector2(0.5f * _fElapsedTime, 0.0f), Body.GetWorldCenter());
                }

                // The timer only runs while awake. On the first expired frame the sensor fixture
                // is added, and the wave fires on the next awake frame, so a physics step runs
                // before EmitShockwave reads the sensor's contacts.
                mfShockwaveTimer -= _fElapsedTime;
                if (mfShockwaveTimer <= 0.0f)
                {
                    
                    if (!mbWillEmitShockwave)
                    {
                        FixtureDef shockwaveSensorFixtureDef = new FixtureDef();
                        shockwaveSensorFixtureDef.shape = SwarmerShockwaveSensorShape;
                        shockwaveSensorFixtureDef.isSensor = true;

                        mShockwaveSensorFixture = Body.CreateFixture(shockwaveSensorFixtureDef);
                        mbWillEmitShockwave = true;
                    }
                    else
                    {
                        EmitShockwave();
                        SetupShockwaveTimer();
                        mbWillEmitShockwave = false;

                        Body.DestroyFixture(mShockwaveSensorFixture);
                        mShockwaveSensorFixture = null;
                    }
                }
            }

            mDamageEmitter.Update(_fElapsedTime);
            mWavePartEmitter.Update(_fElapsedTime);

            if (HasExploded)
            {
                mfExplodeTime += _fElapsedTime;
                // Unspawning at 0.5 s matches DrawLevel's fade, whose alpha 1 - t*2 reaches zero
                // at 0.5.
                if (mfExplodeTime > 0.5f)
                {
                    Unspawn();
                        
                }
            }
            else
            {
                // A test for exactly zero works because Damage clamps Health with Math.Max.
                if (Health == 0.0f)
                {
                    Explode();
                }

            }
            
        }

        /// <summary>
        /// This flag is true while the shockwave sensor is attached and the wave is due on the next
        /// awake frame.
        /// </summary>
        bool mbWillEmitShockwave;

       


        public override void DrawLevel()
        {
            if (!IsSpawned)
            {
                return;
            }
            mDamageEmitter.Draw();
            mWavePartEmitter.Draw();

            Texture2D tex = (IsAwake ? mSmasherAwakeTex : mSmasherSleepingTex);

            float fAlpha = 1.0f;
            if (HasExploded)
            {
                fAlpha = Math.Max(0.0f, 1.0f - mfExplodeTime * 2.0f);
            }

            Color color = new Color(1.0f, 1.0f, 1.0f) * fAlpha;

            mGameInstance.LevelRenderer.DrawSprite(tex, Position, color, Body.Rotation, new Vector2(mSmasherSleepingTex.Width / 2.0f, mSmasherSleepingTex.Height / 2.0f), 1.0f);

            // The glow shows in the last 2 seconds before the timer runs out, brightening toward
            // full. For example, with 0.5 s left its alpha is 0.75.
            if (IsAwake && !HasExploded && mfShockwaveTimer < 2.0f)
            {
                mGameInstance.LevelRenderer.DrawSprite(mSmasherGlowTex, Position, Color.White * (1.0f-(mfShockwaveTimer / 2.0f)), Body.Rotation, new Vector2(mSmasherSleepingTex.Width / 2.0f, mSmasherSleepingTex.Height / 2.0f), 1.0f);
            }

        }

    }
}
