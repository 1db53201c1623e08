using System;

namespace Ixmeno.Particles;

public abstract class Particle : IDisposable
{
	/// <summary>
	/// Called with the current time; IsDead reports when the particle can be dropped.
	/// </summary>
	public abstract void Draw(Graphics.Display dis, int time);
	public abstract bool IsDead(int time);

	#region IDisposable Members

	/// <summary>
	/// No resources by default; subclasses override to release their own.
	/// </summary>
	public virtual void Dispose()
	{
	}

	#endregion

	#region IUpdatable Members

	/// <summary>
	/// nextTime is the number of ticks until the next Update
	/// </summary>
	public virtual void Update(int time, int nextTime)
	{
	}

	#endregion
}
