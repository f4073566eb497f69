// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: the base class of every screen.
using Microsoft.Xna.Framework;

namespace NuclearWinter.GameFlow
{
    public abstract class GameState
    {
        public readonly NuclearGame Game;

        public GameState(NuclearGame _game)
        {
            Game = _game;
        }

        public abstract void Start();
        public abstract void Stop();

        public virtual void OnActivated()
        {
        }

        // true when the fade is over
        public virtual bool UpdateFadeIn(GameTime _time)
        {
            return true;
        }

        public virtual void DrawFadeIn()
        {
            Draw();
        }

        public virtual bool UpdateFadeOut(GameTime _time)
        {
            return true;
        }

        public virtual void DrawFadeOut()
        {
            Draw();
        }

        public abstract void Update(GameTime _time);
        public abstract void Draw();
    }
}
