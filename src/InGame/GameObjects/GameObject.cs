using System.Linq;

using VectorLevel.Entities;

using stenciL.InGame.GameObjects;

namespace stenciL.InGame.GameObjects
{
    /// <summary>
    /// Base for every in-game object. Subclasses must implement Update; the other hooks do nothing
    /// by default, shockwaves and links are accepted by default, and Damage never reports
    /// destruction.
    /// </summary>
    public abstract class GameObject
    {
        /// <summary>
        /// Set by every constructor; subclasses use it for content, physics and rendering.
        /// </summary>
        protected GameInstance      mGameInstance;       // Game instance containing gameobject

        //Expose protected members
        public Marker Marker { get; private set; }
        public Path Path { get; private set; }

        public abstract void Update(float _fElapsedTime);

        public GameObject(GameInstance _gameInstance, Marker _marker, Path _path)
        {
            mGameInstance = _gameInstance;

            Marker = _marker;
            Path = _path;
        }

        /// <summary>
        /// Marker-only overload: Path stays null, so subclasses must null-check Path before
        /// following it.
        /// </summary>
        public GameObject(GameInstance _gameInstance, Marker _marker)
        {
            mGameInstance = _gameInstance;

            Marker = _marker;
            Path = null;
        }

        /// <summary>
        /// Path-only overload: Marker stays null, so any subclass that reads Marker.Position or
        /// Marker.Angle would throw with it.
        /// </summary>
        public GameObject(GameInstance _gameInstance, Path _path)
        {
            mGameInstance = _gameInstance;

            Path = _path;
            Marker = null;
        }

        /// <summary>
        /// Start method, called when GameState enter.
        /// </summary>
        public virtual void Start() {}

        /// <summary>
        /// Stop method, called when GameState exit and object is destroyed.
        /// </summary>
        public virtual void Stop() {}

        /// <summary>
        /// Before the physics simulation update step.
        /// </summary>
        /// <param name="_fElapsedTime">Simulation time step, in seconds.</param>
        public virtual void PhysicsStepUpdate(float _fElapsedTime) {}

        /// <summary>
        /// Draw method, called adfter drawing the ingame level.
        /// </summary>
        public virtual void DrawUnder() {}

        /// <summary>
        /// Draw method, called to render any in-game level.
        /// </summary>
        public virtual void DrawLevel() {}

        /// <summary>
        /// Draw method, called to render any objects above the level.
        /// </summary>
        public virtual void DrawAbove() {}

        /// <summary>
        /// Apply shockwave effects on object.
        /// </summary>
        /// <param name="_object">Player source of the shockwave.</param>
        public virtual bool ApplyShockwave(GameObject _object) { return true; }

        /// <summary>
        /// Notify object that it is affected by a player shockwave.
        /// </summary>
        /// <param name="_object">Player source of the shockwave.</param>
        public virtual void NotifyShockwave(GameObject _object) { }

        /// <summary>
        /// Attempt to start a link from object to target player.
        /// </summary>
        /// <param name="_object">Player target of the link.</param>
        public virtual bool TryStartLink(GameObject _object) { return true; }

        /// <summary>
        /// Notify object that one of it's links was cut.
        /// </summary>
        public virtual void NotifyLinkCut() { }

        /// <summary>
        /// Triggers group or object to send message.
        /// </summary>
        /// <param name="_strGroupName">If Group,the name of the group.</param>
        /// <param name="_strMessage">The message to send.</param>
        public virtual void ReceiveMessage(string _strGroupName, string _strMessage) { }

        /// <summary>
        /// Apply damage on GameObject.
        /// </summary>
        /// <param name="_fDamage">Amount of damage points put on the GameObject.</param>
        /// <param name="_bIsLevel">False if Damage sent by Player, true otherwise.</param>
        /// <returns>True if destroyed, False otherwise.</returns> 
        public virtual bool Damage(float _fDamage, bool _bIsLevel) { return false; }

        /// <summary>
        /// Notify entity that it has entered a fluid box.
        /// </summary>
        /// <param name="_fluidBox">The entered fluid box instance.</param>
        public virtual void NotifyInFluid(FluidBox _fluidBox) {}
    }
}
