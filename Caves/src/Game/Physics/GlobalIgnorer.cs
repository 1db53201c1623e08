/*
 * Tells the physics engine whether two bodies may collide, and stops them when both bodies' Tag
 * refers to the same game object.
 */
using Physics2DDotNet;
using Physics2DDotNet.Ignorers;

namespace Caves.Game.Physics
{
    class GlobalIgnorer:Ignorer
    {
        public static GlobalIgnorer Instance = new GlobalIgnorer();
        public override bool BothNeeded
        {
            get { return true; }
        }
        protected override bool CanCollide(Body thisBody, Body otherBody, Ignorer other)
        {
            IGameObject g1 = (IGameObject)thisBody.Tag;
            IGameObject g2 = (IGameObject)otherBody.Tag;

            // The cast to object makes this a reference comparison, skipping any overloaded ==.
            if ((object)g1 == (object)g2) return false;

            return true;
        }
    }
}
