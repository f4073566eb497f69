/*
 * Spawns a ball at a fixed spot whenever nothing is touching that spot. The constructor places a
 * static sensor circle at the centre of the spawner sprite, then creates the Ball and registers it
 * with the game instance. Each Update checks the sensor's contacts and spawns the ball there once
 * the game has started and the ball is not already spawned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NuclearWinter;
using NuclearWinter.GameFlow;
using VectorLevel;
using VectorLevel.Entities;
using Box2D.XNA;

namespace stenciL.InGame.GameObjects
{
    public class BallSpawner : GameObject
    {
        /// <summary>
        /// Recomputed every Update; it is true only when no contact on the sensor is touching.
        /// </summary>
        public bool IsAvailable;

        public Ball Ball;

        private Texture2D mBallSpawnerTex;

        private Body mBody;

        public BallSpawner(GameInstance _gameInstance, Marker _marker, bool _bIsInvulnerable)
            : base(_gameInstance, _marker)
        {
            mBallSpawnerTex = _gameInstance.Content.Load<Texture2D>("Sprites/InGame/BallSpawner");

            IsAvailable = false;

            BodyDef bodyDef = new BodyDef();
            // The body sits at the sprite centre, the same point as Position, converted to physics
            // units.
            bodyDef.position = (Marker.Position + new Vector2(mBallSpawnerTex.Width / 2f, mBallSpawnerTex.Height / 2f)) / GameInstance.PhysicsRatio;
            bodyDef.type = BodyType.Static;
            mBody = mGameInstance.Physics.CreateBody(bodyDef);

            FixtureDef fixtureDef = new FixtureDef();
            CircleShape circleShape = new CircleShape();
            // The radius is in physics units. As a sensor, the fixture detects overlap without
            // pushing bodies.
            circleShape._radius = 2.5f;
            fixtureDef.shape = circleShape;
            fixtureDef.isSensor = true;
            mBody.CreateFixture(fixtureDef);

            Ball = new Ball(_gameInstance, Marker, _bIsInvulnerable);
            _gameInstance.AddGameObject(Ball);
        }

        public override void Update(float _fElapsedTime)
        {
            // Starts as free, and any touching contact clears it; contacts that exist but are not
            // touching do not block spawning.
            IsAvailable = true;
            if (mBody.GetContactList() != null)
            {
                for (ContactEdge ce = mBody.GetContactList(); ce != null; ce = ce.Next)
                {
                    if (ce.Contact.IsTouching())
                    {
                        IsAvailable = false;
                    }
                }
            }
            if (IsAvailable
                && mGameInstance.HasGameStarted
                && !Ball.IsSpawned)
            {
                Ball.Spawn(Position);
            }
        }

        public override void DrawUnder()
        {
            mGameInstance.LevelRenderer.DrawSprite(
                mBallSpawnerTex,
                Position,
                Color.White,
                0f,
                new Vector2(mBallSpawnerTex.Width / 2f, mBallSpawnerTex.Height / 2f),
                1f);
        }

        public Vector2 Position
        {
            get { return Marker.Position + new Vector2(mBallSpawnerTex.Width / 2f, mBallSpawnerTex.Height / 2f); }
        }
    }
}
