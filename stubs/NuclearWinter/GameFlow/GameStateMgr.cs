// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: switches screens (fade-out, Stop, Start, fade-in) and runs the current one.
using Microsoft.Xna.Framework;

namespace NuclearWinter.GameFlow
{
    public class GameStateMgr : DrawableGameComponent
    {
        enum SwitchPhase
        {
            None,
            FadeOut,
            FadeIn
        }

        SwitchPhase mPhase;

        // the state on screen: the old one while it fades out, the new one from its Start on
        public GameState CurrentState { get; private set; }

        // the state being switched to, until its fade-in ends
        public GameState NextState { get; private set; }

        public bool IsSwitching
        {
            get { return mPhase != SwitchPhase.None; }
        }

        public GameStateMgr(NuclearGame _game)
            : base(_game)
        {
        }

        public void SwitchState(GameState _nextState)
        {
            NextState = _nextState;

            if (CurrentState == null)
            {
                // first state: nothing to fade out
                CurrentState = _nextState;
                CurrentState.Start();
                mPhase = SwitchPhase.FadeIn;
            }
            else
            {
                // a state still fading in fades out from where it is
                mPhase = SwitchPhase.FadeOut;
            }
        }

        public override void Update(GameTime _time)
        {
            if (mPhase == SwitchPhase.FadeOut)
            {
                if (!CurrentState.UpdateFadeOut(_time) || mPhase != SwitchPhase.FadeOut)
                    return;

                CurrentState.Stop();
                CurrentState = NextState;
                CurrentState.Start();
                mPhase = SwitchPhase.FadeIn;
            }

            if (mPhase == SwitchPhase.FadeIn)
            {
                if (!CurrentState.UpdateFadeIn(_time) || mPhase != SwitchPhase.FadeIn)
                    return;

                mPhase = SwitchPhase.None;
                NextState = null;
            }

            if (CurrentState != null)
            {
                CurrentState.Update(_time);
            }
        }

        public override void Draw(GameTime _time)
        {
            if (CurrentState == null)
                return;

            switch (mPhase)
            {
                case SwitchPhase.FadeOut:
                    CurrentState.DrawFadeOut();
                    break;
                case SwitchPhase.FadeIn:
                    CurrentState.DrawFadeIn();
                    break;
                default:
                    CurrentState.Draw();
                    break;
            }
        }
    }
}
