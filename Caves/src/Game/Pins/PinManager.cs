using System;
using System.Collections.Generic;
using Ixmeno;
using Ixmeno.Game.Units;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Vcr;
using Physics2DDotNet;
using Physics2DDotNet.Joints;
using Caves.Game.Polyjects;

namespace Caves.Game.Pins
{
	class PinManager : UnitManager<Pin>
	{
		public PinManager(Game game, PhysicsEngine pe) : base(getGameRegion(), getCellSize())
		{
			this.game = game;
			this.app = game.App;
			this.pe = pe;
			growRegionThreshold = 5;
			shrinkRegionThresholdFactor = 0.66;
		}
		
		public override void Add(Pin p)
		{
			VcrAction redo = null;
			// Undo and redo re-queue each other on the linked vcr, so each replay direction always
			// leaves the opposite step ready.
			VcrAction undo = vcr =>
			{
				removeInternal(p);
				vcr.LinkedVcr.AddActionLast(redo);
			};
			redo = vcr =>
			{
				addInternal(p);
				vcr.LinkedVcr.AddActionLast(undo);
			};
			// Runs the add now and records its undo in one step, so the pin is present after this
			// call returns.
			redo(game.Vcr.LinkedVcr); // add first action to the FRAME (not EVENT) vcr stack
		}
		
		public override bool Remove(Pin p)
		{
			if(!Contains(p)) return false; // gone with its polyject already: no second undo to add it twice
			bool ret = false;
			VcrAction redo = null;
			VcrAction undo = vcr =>
			{
				addInternal(p);
				vcr.LinkedVcr.AddActionLast(redo);
			};
			// The captured result reflects only the first run, which happens before Remove
			// returns; later replays change it without any caller seeing it.
			redo = vcr =>
			{
				ret = removeInternal(p);
				vcr.LinkedVcr.AddActionLast(undo);
			};
			redo(game.Vcr.LinkedVcr); // add first action to the FRAME (not EVENT) vcr stack
			return ret;
		}
	
		public void MaintainPhysicsJoints()
		{
		}
		
		/// <summary>
		/// Returns a copy, so callers may remove pins while iterating the result without altering
		/// the map.
		/// </summary>
		public Pin[] GetPins(Polyject pj)
		{
			if(pjMap.ContainsKey(pj)) return pjMap[pj].ToArray();
			return new Pin[0];
		}
		
		public override Pin[] FindOnScreen(Display dis)
		{
			// Pins are stored in world coordinates, so the lookup must run under an identity
			// transform.
			dis.State.WorldTransform = Matrix.Identity; // previous code assumed pins are found in screen space, but now we need world space. so move to world-space as well as getting neighboring region choices below.
			return base.FindOnScreen(dis);
		}

		private void addInternal(Pin p)
		{
			
			base.Add(p);
			// Every pin is listed under each of its polyjects; removeInternal relies on these
			// entries existing.
			foreach(Polyject pj in p.Polyjects)
			{
				if(!pjMap.ContainsKey(pj)) pjMap.Add(pj, new List<Pin>());
				pjMap[pj].Add(p);
			}
			getJoint(p).Lifetime.IsExpired = true; // expire just in case, because the joint can already be inside pe if we just moved (i.e. pulled) a pin.
			game.UpdateWithoutPhysics(); // update just in case that joint was previously expired. physics engine removes expired objects each update. since we believe the pin is not in the physics engine at this point, we need to assure that it gets updated into beign (in case the joint's lifetime was expired).
		}
		
		private bool removeInternal(Pin p)
		{
			// Map and joint cleanup run only for a pin still held, so removing a pin twice leaves
			// the map untouched.
			if(base.Contains(p))
			{
				getJoint(p).Lifetime.IsExpired = true; // collision events will be lost if we wait until next update for this step to schedule removing the joints, as the objects are already at the new location, so make the joint not functional immediately
				game.UpdateWithoutPhysics(); // apply the expired removal of the joint immediately, so that repeated removing of the same joints via repeated GetPins(pj) calls when oyu have multiple pj's of an object selected all get the same reference to a Pin which is actually in the PinManager (although the joint in it is (now) expired).
				foreach(Polyject pj in p.Polyjects)
				{
					pjMap[pj].Remove(p);
					// Empty lists are dropped so that GetPins falls back to an empty array for
					// polyjects with no pins.
					if(pjMap[pj].Count == 0) pjMap.Remove(pj);
				}
			}
			return base.Remove(p);
		}
		
		private static Rect getGameRegion()
		{
			// The region starts empty; the base manager's grow and shrink thresholds resize it as
			// pins arrive.
			return Rect.Empty;
		}
		
		private static Vector getCellSize()
		{
			return new Vector(500, 500);
		}
		
		private Joint getJoint(Pin p)
		{
			// Reads the private "joint" field by reflection, so renaming that field in a pin type
			// breaks add and remove at run time.
			return (Joint)p.GetType().GetField("joint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(p);
		}
		
		private Game game;
		private App app;
		private PhysicsEngine pe;
		private Dictionary<Polyject, List<Pin>> pjMap = new Dictionary<Polyject, List<Pin>>();
	}
}
