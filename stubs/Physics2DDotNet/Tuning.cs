// Stand-in for the Physics2DDotNet engine (plain, no collisions): collision filter, detector and
// solver settings that the callers set; with no collision detection nothing reads them.
namespace Physics2DDotNet.Ignorers
{
	public abstract class Ignorer
	{
		public abstract bool BothNeeded { get; }
		protected abstract bool CanCollide(Body thisBody, Body otherBody, Ignorer other);
	}
}

namespace Physics2DDotNet.Detectors
{
	public class SelectiveSweepDetector
	{
	}
}

namespace Physics2DDotNet.Solvers
{
	public class SequentialImpulsesSolver
	{
		public int Iterations { get; set; }
		public bool SplitImpulse { get; set; }
		public float BiasFactor { get; set; }
		public float AllowedPenetration { get; set; }
	}
}
