/*
 * Turns hard physics impacts into damage. After the solver handles a contact, PostSolve takes the
 * game object on fixture A's body, or else the one on fixture B's body, and damages only that one.
 * The other callbacks do nothing.
 */
using Box2D.XNA;
using stenciL.InGame.GameObjects;

namespace stenciL.InGame
{
    public class ContactListener : IContactListener
    {
        public void BeginContact(Contact _contact)
        {


        }

        public void EndContact(Contact _contact)
        {
           
        }

        public void PreSolve(Contact _contact, ref Manifold _oldManifold)
        {
            
        }

        public void PostSolve(Contact _contact,
                            ref ContactImpulse _impulse)
        {
            GameObject gameObject = _contact.GetFixtureA().GetBody().GetUserData() as GameObject;
            if (gameObject == null)
                gameObject = _contact.GetFixtureB().GetBody().GetUserData() as GameObject;
            if (gameObject != null)
            {
                // Only the first normal impulse is checked. For example, an impulse of 5 passes
                // the threshold of 3 and deals 4 damage, with true as the second argument.
                if (_impulse.normalImpulses[0] > 3)
                {
                    gameObject.Damage(_impulse.normalImpulses[0] -1.0f, true);
                }
               
            }

        }
    }
}
