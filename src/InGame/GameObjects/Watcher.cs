/*
 * Drives a fixed laser turret. Each Update picks the nearest living vehicle within 1000 pixels,
 * eases the turret angle toward it and casts a ray 1000 pixels along the current facing. When the
 * closest thing hit is a vehicle and the beam has hit something for over a second, that vehicle is
 * destroyed. DrawLevel reads the state left by the last Update. Start must run before Update
 * because it creates the looping sound that Update plays, and Stop disposes that sound.
 */
using System;

using Box2D.XNA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
    public class Watcher : GameObject
    {
        private const float sfMaxDistance = 1000.0f;
        private const float sfWarmUpDuration = 1.0f;

        private Texture2D mWatcherSleepingTex;
        private Texture2D mWatcherAwakeTex;
        private Texture2D mWatcherLaserTex;
        private Texture2D mWatcherLaserFocusTex;

        private SoundEffect mLaserLoopSFX;
        private SoundEffectInstance mLaserLoopSFXInstance;

        public Body Body;

        private Vehicle mTargetVehicle;
        private Vehicle mRayVehicle;

        /// <summary>
        /// Seconds the beam has been hitting something without a gap. It charges on any non-sensor
        /// hit, not only on vehicles, so a beam warmed up on a wall kills at once when swept onto a
        /// vehicle. A frame with no hit, or with no target, resets it to zero.
        /// </summary>
        private float mfWarmUp;

        public bool IsAwake { get; private set; }
        private float mfAngle;

        private Vector2 mvTarget;
        private Vector2 mvRayCollide;
        private bool mbHasRayCollision;

        public Watcher(GameInstance _gameInstance, Marker _marker)
            : base(_gameInstance, _marker)
        {
            mWatcherSleepingTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/Watcher");
            mWatcherAwakeTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/WatcherAwake");
            mWatcherLaserTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/WatcherShot");
            mWatcherLaserFocusTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/WatcherShotFocus");

            mLaserLoopSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/LaserLoop");

            BodyDef bodyDef = new BodyDef();
            // The marker gives the sprite's top-left corner, so half the sleeping texture is added
            // to reach its centre, and the sum is divided by PhysicsRatio to turn pixels into
            // physics units.
            bodyDef.position = (Marker.Position + new Vector2(mWatcherSleepingTex.Width / 2.0f, mWatcherSleepingTex.Height / 2.0f)) / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;
            bodyDef.userData = this;

            Body = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            circleShape._radius = 2.5f;
            fixtureDef.shape = circleShape;
            Body.CreateFixture(fixtureDef);

            IsAwake = false;
            mfAngle = 0.0f;
        }

        public override void Start()
        {
            mLaserLoopSFXInstance = mLaserLoopSFX.CreateInstance();
            mLaserLoopSFXInstance.IsLooped = true;
        }

        public override void Stop()
        {
            mLaserLoopSFXInstance.Dispose();
        }

        public override void Update(float _fElapsedTime)
        {
            IsAwake = false;
            
            mTargetVehicle = null;
            float fMaxDistance = sfMaxDistance;
            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player.Vehicle.IsAlive)
                {
                    float fDistance = Vector2.Distance(player.Vehicle.Position, Position);
                    // A vehicle must be strictly closer than 1000 and closer than every earlier
                    // one, so on a tie the first player found is kept.
                    if (fDistance < fMaxDistance)
                    {
                        mTargetVehicle = player.Vehicle;
                        fMaxDistance = fDistance;
                    }
                }
            }

            if (mTargetVehicle != null)
            {
                IsAwake = true;
                mLaserLoopSFXInstance.Play();
                mLaserLoopSFXInstance.Volume = mGameInstance.GetVolumeAt(Position);

                float fAngle = (float)Math.Atan2(mTargetVehicle.Position.Y - Position.Y, mTargetVehicle.Position.X - Position.X);
                // Turns by dt*π of the wrapped angular gap on each call, about 5% per frame at 60
                // fps, so the beam trails a moving target.
                mfAngle += MathHelper.Lerp(0.0f, GameInstance.WrapAngle(fAngle - mfAngle), (float)(_fElapsedTime * Math.PI));
                mfAngle = GameInstance.WrapAngle(mfAngle);

                mbHasRayCollision = false;
                mRayVehicle = null;
                mfWarmUp += _fElapsedTime;
                // The ray ends 1000 pixels along the current facing, not at the target, so a
                // vehicle is only hit once the turret has turned onto it.
                mvTarget = Body.Position * GameInstance.PhysicsRatio + new Vector2((float)Math.Cos(mfAngle), (float)Math.Sin(mfAngle)) * sfMaxDistance;
                mGameInstance.Physics.RayCast(RayCastCallback, Body.Position, mvTarget / GameInstance.PhysicsRatio);
                // the closest fixture stops the ray: only a vehicle with nothing before it is shot
                if (mRayVehicle != null && mfWarmUp > sfWarmUpDuration)
                {
                    mRayVehicle.Damage(float.PositiveInfinity, false);
                }
                if (!mbHasRayCollision)
                {
                    mfWarmUp = 0.0f;
                }
            }
            else
            {
                mLaserLoopSFXInstance.Stop();
                mfWarmUp = 0.0f;
            }
        }

        public float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            GameObject gameObject = fixture.GetBody().GetUserData() as GameObject;
            Vehicle vehicle = gameObject as Vehicle;

            if (fixture.IsSensor() || gameObject == this)
            {
                // Returning -1 makes Box2D ignore this fixture, which skips sensors and the
                // turret's own body.
                return -1.0f;
            }

            mRayVehicle = vehicle;
            // Hit point in pixels, interpolated from the ray start toward mvTarget by the
            // fraction.
            mvRayCollide = Body.Position * GameInstance.PhysicsRatio + (mvTarget - Body.Position * GameInstance.PhysicsRatio) * fraction;
            mbHasRayCollision = true;

            // Returning the fraction clips the ray at this hit, so later callbacks report only
            // closer fixtures and the stored values end up describing the closest one. mRayVehicle
            // is null when that body is not a Vehicle.
            return fraction;
        }

        public override void DrawLevel()
        {
            Texture2D texture = IsAwake ? mWatcherAwakeTex : mWatcherSleepingTex;
            if (mTargetVehicle != null && mbHasRayCollision)
            {
                Vector2 vPosition = (Position + mvRayCollide) / 2.0f;
                // The beam fades in to 30% while charging and jumps to full once charged; after
                // half a second it is at 0.15.
                float fOpacity = 0.3f * mfWarmUp / sfWarmUpDuration;
                if (mfWarmUp >= sfWarmUpDuration)
                {
                    fOpacity = 1.0f;
                }

                // The beam sprite is centred midway between the turret and the hit point and is
                // stretched along x to their distance.
                mGameInstance.LevelRenderer.DrawSprite(mWatcherLaserTex, vPosition, Color.White * fOpacity, mfAngle, new Vector2(mWatcherLaserTex.Width, mWatcherLaserTex.Height) / 2.0f, new Vector2(Vector2.Distance(Position, mvRayCollide) / mWatcherLaserTex.Width, 1.0f));
                mGameInstance.LevelRenderer.DrawSprite(mWatcherLaserFocusTex, mvRayCollide, Color.White * fOpacity, 0.0f, new Vector2(mWatcherLaserFocusTex.Width, mWatcherLaserFocusTex.Height) / 2.0f, 1.0f);
            }

            mGameInstance.LevelRenderer.DrawSprite(texture, Position, Color.White, mfAngle, new Vector2(mWatcherSleepingTex.Width / 2.0f, mWatcherSleepingTex.Height / 2.0f), 1.0f);
        }

        public Vector2 Position
        {
            get
            {
                return Marker.Position + new Vector2(mWatcherSleepingTex.Width / 2.0f, mWatcherSleepingTex.Height / 2.0f);
            }
        }
    }
}
