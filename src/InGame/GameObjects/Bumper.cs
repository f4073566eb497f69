/*
 * Places a static sensor pad that launches a vehicle resting on it. The constructor centres the
 * pad on its marker and builds a box sensor. Update scans the body's contacts each frame for a
 * touching vehicle and advances a boost timer, and DrawUnder picks one of four frames from that
 * same timer. While a vehicle stays on the pad it gets small pushes for 0.3 seconds, then one
 * strong push as the timer crosses 0.3, then nothing until the timer wraps at 0.5 and the cycle
 * repeats.
 */
using System;
using System.Linq;
using VectorLevel.Entities;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace stenciL.InGame.GameObjects
{
    class Bumper : GameObject
    {
        private Vector2 mvPosition;
        public Vector2 Position { get { return mvPosition; } }
        private Texture2D[] maBumperTexs;
        private Body mBody;
        private Fixture mSensorFixture;
        private float mfBoostTimer;

        public Bumper(GameInstance _gameInstance, Marker _marker)
            :
            base(_gameInstance, _marker)
        {

            maBumperTexs = new Texture2D[4];
            maBumperTexs[0] = _gameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Bumper");
            maBumperTexs[1] = _gameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Bumper01");
            maBumperTexs[2] = _gameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Bumper02");
            maBumperTexs[3] = _gameInstance.Content.Load<Texture2D>(@"Sprites/InGame/Bumper03");

			// The marker position is treated as the sprite's corner, so the half-size offset is
			// rotated by the marker angle to reach the centre. For example, a 100x60 texture at
			// angle 0 gives an offset of (50, 30).
			Vector2 vOffset = new Vector2(maBumperTexs[0].Width / 2.0f, maBumperTexs[0].Height / 2.0f);
			Vector2 vRotatedOffset = Vector2.Transform(vOffset, Matrix.CreateRotationZ(Marker.Angle));
			
			mvPosition = Marker.Position + vRotatedOffset;


            BodyDef bodyDef = new BodyDef();
            bodyDef.position = mvPosition / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();


            PolygonShape boxShape = new PolygonShape();
            // SetAsBox takes half extents. The box is 20 pixels narrower and shorter than the
            // texture, converted to physics units through PhysicsRatio.
            boxShape.SetAsBox((maBumperTexs[0].Width-20.0f) / 2.0f / GameInstance.PhysicsRatio, (maBumperTexs[0].Height-20.0f) / 2.0f / GameInstance.PhysicsRatio);
            fixtureDef.shape = boxShape;
			// As a sensor it reports overlaps without a collision response, so vehicles drive onto
			// it rather than bouncing off.
			fixtureDef.isSensor = true;
            fixtureDef.friction = 5.0f;
            fixtureDef.restitution = 0.0f;

            mSensorFixture = mBody.CreateFixture(fixtureDef);
        }

        public override void Update(float _fElapsedTime)
        {

            if (mBody.GetContactList() != null)
            {
                Vehicle vehicle = null;
                for (ContactEdge contactEdge = mBody.GetContactList(); contactEdge != null; contactEdge = contactEdge.Next)
                {
                    // Only touching contacts on the sensor fixture count. The first vehicle found
                    // is the only one boosted this frame.
                    if (contactEdge.Contact.IsTouching() && (contactEdge.Contact.GetFixtureA() == mSensorFixture || contactEdge.Contact.GetFixtureB() == mSensorFixture))
                    {
                        Fixture otherFixture = (contactEdge.Contact.GetFixtureA() == mSensorFixture ? contactEdge.Contact.GetFixtureB() : contactEdge.Contact.GetFixtureA());
                        Vehicle otherVehicle = otherFixture.GetBody().GetUserData() as Vehicle;
                        if (otherVehicle != null)
                        {
                            vehicle = otherVehicle;
                            break;
                        }
                    }
                }
                if (vehicle != null)
                {
                    // Keeping the previous value makes the strong boost fire once, on the single
                    // frame the timer crosses 0.3.
                    float fPrevTime = mfBoostTimer;
                    mfBoostTimer += _fElapsedTime;
                    if (fPrevTime < 0.3f && mfBoostTimer >= 0.3f)
                    {

                        // The boost points along the marker angle minus a quarter turn.
                        vehicle.ExternalBoost(Marker.Angle - (float)(0.5f * Math.PI), 40.0f);

                        mGameInstance.Camera.Shake(0.1f);
                    }
                    else
                    {
                        if (mfBoostTimer < 0.3f)
                        {
                            vehicle.ExternalBoost(Marker.Angle - (float)(0.5f * Math.PI), 0.2f);
                        }
                        else
                        {
                            // Between 0.3 and 0.5 seconds nothing is applied. Resetting at 0.5
                            // starts the small pushes again for a vehicle still on the pad.
                            if (mfBoostTimer >= 0.5f)
                            {
                                mfBoostTimer = 0.0f;
                            }
                        }
                    }
                }
                else
                {
                    // When no vehicle is on the pad, the cycle resets, so the next arrival starts
                    // with the small pushes.
                    mfBoostTimer = 0.0f;
                }
            }
            else
            {
                mfBoostTimer = 0.0f;
            }
        }

        public override void DrawUnder()
        {
            // The frame is the timer divided by 0.1, truncated and capped at 3. For example, 0.15
            // s shows frame 1, and anything from 0.3 s on shows frame 3. At rest the timer is 0,
            // so frame 0 shows.
            Texture2D tex = maBumperTexs[(int)Math.Min(3, (mfBoostTimer / 0.1f))];
            mGameInstance.LevelRenderer.DrawSprite(tex, mvPosition,
                Color.White, Marker.Angle, new Vector2(maBumperTexs[0].Width / 2.0f, maBumperTexs[0].Height / 2.0f),1.0f);
        }
    }
}
