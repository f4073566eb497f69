/*
 * Builds a spinning saw from a level marker as a static Box2D sensor circle. While it has a path
 * and is switched on, it moves along the path's mesh vertices at a fixed speed, wrapping around in
 * the chosen direction. Each frame, any non-sensor body whose user data is a GameObject and that
 * touches the saw receives infinite damage. The body is deactivated after staying off screen for a
 * delay and reactivated when it comes back. Start must run before Update, because Update sets the
 * volume on the sound instance that Start creates; Stop disposes that instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using VectorLevel.Entities;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
    internal class CircularSaw : GameObject
    {
        /// <summary>
        /// Seconds the saw must stay continuously off screen before its body is deactivated.
        /// </summary>
        private const float sfDeactiveDelay = 2f;
        /// <summary>
        /// Travel speed in physics units per second, since it is compared against distances between
        /// body positions.
        /// </summary>
        private const float sfSpeed = 15f;
        private const float sfRadius = 130f;
        /// <summary>
        /// Margin passed to IsOnScreen, so activation uses a slightly enlarged view.
        /// </summary>
        private const float sfExtendedRadius = 200f;

        /// <summary>
        /// Centre of the saw in level units; it drives drawing, sound volume and the on-screen
        /// checks.
        /// </summary>
        private Vector2 mvPosition;
        private Texture2D mCircularSawTex;

        private SoundEffect mCircularSawSFX;
        private SoundEffectInstance mCircularSawSFXInstance;

        private Body mBody;
        private Fixture mSensorFixture;

        /// <summary>
        /// Off-screen time accumulated while the body is active; reset whenever the saw is seen
        /// again or reactivated.
        /// </summary>
        private float mfDeactivateTimer;
        /// <summary>
        /// Index into Path.MeshVertices of the vertex the saw is currently heading toward.
        /// </summary>
        private int miCurrentPathVertex;
        private bool mbIsMoving;
        private bool mbIsGoingClockwise;
        /// <summary>
        /// Sprite rotation in radians, purely visual.
        /// </summary>
        private float mfAngle;

        public CircularSaw(GameInstance _gameInstance, Marker _marker, VectorLevel.Entities.Path _path, bool _bIsGoingClockwise)
            : base(_gameInstance, _marker, _path)
        {
            mCircularSawTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/CircularSaw01");
            mCircularSawSFX = mGameInstance.Content.Load<SoundEffect>("Sounds/InGame/Chainsaw");

            mbIsMoving = true;

            mbIsGoingClockwise = _bIsGoingClockwise;

            // Joining the marker's group is how ReceiveMessage later gets the switch messages.
            if (_marker.Parent.Type == EntityType.GROUP)
            {
                mGameInstance.SubscribeToGroup(_marker.Parent.Name, this);
            }

            // The marker position is a corner, so the centre is offset by half the texture rotated
            // by the marker angle; a 64x64 texture at angle 0 gives an offset of (32, 32).
            Vector2 lvHalfTextureSize = new Vector2(mCircularSawTex.Width / 2.0f, mCircularSawTex.Height / 2.0f);
            Vector2 lvRotatedHalfSize = Vector2.Transform(lvHalfTextureSize, Matrix.CreateRotationZ(Marker.Angle));

            mvPosition = Marker.Position + lvRotatedHalfSize;

            BodyDef lBodyDef = new BodyDef();
            // Level units are divided by PhysicsRatio to get Box2D units, and multiplied back when
            // reading the body position.
            lBodyDef.position = mvPosition / GameInstance.PhysicsRatio;
            lBodyDef.angle = Marker.Angle;
            // Static, so movement comes only from assigning Position in Update, not from
            // velocities.
            lBodyDef.type = BodyType.Static;
            lBodyDef.userData = this;
            mBody = mGameInstance.Physics.CreateBody(lBodyDef);

            FixtureDef lFixtureDef = new FixtureDef();
            CircleShape lCircleShape = new CircleShape();
            // The radius is in physics units; as a sensor the fixture reports contacts without
            // pushing bodies.
            lCircleShape._radius = 6.5f;
            lFixtureDef.shape = lCircleShape;
            lFixtureDef.isSensor = true;
            mSensorFixture = mBody.CreateFixture(lFixtureDef);

            // Who is the current path vertex
            if (Path != null && mbIsMoving)
            {
                // The starting target is the vertex nearest the spawn point; on equal distances
                // the earlier index wins because the comparison is strict.
                float fClosestDistance = float.PositiveInfinity;
                int iIndex = 0;

                foreach (Vector2 lvVertex in Path.MeshVertices)
                {
                    float fDistance = (mBody.Position - lvVertex / GameInstance.PhysicsRatio).Length();
                    if (fDistance < fClosestDistance)
                    {
                        fClosestDistance = fDistance;
                        miCurrentPathVertex = iIndex;
                    }

                    iIndex++;
                }
            }

            mfAngle = 0.0f;
        }

        public override void Start()
        {
            // The sound loops silently until Update sets its volume from the saw's position.
            mCircularSawSFXInstance = mCircularSawSFX.CreateInstance();
            mCircularSawSFXInstance.IsLooped = true;
            mCircularSawSFXInstance.Volume = 0.0f;
            mCircularSawSFXInstance.Play();
        }

        public override void Stop()
        {
            // Gotta dispose our sounds.
            mCircularSawSFXInstance.Dispose();
        }

        public override void Update(float _fElapsedTime)
        {
            mCircularSawSFXInstance.Volume = mGameInstance.GetVolumeAt(mvPosition);

            // Activation uses hysteresis: it turns on at once when on screen, but turns off only
            // after sfDeactiveDelay seconds off screen.
            if (!mBody.IsActive())
            {
                if (mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius))
                {
                    mBody.SetActive(true);
                    mfDeactivateTimer = 0.0f;
                }
            }
            else
            {
                if (!mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius))
                {
                    mfDeactivateTimer += _fElapsedTime;
                    if (mfDeactivateTimer >= sfDeactiveDelay)
                    {
                        // Body gets out of simulation and contacts destroyed
                        mBody.SetActive(false);
                    }
                }
                else
                {
                    mfDeactivateTimer = 0.0f;
                }
            }

            // Apply movement along path
            if (Path != null && mbIsMoving)
            {
                // The target vertex is converted to physics units to match mBody.Position.
                Vector2 lvDesiredPathPos = Path.MeshVertices[miCurrentPathVertex] / GameInstance.PhysicsRatio;
                Vector2 lvDirection = lvDesiredPathPos - mBody.Position;
                Vector2 lvNormalDirection = lvDirection;
                lvNormalDirection.Normalize();

                float fTimeLeft = _fElapsedTime;
                // If this frame's travel distance overshoots the target, the saw snaps to it,
                // spends the time that leg took and retargets. With a 0.1 s step it can travel
                // 1.5; if the target is 0.5 away, about 0.0667 s remains, covering 1.0 toward the
                // next vertex. The 0.001 floor ends the loop on tiny remainders.
                while (fTimeLeft > 0.001f && sfSpeed * fTimeLeft > lvDirection.Length())
                {
                    mBody.Position = lvDesiredPathPos;
                    fTimeLeft = Math.Max(0.0f, fTimeLeft - lvDirection.Length() / sfSpeed);

                    if (mbIsGoingClockwise)
                    {
                        // Going clockwise increments the index and wraps to 0, so the path is
                        // followed as a closed loop.
                        ++miCurrentPathVertex;
                        if (miCurrentPathVertex >= Path.MeshVertices.Length)
                        {
                            miCurrentPathVertex = 0;
                        }
                    }
                    else
                    {
                        --miCurrentPathVertex;
                        if (miCurrentPathVertex < 0)
                        {
                            miCurrentPathVertex = Path.MeshVertices.Length - 1;
                        }
                    }

                    lvDesiredPathPos = Path.MeshVertices[miCurrentPathVertex] / GameInstance.PhysicsRatio;
                    lvDirection = lvDesiredPathPos - mBody.Position;
                    lvNormalDirection = lvDirection;
                    lvNormalDirection.Normalize();
                }

                // The leftover time moves the saw part of the way toward the current target.
                mBody.Position += lvNormalDirection * sfSpeed * fTimeLeft;

                mvPosition = mBody.Position * GameInstance.PhysicsRatio;
            }

            // Damage calc
            if (mBody.GetContactList() != null)
            {
                // Contacts
                for (ContactEdge lCE = mBody.GetContactList(); lCE != null; lCE = lCE.Next)
                {
                    // Contact edges can exist while the fixtures only overlap in bounding boxes,
                    // so only touching contacts count.
                    if (lCE.Contact.IsTouching())
                    {
                        Body lOtherBody;
                        GameObject lOtherGameObject;
                        bool lbIsOtherSensor;

                        // The other side is fixture A unless A belongs to this saw or has no user
                        // data, in which case B is used.
                        if (lCE.Contact.GetFixtureA().GetBody().GetUserData() != this && lCE.Contact.GetFixtureA().GetBody().GetUserData() != null)
                        {
                            lOtherBody = lCE.Contact.GetFixtureA().GetBody();
                            lOtherGameObject = lOtherBody.GetUserData() as GameObject;
                            lbIsOtherSensor = lCE.Contact.GetFixtureA().IsSensor();
                        }
                        else
                        {
                            lOtherBody = lCE.Contact.GetFixtureB().GetBody();
                            lOtherGameObject = lOtherBody.GetUserData() as GameObject;
                            lbIsOtherSensor = lCE.Contact.GetFixtureB().IsSensor();
                        }

                        // Sensor fixtures are skipped so that other trigger areas are not damaged.
                        if (!lbIsOtherSensor && lOtherGameObject != null && this != lOtherGameObject)
                        {
                            lOtherGameObject.Damage(float.PositiveInfinity, false);
                        }
                    }
                }
            }

            // The saw spins at 8 radians per second.
            mfAngle += _fElapsedTime * 8.0f;
        }

        public override void DrawAbove()
        {
            mGameInstance.LevelRenderer.DrawSprite(mCircularSawTex, mvPosition, Color.White, mfAngle, new Vector2(mCircularSawTex.Width / 2.0f, mCircularSawTex.Height / 2.0f), 1.0f);
        }

        /// <summary>
        /// Messages come from the group joined in the constructor; any string other than these two
        /// is ignored.
        /// </summary>
        public override void ReceiveMessage(string _strGroupName, string _strMessage)
        {
            switch (_strMessage)
            {
                case "SwitchOn": mbIsMoving = true; break;
                case "SwitchOff": mbIsMoving = false; break;
            }
        }
    }
}
