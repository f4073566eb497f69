/*
 * Moving anchor made of a kinematic body that travels around a level path at constant speed and a
 * small dynamic circle body tied to it by a distance joint. It starts at the path vertex nearest
 * its marker and steps through vertices upward (clockwise) or downward, wrapping at either end.
 * Messages from its marker's group pause and resume movement. Both bodies are activated when
 * within an extended margin of the screen and deactivated after two seconds outside it, but path
 * movement runs regardless.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using VectorLevel.Entities;

namespace stenciL.InGame.GameObjects
{
	class GrabPoint : GameObject
	{
		/// <summary>
		/// Physics units per second, since it is applied to body positions.
		/// </summary>
		private const float sfSpeed = 15f;
		private const float sfDeactiveDelay = 2.0f;
		private const float sfRadius = 30f;
		/// <summary>
		/// Screen margin in pixels used for the activation test.
		/// </summary>
		private const float sfExtendedRadius = 200f;

		private Vector2 mvPosition;
		private Texture2D mGrabPointTex;
		private Body mKinematicBody, mDynamicBody;
		private Joint mJoint;
		private int miCurrentPathVertex;
		private float mfDeactivateTimer;
		private bool mbIsMoving;
		private bool mbIsGoingClockwise;

		public GrabPoint(GameInstance _gameInstance, Marker _marker, Path _path, bool _bIsGoingClockwise)
			: base(_gameInstance, _marker, _path)
		{
			mGrabPointTex = mGameInstance.Content.Load<Texture2D>("Sprites/InGame/GrabPoint");

			mbIsMoving = true;
			mbIsGoingClockwise = _bIsGoingClockwise;

			// Subscribing to the group is what routes SwitchOn and SwitchOff to ReceiveMessage.
			if (_marker.Parent.Type == EntityType.GROUP)
				mGameInstance.SubscribeToGroup(_marker.Parent.Name, this);

			Vector2 vecHalfSize = new Vector2(mGrabPointTex.Width / 2f, mGrabPointTex.Height / 2f);
			Vector2 vecHalfSizeRotated = Vector2.Transform(vecHalfSize, Matrix.CreateRotationZ(Marker.Angle));
			mvPosition = Marker.Position + vecHalfSizeRotated;

			BodyDef bdef = new BodyDef();
			bdef.position = mvPosition / GameInstance.PhysicsRatio;
			bdef.angle = Marker.Angle;
			bdef.type = BodyType.Kinematic; bdef.userData = this;
			bdef.active = false;
			mKinematicBody = mGameInstance.Physics.CreateBody(bdef);

			BodyDef bdef2 = new BodyDef();
			bdef2.position = mvPosition / GameInstance.PhysicsRatio;
			bdef2.angle = Marker.Angle;
			bdef2.type = BodyType.Dynamic;
			bdef2.userData = this;
			bdef2.active = false;
			mDynamicBody = mGameInstance.Physics.CreateBody(bdef2);

			FixtureDef fdef = new FixtureDef();
			CircleShape cs = new CircleShape();
			cs._radius = 1.5f;
			fdef.shape = cs;
			fdef.density = 0.01f; fdef.friction = 1.0f; fdef.restitution = 0.0f;
			mDynamicBody.CreateFixture(fdef);

			DistanceJointDef jdef = new DistanceJointDef();
			// Both anchors are the same point, so the joint keeps the dynamic body at zero
			// distance from the kinematic one.
			jdef.Initialize(mKinematicBody, mDynamicBody, new Vector2(mvPosition.X, mvPosition.Y) / GameInstance.PhysicsRatio, new Vector2(mvPosition.X, mvPosition.Y) / GameInstance.PhysicsRatio);
			mJoint = mGameInstance.Physics.CreateJoint(jdef);

			// Movement begins at the nearest path vertex, found by comparing distances in physics
			// units.
			if (Path != null)
			{
				float fMinimumDistance = float.PositiveInfinity;
				int iCounter = 0;
				foreach (Vector2 vVertex in Path.MeshVertices)
				{
					float fDist = (mKinematicBody.Position - vVertex / GameInstance.PhysicsRatio).Length();
					if (fDist < fMinimumDistance)
					{
						fMinimumDistance = fDist;
						miCurrentPathVertex = iCounter;
					}
					iCounter++;
				}
			}
		}

		public override void Update(float _fElapsedTime)
		{
			if (!mDynamicBody.IsActive())
			{
				if (mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius))
				{
					// The kinematic body keeps moving while inactive, so the dynamic body is moved
					// onto it before both are reactivated.
					mDynamicBody.Position = mKinematicBody.Position;
					mDynamicBody.SetActive(true);
					mKinematicBody.SetActive(true);
					mfDeactivateTimer = 0f;
				}
			}
			else
			{
				if (!mGameInstance.IsOnScreen(mvPosition, sfExtendedRadius))
				{
					mfDeactivateTimer += _fElapsedTime;
					if (mfDeactivateTimer >= sfDeactiveDelay)
					{
						mDynamicBody.SetActive(false);
						mKinematicBody.SetActive(false);
					}
				}
				else
				{
					mfDeactivateTimer = 0f;
				}
			}

			if ((Path != null) && (mbIsMoving))
			{
				Vector2 vecNextWaypoint = Path.MeshVertices[miCurrentPathVertex] / GameInstance.PhysicsRatio;
				Vector2 vecRelDist = vecNextWaypoint - mKinematicBody.Position;
				Vector2 vecDist = vecRelDist;
				vecDist.Normalize();

				float fElapsedTime = _fElapsedTime;
				// Handles steps that pass one or more waypoints: it snaps to the waypoint,
				// subtracts the time spent, advances the wrapped index and aims at the next.
				// Example: speed 15 and dt 0.1 cover 1.5; a waypoint 1.0 away takes about 0.067 s,
				// leaving about 0.033 s, or 0.5 units, toward the next one.
				while ((fElapsedTime > 0.001f) && (sfSpeed * fElapsedTime > vecRelDist.Length()))
				{
					mKinematicBody.Position = vecNextWaypoint;
					fElapsedTime = System.Math.Max(0f, fElapsedTime - vecRelDist.Length() / sfSpeed);

					if (mbIsGoingClockwise)
					{
						miCurrentPathVertex++;
						if (miCurrentPathVertex >= Path.MeshVertices.Length)
							miCurrentPathVertex = 0;
					}
					else
					{
						miCurrentPathVertex--;
						if (miCurrentPathVertex < 0)
							miCurrentPathVertex = Path.MeshVertices.Length - 1;
					}

					vecNextWaypoint = Path.MeshVertices[miCurrentPathVertex] / GameInstance.PhysicsRatio;
					vecRelDist = vecNextWaypoint - mKinematicBody.Position;
					vecDist = vecRelDist;
					vecDist.Normalize();
				}

				// Uses whatever time is left after waypoint snapping.
				mKinematicBody.Position += vecDist * sfSpeed * fElapsedTime;

				mvPosition = mKinematicBody.Position * GameInstance.PhysicsRatio;
			}
		}

		public override void DrawAbove()
		{
			// Drawn at the marker angle, not at either body's rotation.
			mGameInstance.LevelRenderer.DrawSprite(mGrabPointTex, mvPosition, Color.White, Marker.Angle, new Vector2(mGrabPointTex.Width / 2f, mGrabPointTex.Height / 2f), 1f);
		}

		public override void ReceiveMessage(string _strGroupName, string _strMessage)
		{
			// Any other message is ignored.
			switch (_strMessage)
			{
				case "SwitchOn":
					mbIsMoving = true;
					break;
				case "SwitchOff":
					mbIsMoving = false;
					break;
			}
		}
	}
}
