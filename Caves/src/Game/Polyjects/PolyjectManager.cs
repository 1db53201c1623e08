/*
 * Keeps the game's polyjects both in a spatial unit manager and in a dictionary keyed by UniqueID,
 * and mirrors each polyject's activity state into the physics engine. Add and Remove do their work
 * through a pair of undo and redo delegates, and each delegate re-queues its counterpart on the
 * linked recorder of the Vcr it runs against. addInternal and removeInternal keep the base
 * collection, the id map and the game's active-root list in step, and they expire bodies.
 * MaintainPhysicsBodies then adds or expires each body and pin joint. Bodies and joints are
 * reached by reflection on private fields named "body" and "joint".
 */
using System;
using System.Collections.Generic;
using Ixmeno.Game.Units;
using Ixmeno;
using Physics2DDotNet;
using Caves.Game.Pins;
using Physics2DDotNet.Joints;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Vcr;
using System.Reflection;

namespace Caves.Game.Polyjects
{
	class PolyjectManager : UnitManager<Polyject>
	{
        public PolyjectManager(Game game, PhysicsEngine pe)
            : base(getGameRegion(), getCellSize())
		{
            this.game = game;
            this.app = game.App;
            this.pe = pe;
            this.growRegionThreshold = 5;
            this.shrinkRegionThresholdFactor = 0.66;
		}

		public override void Add(Polyject pj)
		{
			VcrAction redo = null;
			// The undo and redo delegates can alternate any number of times, because each one
			// queues the other when it runs.
			VcrAction undo = delegate(Ixmeno.Vcr.Vcr vcr)
			{
				removeInternal(pj);
				vcr.LinkedVcr.AddActionLast(redo);
			};
			redo = delegate(Ixmeno.Vcr.Vcr vcr)
			{
				addInternal(pj);
				vcr.LinkedVcr.AddActionLast(undo);
			};
			// The change is applied at once, and the matching undo is queued on the linked
			// recorder of game.Vcr.LinkedVcr.
			redo(game.Vcr.LinkedVcr);
		}
		public override bool Remove(Polyject pj)
		{
			bool ret = false;
			VcrAction redo = null;
			VcrAction undo = delegate(Ixmeno.Vcr.Vcr vcr)
			{
				addInternal(pj);
				vcr.LinkedVcr.AddActionLast(redo);
			};
			redo = delegate(Ixmeno.Vcr.Vcr vcr)
			{
				ret = removeInternal(pj);
				vcr.LinkedVcr.AddActionLast(undo);
			};
			redo(game.Vcr.LinkedVcr);
			// ret holds the result of this call's first run, because redo ran synchronously just
			// above.
			return ret;
		}
		public bool Remove(int id)
		{
			// An unknown id throws KeyNotFoundException from the dictionary indexer before Remove
			// is reached.
			return Remove(this[id]);
		}

		public override void Clear()
		{
			// Nothing is recorded on the Vcr, so a Clear cannot be undone.
			base.Clear();
            this.idMap.Clear();
		}
		public bool Contains(int id)
		{
			return this.idMap.ContainsKey(id);
		}
		public Polyject this[int id]
		{
			get
			{
				return this.idMap[id];
			}
		}
		public Dictionary<int, Polyject>.KeyCollection UniqueIDs
		{
			get
			{
				return this.idMap.Keys;
			}
		}

		/// <summary>
		/// Static and Active states both keep the body in the engine and collect its pins; only
		/// Active bodies are made non-static. Inactive expires the body and every joint of its
		/// pins. The second loop runs after all states are set. Example: A is Active and pinned to
		/// B, which is Inactive. The first pass expires B and the joint; the second pass puts both
		/// back because A collected the pin.
		/// </summary>
		public void MaintainPhysicsBodies()
		{
			List<Pin> pinsToJoin = new List<Pin>();
			foreach (Polyject pj in this)
			{
				Body bod = getBody(pj);
				Pin[] plist = game.Pins.GetPins(pj);

                ObjectActiveState s = game.GetActiveState(pj);
                bod.IsStatic = !(s == ObjectActiveState.Active);
                switch(s)
                {
                    case ObjectActiveState.Static:
                        if (bod.Lifetime.IsExpired)
                        {
                            bod.Lifetime.IsExpired = false;
                            pe.AddBody(bod);
                        }
                        foreach (Pin p in plist)
                            pinsToJoin.Add(p);
                        break;
                    case ObjectActiveState.Active:
                        if (bod.Lifetime.IsExpired)
                        {
                            bod.Lifetime.IsExpired = false;
                            pe.AddBody(bod);
                        }
                        foreach (Pin p in plist)
                            pinsToJoin.Add(p);
                        break;
                    case ObjectActiveState.Inactive:
                        bod.Lifetime.IsExpired = true;
                        foreach (Pin p in plist)
                        {
                            Joint j = getJoint(p);
                            j.Lifetime.IsExpired = true;
                        }
                        break;
                }
			}
			foreach (Pin pin in pinsToJoin)
			{
				foreach (Polyject pj in pin.Polyjects)
				{
					Body b = getBody(pj);
					// The Contains check keeps a body that is still in the engine from being added
					// twice.
					if (b.Lifetime.IsExpired && !this.pe.Bodies.Contains(b))
					{
						b.Lifetime.IsExpired = false;
						this.pe.AddBody(b);
					}
				}
				Joint jt = getJoint(pin);
				if (jt.Lifetime.IsExpired)
				{
					jt.Lifetime.IsExpired = false;
                    if (!this.pe.Joints.Contains(jt)) // If there is a new pj which already has a joint, this will be 'wrong', so do the check again.
                        this.pe.AddJoint(jt);
				}
			}
		}
		public override Polyject[] FindOnScreen(Display dis)
		{
			// The world transform is reset so that base.FindOnScreen works in untransformed
			// coordinates.
			dis.State.WorldTransform = Matrix.Identity;
			return base.FindOnScreen(dis);
		}

		private void addInternal(Polyject pj)
		{
			// If the UniqueID is already mapped, the Add on the next line throws after base.Add
			// has already run.
			base.Add(pj);
			this.idMap.Add(pj.UniqueID, pj);
			Body body = getBody(pj);
			// The body starts expired, which leaves it to MaintainPhysicsBodies to add it to the
			// engine.
			body.Lifetime.IsExpired = true;
            if (pj.ActiveRoot)
                game.ActiveRootObjects.Add(pj);
			game.UpdateWithoutPhysics();
		}
		private bool removeInternal(Polyject pj)
		{
			// The body is expired and the game updated before the bookkeeping is torn down.
			getBody(pj).Lifetime.IsExpired = true;
			game.UpdateWithoutPhysics();
            if (pj.ActiveRoot)
                game.ActiveRootObjects.Remove(pj);
			this.idMap.Remove(pj.UniqueID);
			// Remove all the pins attached to it.
			foreach (Pin p in game.Pins.GetPins(pj))
			{
				game.Pins.Remove(p);
			}
			return base.Remove(pj);
		}
		private Body getBody(Polyject pj)
		{
			// Refectection, because it is private.
			return (Body)pj.GetType().GetField("body", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pj);
		}
		private Joint getJoint(Pin p)
		{
			// Refectection, because it is private.
			return (Joint)p.GetType().GetField("joint", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p);
		}
        
        private static Rect getGameRegion()
		{
            return Rect.Empty;
		}
		private static Vector getCellSize()
		{
            return new Vector(500, 500);
		}

		Game game;
		App app;
		PhysicsEngine pe;
		/// <summary>
		/// Keys are each polyject's UniqueID; only addInternal and removeInternal add to it or
		/// remove from it.
		/// </summary>
		Dictionary<int, Polyject> idMap = new Dictionary<int,Polyject>();
	}
}
