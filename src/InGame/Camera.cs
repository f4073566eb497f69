/*
 * Computes the view for a shared 2D screen. Each Update frames every living vehicle, plus spawned
 * balls in modes with a friendly shockwave, by choosing a zoom and a scroll. It keeps the view
 * inside the map, adds any screen shake and rebuilds View. Projection depends only on the screen
 * size factor. When IsHandledExternally is set, other code owns Scroll, and the camera only shakes
 * and applies MaxZoom.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using static NuclearWinter.Resolution;

using stenciL.InGame.GameObjects;

namespace stenciL.InGame
{
    public class Camera
    {
        public const float MinZoom = 0.75f;
        public const float MinZoomOut = 0.5f;
        private const float sfDefaultScreenShakeRadius = 40.0f;

        public Matrix Projection;
        public Matrix View;

        public bool IsHandledExternally;
        public Vector2 Scroll;
        public Vector2 TargetOffset;

        private float mfZoom;
        private float mfActualZoom;
        public float MaxZoom;

        public bool ZoomedOut;

        private GameInstance mGameInstance;

        private float mfScreenShakeTime;
        private float mfScreenShakeRadius;

        public Camera(GameInstance _gameInstance, Vector2 _vScroll, float _fZoom)
        {
            mGameInstance = _gameInstance;

            // mGameInstance is assigned first because the projection reads the screen size factor
            // through it.
            ResetProjection();
            Scroll = _vScroll;
            TargetOffset = Vector2.Zero;
            mfZoom = _fZoom;
            mfActualZoom = _fZoom;

            mfScreenShakeTime = 0.0f;
            mfScreenShakeRadius = sfDefaultScreenShakeRadius;

            ZoomedOut = false;
        }

        public void ResetProjection()
        {
            // An orthographic box centred on the screen, with half-extents scaled by
            // ScreenSizeFactor and top and bottom swapped so y grows downward. With a width of
            // 1280 and a factor of 0.9, x spans 64 to 1216. It is rebuilt only here and in the
            // constructor.
            Projection = Matrix.CreateOrthographicOffCenter((InternalMode.Width / 2.0f - (InternalMode.Width / 2.0f) * mGameInstance.Game.SaveDataHandler.ScreenSizeFactor), InternalMode.Width / 2.0f + (InternalMode.Width / 2.0f) * mGameInstance.Game.SaveDataHandler.ScreenSizeFactor, (InternalMode.Height / 2.0f + (InternalMode.Height / 2.0f) * mGameInstance.Game.SaveDataHandler.ScreenSizeFactor), (InternalMode.Height / 2.0f - (InternalMode.Height / 2.0f) * mGameInstance.Game.SaveDataHandler.ScreenSizeFactor), 0.0f, 1.0f);
        }

        public void Shake(float _fDuration)
        {
            Shake(_fDuration, sfDefaultScreenShakeRadius);
        }

        /// <summary>
        /// A new shake replaces any running one instead of adding to it. Rumble goes to each
        /// player's pad only when vibration is enabled in the save data.
        /// </summary>
        public void Shake(float _fDuration, float _fScreenShakeRadius)
        {
            mfScreenShakeTime = _fDuration;
            mfScreenShakeRadius = _fScreenShakeRadius;
            if (mGameInstance.Game.SaveDataHandler.Vibration)
            {
                foreach (Player player in mGameInstance.Players.Values)
                {
                    GamePad.SetVibration(player.PlayerIndex, 1.0f, 0.5f);
                }
            }
        }

        private void HandleScreenShake(float _fElapsedTime)
        {
            if (mfScreenShakeTime > 0.0f)
            {
                mfScreenShakeTime -= _fElapsedTime;
                if (mfScreenShakeTime <= 0.0f)
                {
                    mfScreenShakeTime = 0.0f;
                    // When the shake ends, rumble is stopped on all four pads, not just on those
                    // of current players.
                    GamePad.SetVibration(PlayerIndex.One, 0.0f, 0.0f);
                    GamePad.SetVibration(PlayerIndex.Two, 0.0f, 0.0f);
                    GamePad.SetVibration(PlayerIndex.Three, 0.0f, 0.0f);
                    GamePad.SetVibration(PlayerIndex.Four, 0.0f, 0.0f);
                }
                // Each axis moves by a random amount in [-radius/2, radius/2), so the default
                // radius of 40 jitters by up to 20. The offset accumulates in Scroll, and in the
                // normal path later smoothing and clamping pull it back.
                Scroll += new Vector2((float)mGameInstance.Random.NextDouble() * mfScreenShakeRadius - mfScreenShakeRadius / 2.0f, (float)mGameInstance.Random.NextDouble() * mfScreenShakeRadius - mfScreenShakeRadius / 2.0f);
            }
        }

        public void Update(float _fElapsedTime)
        {
            if (IsHandledExternally)
            {
                HandleScreenShake(_fElapsedTime);
                // Externally handled cameras snap both zoom values to MaxZoom with no easing.
                mfActualZoom = mfZoom = MaxZoom;
                SetupViewMatrix();
                return;
            }

            float fMin = float.PositiveInfinity;
            float fMax = 0.0f;
            float fMinY = float.PositiveInfinity;
            float fMaxY = 0.0f;
            int iCount = 0;

            foreach (Player player in mGameInstance.Players.Values)
            {
                if (player.Vehicle.IsAlive)
                {
                    iCount++;
                    Vector2 vPosition = player.Vehicle.TargetPosition;
                    if (vPosition.X < fMin) fMin = vPosition.X;
                    if (vPosition.X > fMax) fMax = vPosition.X;
                    if (vPosition.Y < fMinY) fMinY = vPosition.Y;
                    if (vPosition.Y > fMaxY) fMaxY = vPosition.Y;
                }
            }
            // Balls count as framing targets only in modes with a friendly shockwave, and only
            // while spawned.
            if (mGameInstance.GameMode.HasFriendlyShockwave)
            {
                foreach (BallSpawner ballSpawner in mGameInstance.BallSpawners)
                {
                    if (ballSpawner.Ball.IsSpawned)
                    {
                        iCount++;
                        if (ballSpawner.Ball.Position.X < fMin) fMin = ballSpawner.Ball.Position.X;
                        if (ballSpawner.Ball.Position.X > fMax) fMax = ballSpawner.Ball.Position.X;
                        if (ballSpawner.Ball.Position.Y < fMinY) fMinY = ballSpawner.Ball.Position.Y;
                        if (ballSpawner.Ball.Position.Y > fMaxY) fMaxY = ballSpawner.Ball.Position.Y;
                    }
                }
            }

            if (ZoomedOut)
            {
                // Fits the whole map and applies the result at once, without easing: a 1280x720
                // screen on a 2560x1080 map gives min(0.5, 0.667) = 0.5.
                mfZoom = Math.Min(InternalMode.Width / (float)mGameInstance.LevelRenderer.MapWidth, InternalMode.Height / (float)mGameInstance.LevelRenderer.MapHeight);
                mfActualZoom = mfZoom;
            }
            else if (iCount > 0)
            {
                // The target span plus one screen of margin, capped at the map size, sets the
                // zoom. Targets 800 apart on a 1280-wide screen give 2080 and a zoom near 0.62,
                // unless MaxZoom is lower.
                float fMinSizeX = Math.Min(mGameInstance.LevelRenderer.MapWidth, (fMax - fMin + InternalMode.Width));
                float fMinSizeY = Math.Min(mGameInstance.LevelRenderer.MapHeight, (fMaxY - fMinY + InternalMode.Height));

                float fZoomX = Math.Min(MaxZoom, InternalMode.Width / fMinSizeX);
                float fZoomY = Math.Min(MaxZoom, InternalMode.Height / fMinSizeY);
                mfZoom = Math.Min(fZoomX, fZoomY);
            }
            else
            {
                mfZoom = MaxZoom;
            }

            // Eases the shown zoom toward the goal by dt*5 of the gap, capped at 1, about 8% per
            // frame at 60 fps.
            mfActualZoom = MathHelper.Lerp(mfActualZoom, mfZoom, Math.Min(1.0f, _fElapsedTime * 5.0f));

            // Turns Scroll into the world point at the screen centre so it can be compared with
            // target centres and map bounds. The half screen is taken off again after clamping.
            Scroll += new Vector2(InternalMode.Width / 2.0f, InternalMode.Height / 2.0f);
            if (iCount > 0)
            {
                Vector2 vMiddle = new Vector2((fMin + fMax) / 2.0f, (fMinY + fMaxY) / 2.0f);
                // When the map is narrower than the view at this zoom, both tests can hold and the
                // view centres on the map. Otherwise the target stays at least half a view from
                // each map edge.
                if (vMiddle.X < InternalMode.Width / 2.0f / mfActualZoom && vMiddle.X > mGameInstance.LevelRenderer.MapWidth - InternalMode.Width / 2.0f / mfActualZoom)
                {
                    vMiddle.X = mGameInstance.LevelRenderer.MapWidth / 2.0f;
                }
                else
                {
                    vMiddle.X = MathHelper.Clamp(vMiddle.X, InternalMode.Width / 2.0f / mfActualZoom, mGameInstance.LevelRenderer.MapWidth - InternalMode.Width / 2.0f / mfActualZoom);
                }

                if (vMiddle.Y < InternalMode.Height / 2.0f / mfActualZoom && vMiddle.Y > mGameInstance.LevelRenderer.MapHeight - InternalMode.Height / 2.0f / mfActualZoom)
                {
                    vMiddle.Y = mGameInstance.LevelRenderer.MapHeight / 2.0f;
                }
                else
                {
                    vMiddle.Y = MathHelper.Clamp(vMiddle.Y, InternalMode.Height / 2.0f / mfActualZoom, mGameInstance.LevelRenderer.MapHeight - InternalMode.Height / 2.0f / mfActualZoom);
                }
                // TargetOffset is added after clamping. Scroll then moves a fixed fifth of the way
                // to the target on each call, not scaled by elapsed time, and the same bounds are
                // applied to Scroll itself below.
                vMiddle += TargetOffset;
                Scroll = (Scroll * 4.0f + vMiddle) / 5.0f;
            }

            if (Scroll.X < InternalMode.Width / 2.0f / mfActualZoom && Scroll.X > mGameInstance.LevelRenderer.MapWidth - InternalMode.Width / 2.0f / mfActualZoom)
            {
                Scroll.X = mGameInstance.LevelRenderer.MapWidth / 2.0f;
            }
            else
            {
                Scroll.X = Math.Max(InternalMode.Width / 2.0f / mfActualZoom, Scroll.X);
                Scroll.X = Math.Min(mGameInstance.LevelRenderer.MapWidth - InternalMode.Width / 2.0f / mfActualZoom, Scroll.X);
            }
            if (Scroll.Y < InternalMode.Height / 2.0f / mfActualZoom && Scroll.Y > mGameInstance.LevelRenderer.MapHeight - InternalMode.Height / 2.0f / mfActualZoom)
            {
                Scroll.Y = mGameInstance.LevelRenderer.MapHeight / 2.0f;
            }
            else
            {
                Scroll.Y = Math.Max(InternalMode.Height / 2.0f / mfActualZoom, Scroll.Y);
                Scroll.Y = Math.Min(mGameInstance.LevelRenderer.MapHeight - InternalMode.Height / 2.0f / mfActualZoom, Scroll.Y);
            }
            Scroll -= new Vector2(InternalMode.Width / 2.0f, InternalMode.Height / 2.0f);

            // Shake is added after clamping, so it can push the view past a map edge for that
            // frame.
            HandleScreenShake(_fElapsedTime);
            
            SetupViewMatrix();
        }

        private void SetupViewMatrix()
        {
            // Moves the Scroll point to the origin and then scales around the screen centre, so
            // Scroll plus half a screen lands at the centre for any zoom.
            View = Matrix.CreateTranslation(new Vector3(-Scroll, 0.0f)) * Matrix.CreateTranslation(new Vector3(-InternalMode.Width / 2.0f, -InternalMode.Height / 2.0f, 0.0f)) * Matrix.CreateScale(mfActualZoom, mfActualZoom, 1.0f) * Matrix.CreateTranslation(new Vector3(InternalMode.Width / 2.0f, InternalMode.Height / 2.0f, 0.0f));
        }

        public float Zoom
        {
            // This is the eased zoom that View uses, not the goal zoom.
            get { return mfActualZoom; }
        }
    }
}
