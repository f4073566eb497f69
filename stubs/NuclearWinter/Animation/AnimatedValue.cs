// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: values animated over time (smooth, linear, bouncing).
using System;
using Microsoft.Xna.Framework;

namespace NuclearWinter.Animation
{
    public enum AnimationDirection
    {
        Forward,
        Backward,
        Stop
    }

    public enum AnimationLoop
    {
        NoLoop,
        RepeatForward,
        PingPong
    }

    public abstract class AnimatedValue
    {
        public AnimationDirection Direction;
        public float Duration;
        public float Time;

        protected float mfStart;
        protected float mfEnd;
        float mfDelayLeft;
        AnimationLoop mLoop;

        protected AnimatedValue(float _fStart, float _fEnd, float _fDuration, float _fDelay, AnimationLoop _loop)
        {
            mfStart = _fStart;
            mfEnd = _fEnd;
            Duration = _fDuration;
            mfDelayLeft = _fDelay;
            mLoop = _loop;
        }

        // Time stays in [0, Duration] and reaches both ends exactly
        public void Update(float _fElapsedTime)
        {
            if (Direction == AnimationDirection.Stop)
                return;

            if (mfDelayLeft > 0f)
            {
                mfDelayLeft -= _fElapsedTime;
                if (mfDelayLeft > 0f)
                    return;
                _fElapsedTime = -mfDelayLeft;
                mfDelayLeft = 0f;
            }

            Time += (Direction == AnimationDirection.Backward) ? -_fElapsedTime : _fElapsedTime;

            switch (mLoop)
            {
                case AnimationLoop.RepeatForward:
                    if (Duration > 0f)
                    {
                        Time %= Duration;
                        if (Time < 0f)
                            Time += Duration;
                    }
                    else
                    {
                        Time = 0f;
                    }
                    break;

                case AnimationLoop.PingPong:
                    if (Time >= Duration)
                    {
                        Time = Math.Max(0f, 2f * Duration - Time);
                        Direction = AnimationDirection.Backward;
                    }
                    else if (Time <= 0f)
                    {
                        Time = Math.Min(Duration, -Time);
                        Direction = AnimationDirection.Forward;
                    }
                    break;

                default:
                    Time = MathHelper.Clamp(Time, 0f, Duration);
                    break;
            }
        }

        public abstract float CurrentValue { get; }

        // progress in [0, 1]
        protected float Progress
        {
            get
            {
                if (Time >= Duration)
                    return 1f;
                if (Time <= 0f)
                    return 0f;
                return Time / Duration;
            }
        }
    }

    public class SmoothValue : AnimatedValue
    {
        public SmoothValue(float _fStart, float _fEnd, float _fDuration)
            : base(_fStart, _fEnd, _fDuration, 0f, AnimationLoop.NoLoop)
        {
        }

        public SmoothValue(float _fStart, float _fEnd, float _fDuration, float _fDelay)
            : base(_fStart, _fEnd, _fDuration, _fDelay, AnimationLoop.NoLoop)
        {
        }

        public SmoothValue(float _fStart, float _fEnd, float _fDuration, AnimationLoop _loop)
            : base(_fStart, _fEnd, _fDuration, 0f, _loop)
        {
        }

        public SmoothValue(float _fStart, float _fEnd, float _fDuration, float _fDelay, AnimationLoop _loop)
            : base(_fStart, _fEnd, _fDuration, _fDelay, _loop)
        {
        }

        public override float CurrentValue
        {
            get
            {
                float fProgress = Progress;
                if (fProgress >= 1f)
                    return mfEnd;
                return mfStart + (mfEnd - mfStart) * fProgress * fProgress * (3f - 2f * fProgress);
            }
        }
    }

    public class LerpValue : AnimatedValue
    {
        public LerpValue(float _fStart, float _fEnd, float _fDuration)
            : base(_fStart, _fEnd, _fDuration, 0f, AnimationLoop.NoLoop)
        {
        }

        public override float CurrentValue
        {
            get
            {
                float fProgress = Progress;
                if (fProgress >= 1f)
                    return mfEnd;
                return mfStart + (mfEnd - mfStart) * fProgress;
            }
        }
    }

    public class BounceValue : AnimatedValue
    {
        int miBounceCount;

        public BounceValue(float _fStart, float _fEnd, float _fDuration, int _iBounceCount)
            : base(_fStart, _fEnd, _fDuration, 0f, AnimationLoop.NoLoop)
        {
            miBounceCount = _iBounceCount;
        }

        // touches the end value _iBounceCount times on the way, with bounces shrinking to rest on it
        public override float CurrentValue
        {
            get
            {
                float fProgress = Progress;
                if (fProgress >= 1f)
                    return mfEnd;
                float fHeight = (1f - fProgress) * Math.Abs((float)Math.Cos(Math.PI * (miBounceCount + 0.5f) * fProgress));
                return mfEnd + (mfStart - mfEnd) * fHeight;
            }
        }
    }
}
