/*
 * Marks a place where vehicles can spawn, as a static circular sensor body at the centre of the
 * marker's sprite. Update recomputes each frame whether the point is free. The point is
 * unavailable while any non-sensor fixture touches the sensor, and a LosingTeam point is also
 * unavailable once HasSpawned is set. DrawUnder draws the checkpoint sprite centred on Position
 * under the same type rule.
 */
using Box2D.XNA;

using VectorLevel.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using stenciL.InGame;

namespace stenciL.InGame.GameObjects
{
    public class SpawnPoint : GameObject
    {
        private Texture2D mSpawnPointTex;
		private Body mBody;
        public bool IsAvailable;
        public SpawnPointType SpawnPointType;
        public bool HasSpawned;

        public SpawnPoint(GameInstance _gameInstance, Marker _marker, SpawnPointType _type)
            : base(_gameInstance, _marker)
        {
            mSpawnPointTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/ActiveCheckPoint");
            IsAvailable = false;
            SpawnPointType = _type;
            HasSpawned = false;

			BodyDef bodyDef = new BodyDef();
            // Marker.Position is treated as the sprite's top-left corner; the body sits at the
            // sprite centre, converted from pixels by PhysicsRatio.
            bodyDef.position = (_marker.Position + new Vector2(mSpawnPointTex.Width / 2f, mSpawnPointTex.Height / 2f)) / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;

            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape convexShape = new CircleShape();
			// The radius is in physics units, which is 1.5 times PhysicsRatio in pixels.
			convexShape._radius = 1.5f;
            fixtureDef.shape = convexShape;
            // As a sensor it detects overlaps without pushing vehicles.
            fixtureDef.isSensor = true;

            mBody.CreateFixture(fixtureDef);
        }

        public override void Update(float _fElapsedTime)
        {
            // Availability is rebuilt from scratch each frame before contacts are checked.
            if(SpawnPointType != SpawnPointType.LosingTeam)
            {
                IsAvailable = true;
            }
            else
            {
				IsAvailable = !HasSpawned;
			}

            for (ContactEdge edge = mBody.GetContactList(); null != edge; edge = edge.Next)
            {
                Contact contact = edge.Contact;
				// A contact can be listed while not touching, so only touching contacts count.
				if (contact.IsTouching())
                {
                    // Whichever fixture belongs to this body, the other must be a non-sensor;
                    // overlapping another sensor does not block the point.
                    if (
                        (contact.GetFixtureA().GetBody() == mBody && false == contact.GetFixtureB().IsSensor()) ||
                        (contact.GetFixtureB().GetBody() == mBody && false == contact.GetFixtureA().IsSensor())
                        )
                    {
                        IsAvailable = false;
                        break;
                    }
                }
            }
        }

        public override void DrawUnder()
        {
            if (SpawnPointType != SpawnPointType.LosingTeam || !HasSpawned)
            {
                mGameInstance.LevelRenderer.DrawSprite(mSpawnPointTex, Position, Color.White, 0, new Vector2(mSpawnPointTex.Width / 2f, mSpawnPointTex.Height / 2f), 1f);
            }
        }

        public Vector2 Position
        {
            // This is the same centre offset the physics body uses, in pixels.
            get { return Marker.Position + new Vector2(mSpawnPointTex.Width / 2f, mSpawnPointTex.Height / 2f); }
        }
    }
}
