// Stand-in for DirectShow's filter graph manager (Interop.QuartzTypeLib): silent. RenderFile opens the file
// and throws if it cannot be read; the graph then plays nothing, with a duration of 0 seconds.
using System.IO;

namespace QuartzTypeLib
{
	public class FilgraphManagerClass
	{
		private double position;

		/// <summary>
		/// Backslashes in the path are taken as separators, as on Windows.
		/// </summary>
		public void RenderFile(string strFilename)
		{
			File.OpenRead(strFilename.Replace('\\', Path.DirectorySeparatorChar)).Dispose();
		}

		public void Run() {}

		public void Pause() {}

		public void Stop() {}

		public int Volume { get; set; }

		public double Rate { get; set; }

		public double Duration { get { return 0; } }

		public double CurrentPosition { get { return position; } set { position = System.Math.Max(0, System.Math.Min(Duration, value)); } }
	}
}
