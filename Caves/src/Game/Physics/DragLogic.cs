/*
 * Applies damping at each physics step by scaling the velocity of every body that does not ignore
 * physics logics, using factors from the object in the body's Tag. Polyject bodies scale X, Y and
 * angular velocity by their own drags. Character bodies scale only linear velocity, with ground or
 * air factors chosen by IsOnGround. Bodies with any other tag are left alone.
 */
using Physics2DDotNet.PhysicsLogics;
using Physics2DDotNet;
using Caves.Game.Polyjects;
using Caves.Game.Characters;

namespace Caves.Game.Physics
{
    internal class DragLogic : PhysicsLogic
    {
        public DragLogic(Lifespan lifetime)
            : base(lifetime)
        {
        }

        protected override void RunLogic(TimeStep step)
        {
            foreach (Body b in Bodies)
                if (!b.IgnoresPhysicsLogics)
                    if (b.Tag is Polyject)
                    {
                        Polyject pj = (Polyject)b.Tag;
                        ALVector2D v = b.State.Velocity;
                        // The factors compound per step: a linear X velocity of 10 with
                        // LinearDragX 0.9 becomes 9 after one step and 8.1 after two.
                        v.Linear.X *= (float)pj.LinearDragX;
                        v.Linear.Y *= (float)pj.LinearDragY;
                        v.Angular *= (float)pj.AngularDrag;
                        // The scaled copy is written back so the change reaches the body.
                        b.State.Velocity = v;
                    }
                    else if (b.Tag is Character)
                    {
                        Character c = (Character)b.Tag;
                        ALVector2D v = b.State.Velocity;
                        if (c.IsOnGround)
                        {
                            v.Linear.X *= (float)c.GroundLinearDragX;
                            v.Linear.Y *= (float)c.GroundLinearDragY;
                        }
                        else
                        {
                            v.Linear.X *= (float)c.AirLinearDragX;
                            v.Linear.Y *= (float)c.AirLinearDragY;
                        }
                        b.State.Velocity = v;
                    }
        }
    }
}
