/*
 * Keeps the game's characters in a spatial grid and ties each one's physics bodies and joint to
 * the physics engine. Adding and removing go through paired VCR actions; each one, when run,
 * queues its inverse on the linked VCR, so the change can be undone and redone. The internal add
 * and remove put the block body, wheel body and joint into or out of the engine through their
 * lifetime flags and keep game.ActiveRootObjects in step. MaintainPhysicsBodies re-adds any of
 * those that have expired while their character is still managed.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Game.Units;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Vcr;
using System.Reflection;
using Physics2DDotNet;
using Physics2DDotNet.Joints;

namespace Caves.Game.Characters
{
    internal class CharacterManager : UnitManager<Character>
    {
        #region Members

        private Game game;
        private App app;
        private Physics2DDotNet.PhysicsEngine pe;

        #endregion

        public CharacterManager(Game game, Physics2DDotNet.PhysicsEngine pe)
            : base(getGameRegion(), getCellSize())
        {
            this.game = game;
            this.app = game.App;
            this.pe = pe;

            growRegionThreshold = 5;
            shrinkRegionThresholdFactor = 0.66;
        }

        /// <summary>
        /// Hands out controllers by enumeration order: the first character gets the WASD controller
        /// and the second the arrow-key controller. The method returns at the third, so any further
        /// characters get no input.
        /// </summary>
        public void Input()
        {
            int idx = 0;
            foreach (Character c in this)
            {
                switch (idx)
                {
                    case 0: c.Input(app.WASDCharacterController); break;
                    case 1: c.Input(app.ArrowkeysCharacterController); break;
                    default: return;
                }
                idx++;
            }
        }

        public void UpdateBeforePhysics()
        {
            foreach (Character c in this)
                c.UpdateBeforePhysics();
        }

        public override void Add(Character c)
        {
            // redo starts as null so the undo closure can capture the variable; it is assigned
            // just below, before anything can invoke undo.
            VcrAction redo = null, undo = new VcrAction((Vcr vcr) =>
            {
                removeInternal(c);
                vcr.LinkedVcr.AddActionLast(redo);
            });
            redo = new VcrAction((Vcr vcr) =>
            {
                addInternal(c);
                vcr.LinkedVcr.AddActionLast(undo);
            });
            // Performs the add now through the redo action, which also queues undo.
            redo.Invoke(game.Vcr.LinkedVcr);
        }
        public override bool Remove(Character c)
        {
            bool ret = false;
            // Mirror of Add. ret is captured by the redo closure, so the value returned is
            // whatever removeInternal reported when redo.Invoke ran it.
            VcrAction redo = null, undo = new VcrAction((Vcr vcr) =>
            {
                addInternal(c);
                vcr.LinkedVcr.AddActionLast(redo);
            });
            redo = new VcrAction((Vcr vcr) =>
            {
                ret = removeInternal(c);
                vcr.LinkedVcr.AddActionLast(undo);
            });
            redo.Invoke(game.Vcr.LinkedVcr);
            return ret;
        }

        /// <summary>
        /// Each expired flag is cleared before the re-add so the engine takes the body or joint
        /// back as live.
        /// </summary>
        public void MaintainPhysicsBodies()
        {
            foreach (Character c in this)
            {
                Body blockBody = getBlockBody(c);
                Body wheelBody = getWheelBody(c);
                Joint joint = getJoint(c);
                if (blockBody.Lifetime.IsExpired)
                {
                    blockBody.Lifetime.IsExpired = false;
                    pe.AddBody(blockBody);
                }
                if (wheelBody.Lifetime.IsExpired)
                {
                    wheelBody.Lifetime.IsExpired = false;
                    pe.AddBody(wheelBody);
                }
                if (joint.Lifetime.IsExpired)
                {
                    joint.Lifetime.IsExpired = false;
                    pe.AddJoint(joint);
                }
            }
        }

        public override Character[] FindOnScreen(Display dis)
        {
            dis.State.WorldTransform = Matrix.Identity;
            return base.FindOnScreen(dis);
        }

        #region Helpers

        private void addInternal(Character c)
        {
            // Lifetimes are reset before the engine calls because removeInternal leaves them
            // expired and redo reuses the same objects.
            base.Add(c);
            Body blockBody = getBlockBody(c), wheelBody = getWheelBody(c);
            Joint joint = getJoint(c);
            blockBody.Lifetime.IsExpired = false;
            wheelBody.Lifetime.IsExpired = false;
            joint.Lifetime.IsExpired = false;
            pe.AddBody(blockBody);
            pe.AddBody(wheelBody);
            pe.AddJoint(joint);
            game.ActiveRootObjects.Add(c);
            game.UpdateWithoutPhysics();
        }
        private bool removeInternal(Character c)
        {
            // Marks the bodies and joint expired rather than calling the engine; addInternal and
            // MaintainPhysicsBodies reverse this by clearing the flags.
            getBlockBody(c).Lifetime.IsExpired = true;
            getWheelBody(c).Lifetime.IsExpired = true;
            getJoint(c).Lifetime.IsExpired = true;
            game.ActiveRootObjects.Remove(c);
            game.UpdateWithoutPhysics();
            return base.Remove(c);
        }

        private Body getBlockBody(Character c)
        {
            // Reads the private field blockBody from the character's runtime type through
            // reflection, so that field must exist on the concrete type; getWheelBody and getJoint
            // do the same for wheelBody and joint.
            Type t = c.GetType();
            FieldInfo fi = t.GetField("blockBody", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Body)fi.GetValue(c);
        }
        private Body getWheelBody(Character c)
        {
            Type t = c.GetType();
            FieldInfo fi = t.GetField("wheelBody", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Body)fi.GetValue(c);
        }
        private Joint getJoint(Character c)
        {
            Type t = c.GetType();
            FieldInfo fi = t.GetField("joint", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Joint)fi.GetValue(c);
        }

        private static Rect getGameRegion()
        {
            return Rect.Empty;
        }
        /// <summary>
        /// Grid cells are 2500 by 2500, and the managed region starts empty.
        /// </summary>
        private static Vector getCellSize()
        {
            return new Vector(2500, 2500);
        }

        #endregion
    }
}
