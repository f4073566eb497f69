// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: the four pads' states and "just pressed" tests.
// While pad one is not connected the keyboard stands in for it (the keys are listed in the README).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NuclearWinter.Input
{
    public class GamePadManager : GameComponent
    {
        const int siPadCount = 4;
        const float sfRepeatDelay = 0.4f;
        const float sfRepeatInterval = 0.1f;

        static readonly Buttons[] saButtons = Array.FindAll(Enum.GetValues<Buttons>(), _button => _button != Buttons.None);

        // how the keyboard is read for pad one (tests set it through InternalsVisibleTo)
        internal static Func<KeyboardState> KeyboardReader = Keyboard.GetState;

        public readonly GamePadState[] GamePadStates;

        GamePadState[] maPreviousGamePadStates;

        // how long each held button has been down, and for how long it was down last frame
        Dictionary<Buttons, float>[] madHeldTimes;
        Dictionary<Buttons, float>[] madPreviousHeldTimes;

        public GamePadManager(Game _game)
            : base(_game)
        {
            GamePadStates = new GamePadState[siPadCount];
            maPreviousGamePadStates = new GamePadState[siPadCount];
            madHeldTimes = new Dictionary<Buttons, float>[siPadCount];
            madPreviousHeldTimes = new Dictionary<Buttons, float>[siPadCount];
            for (int iPad = 0; iPad < siPadCount; iPad++)
            {
                madHeldTimes[iPad] = new Dictionary<Buttons, float>();
                madPreviousHeldTimes[iPad] = new Dictionary<Buttons, float>();
            }
        }

        public override void Update(GameTime _time)
        {
            float fElapsedTime = (float)_time.ElapsedGameTime.TotalSeconds;

            for (int iPad = 0; iPad < siPadCount; iPad++)
            {
                maPreviousGamePadStates[iPad] = GamePadStates[iPad];
                GamePadStates[iPad] = GamePad.GetState((PlayerIndex)iPad);

                if (iPad == 0 && !GamePadStates[0].IsConnected)
                {
                    GamePadStates[0] = GetKeyboardPadState(KeyboardReader());
                }

                Dictionary<Buttons, float> dPrevious = madPreviousHeldTimes[iPad];
                madPreviousHeldTimes[iPad] = madHeldTimes[iPad];
                madHeldTimes[iPad] = dPrevious;
                dPrevious.Clear();

                foreach (Buttons button in saButtons)
                {
                    if (GamePadStates[iPad].IsButtonDown(button))
                    {
                        float fHeldTime;
                        madPreviousHeldTimes[iPad].TryGetValue(button, out fHeldTime);
                        madHeldTimes[iPad][button] = fHeldTime + fElapsedTime;
                    }
                }
            }

            base.Update(_time);
        }

        static GamePadState GetKeyboardPadState(KeyboardState _keyboard)
        {
            Vector2 vLeftStick = Vector2.Zero;
            List<Buttons> lButtons = new List<Buttons>();

            if (_keyboard.IsKeyDown(Keys.Left))  { vLeftStick.X -= 1f; lButtons.Add(Buttons.DPadLeft); }
            if (_keyboard.IsKeyDown(Keys.Right)) { vLeftStick.X += 1f; lButtons.Add(Buttons.DPadRight); }
            if (_keyboard.IsKeyDown(Keys.Up))    { vLeftStick.Y += 1f; lButtons.Add(Buttons.DPadUp); }
            if (_keyboard.IsKeyDown(Keys.Down))  { vLeftStick.Y -= 1f; lButtons.Add(Buttons.DPadDown); }

            if (_keyboard.IsKeyDown(Keys.Enter))  lButtons.Add(Buttons.A);
            if (_keyboard.IsKeyDown(Keys.Escape)) lButtons.Add(Buttons.B);
            if (_keyboard.IsKeyDown(Keys.X))      lButtons.Add(Buttons.X);
            if (_keyboard.IsKeyDown(Keys.Y))      lButtons.Add(Buttons.Y);
            if (_keyboard.IsKeyDown(Keys.Space))  lButtons.Add(Buttons.Start);
            if (_keyboard.IsKeyDown(Keys.Tab))    lButtons.Add(Buttons.Back);
            if (_keyboard.IsKeyDown(Keys.Q))      lButtons.Add(Buttons.LeftShoulder);
            if (_keyboard.IsKeyDown(Keys.E))      lButtons.Add(Buttons.RightShoulder);

            float fLeftTrigger = 0f;
            float fRightTrigger = 0f;
            if (_keyboard.IsKeyDown(Keys.A)) { fLeftTrigger = 1f; lButtons.Add(Buttons.LeftTrigger); }
            if (_keyboard.IsKeyDown(Keys.D)) { fRightTrigger = 1f; lButtons.Add(Buttons.RightTrigger); }

            // a connected pad; the stick directions show as LeftThumbstick* buttons
            return new GamePadState(vLeftStick, Vector2.Zero, fLeftTrigger, fRightTrigger, lButtons.ToArray());
        }

        public bool WasButtonJustPressed(Buttons _button, PlayerIndex _playerIndex)
        {
            return WasButtonJustPressed(_button, _playerIndex, false);
        }

        public bool WasButtonJustPressed(Buttons _button, PlayerIndex _playerIndex, bool _bRepeat)
        {
            int iPad = (int)_playerIndex;

            if (!GamePadStates[iPad].IsButtonDown(_button))
                return false;

            if (!maPreviousGamePadStates[iPad].IsButtonDown(_button))
                return true;

            // held: fires again after a delay, then at a fixed rate
            float fHeldTime;
            float fPreviousHeldTime;
            if (!_bRepeat
                || !madHeldTimes[iPad].TryGetValue(_button, out fHeldTime)
                || !madPreviousHeldTimes[iPad].TryGetValue(_button, out fPreviousHeldTime))
                return false;

            return GetRepeatCount(fHeldTime) > GetRepeatCount(fPreviousHeldTime);
        }

        public bool WasButtonJustPressed(Buttons _button, PlayerIndex? _playerIndex, out PlayerIndex _pressingPlayerIndex)
        {
            return WasButtonJustPressed(_button, _playerIndex, out _pressingPlayerIndex, false);
        }

        // null: any pad; _pressingPlayerIndex is then the first pad that pressed it
        public bool WasButtonJustPressed(Buttons _button, PlayerIndex? _playerIndex, out PlayerIndex _pressingPlayerIndex, bool _bRepeat)
        {
            if (_playerIndex.HasValue)
            {
                _pressingPlayerIndex = _playerIndex.Value;
                return WasButtonJustPressed(_button, _playerIndex.Value, _bRepeat);
            }

            for (int iPad = 0; iPad < siPadCount; iPad++)
            {
                if (WasButtonJustPressed(_button, (PlayerIndex)iPad, _bRepeat))
                {
                    _pressingPlayerIndex = (PlayerIndex)iPad;
                    return true;
                }
            }

            _pressingPlayerIndex = PlayerIndex.One;
            return false;
        }

        static int GetRepeatCount(float _fHeldTime)
        {
            if (_fHeldTime < sfRepeatDelay)
                return 0;

            return 1 + (int)((_fHeldTime - sfRepeatDelay) / sfRepeatInterval);
        }
    }
}
