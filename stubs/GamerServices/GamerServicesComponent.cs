// Plain stand-in for XNA's GamerServicesComponent: there are no Xbox Live services to pump, so it does nothing.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game _game)
            : base(_game)
        {
        }
    }
}
