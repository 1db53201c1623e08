using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Caves.Tests
{
	public class FileTests
	{
		[Fact]
		public void Probe()
		{
			using (var h = new CavesHarness())
			{
				h.Frames(3);
				var g = h.Game;
				h.Control.Focus(); h.Frames(2);
				Console.WriteLine("focused " + h.Control.Focused + " paused " + CavesHarness.Get<bool>(h.App.Controller, "paused") + " " + h.Control.GetType());
				h.Key(Keys.ControlKey, Keys.N);
				h.Frames(2);
				Assert.NotSame(g, h.Game);
			}
		}
	}
}
