/*
 * Tests for the core library: nested progress ratios, polygon, segment and line geometry, undo and
 * redo through paired recorders, weak event handlers, INI and XML files written and read back, and
 * command-line switch parsing. Each test builds its own objects and checks results directly.
 * XmlObj is the serializable type for the XML round trip, and staticCalls counts calls from the
 * weak handler. Nothing else is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DorsaTor.CommandLine;
using Ixmeno.Geometry.Dim2;
using Ixmeno.Ini;
using Ixmeno.Serialization;
using Ixmeno.Vcr;
using Ixmeno.Xml;
using Xunit;

namespace CoreTests
{
	/// <summary>
	/// Three serial fields of different types, so the XML round trip checks an int, a string with a
	/// space and a bool.
	/// </summary>
	[AutoSerializable]
	public class XmlObj
	{
		[Serial] public int Count;
		[Serial] public string Name;
		[Serial] public bool On;
	}

	public class CoreTests
	{
		[Fact]
		public void ProgressTrackerNestsRatios()
		{
			ProgressTracker pt = new ProgressTracker();
			// Ratios multiply as they nest: one step of 4 inside one of 2 is 1/2 × 1/4 = 0.125.
			pt.PushRatio(2);
			pt.PushRatio(4);
			pt.Increment();
			Assert.Equal(0.125, pt.Progress, 9);
			pt.PopRatio();
			// After the inner ratio is popped, one outer step of two gives 0.5.
			pt.Increment();
			Assert.Equal(0.5, pt.Progress, 9);
			pt.PushRatio(1, 1);
			double seen = -1;
			// The increment made on another thread counts toward the same tracker: 0.5 + 1/2 × 1/1
			// = 1.0.
			Thread t = new Thread(() => { pt.Increment(); seen = pt.Progress; });
			t.Start();
			t.Join();
			pt.PopRatio();
			pt.Increment();
			pt.PopRatio();
			Assert.Equal(1.0, seen, 9);
			Assert.Equal(1.0, pt.Progress, 9);
		}

		[Fact]
		public void PolygonFindsEdgesAndPoints()
		{
			Polygon square = new Polygon(new Vector(0, 0), new Vector(10, 0), new Vector(10, 10), new Vector(0, 10));
			// The vertical segment reaches from y = -5 to y = 5, so it crosses the bottom edge but
			// not the top edge at y = 10.
			List<Segment> hit = square.FindIntersectsWith(new Segment(new Vector(5, -5), new Vector(5, 5)));
			Assert.Single(hit);
			Assert.Equal(new Segment(new Vector(0, 0), new Vector(10, 0)), hit[0]);
			Assert.True(square.Contains(new Vector(5, 5)));
			Assert.False(square.Translate(20, 0).Contains(new Vector(5, 5)));
		}

		[Fact]
		public void CollinearSegmentsAndLinesMeet()
		{
			Segment s = new Segment(new Vector(0, 0), new Vector(2, 0));
			// The first pair overlaps on x from 1 to 2; the second starts at 3, past the end at 2.
			Assert.True(s.IntersectsWith(new Segment(new Vector(1, 0), new Vector(3, 0))));
			Assert.False(s.IntersectsWith(new Segment(new Vector(3, 0), new Vector(4, 0))));
			// The line through (0,1) and (1,2) is y = x + 1, so the slope is 1 and y at x = 2 is
			// 3.
			Ixmeno.Geometry.Dim2.Line l = new Ixmeno.Geometry.Dim2.Line(new Vector(0, 1), new Vector(1, 2));
			Assert.Equal(1, l.ExplM, 9);
			Assert.Equal(3, l.SolveY(2), 9);
			Assert.True(l.IntersectsWith(l));
		}

		[Fact]
		public void VcrUndoesAndRedoesRecordedValues()
		{
			Vcr vcr = new Vcr(10);
			// The linked recorder receives undone actions, so redo goes through it.
			vcr.LinkedVcr.MaxActions = 10;
			RecordedValue<int> v = new RecordedValue<int>(vcr, 1);
			List<ValueChangedCause> causes = new List<ValueChangedCause>();
			v.ValueChanged += (s, e) => causes.Add(e.Cause);
			v.Value = 2;
			v.Value = 3;
			// Undo on the main recorder turns 3 back into 2; the linked recorder then redoes it to
			// 3.
			Assert.True(vcr.DoLastAction());
			Assert.Equal(2, v.Value);
			Assert.True(vcr.LinkedVcr.DoLastAction());
			Assert.Equal(3, v.Value);
			Assert.Equal(new[] { ValueChangedCause.PropertySet, ValueChangedCause.PropertySet, ValueChangedCause.VcrUndo, ValueChangedCause.VcrRedo }, causes.ToArray());
		}

		static int staticCalls;
		static void countCall(object sender, EventArgs e) { staticCalls++; }

		[Fact]
		public void WeakHandlerCallsAStaticMethod()
		{
			// A static method has no target instance, so this checks that the handler still calls
			// it.
			EventHandler<EventArgs> handler = new Ixmeno.Weak.WeakEventHandler<EventArgs>(countCall);
			handler(null, EventArgs.Empty);
			Assert.Equal(1, staticCalls);
		}

		[Fact]
		public void IniFileWritesAndReadsBack()
		{
			string path = Path.GetTempFileName();
			IniFile ini = new IniFile();
			ini.WriteInt("Video", "Width", 800);
			ini.WriteBool("Video", "Full", true);
			ini.WriteInt("Audio", "Volume", 5);
			// Audio is removed before saving, so the file read back has no such section and
			// GetSection throws.
			ini.RemoveSection("Audio");
			ini.SaveAs(path);
			IniFile back = new IniFile(path);
			Assert.Equal(800, back.ReadInt("Video", "Width"));
			Assert.True(back.ReadBool("Video", "Full"));
			Assert.Throws<SectionNotFoundException>(() => back.GetSection("Audio"));
			// "maybe" is not a bool, so reading it back from the in-memory file throws.
			ini.WriteString("Video", "Full", "maybe");
			Assert.Throws<IniReadException>(() => ini.ReadBool("Video", "Full"));
		}

		[Fact]
		public void XmlFileWritesAndReadsBack()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			XmlFile xml = new XmlFile(path);
			// Write targets the Root element, so Root is added to the document first.
			xml.Document.AppendChild(xml.Document.CreateElement("Root"));
			xml.Write("Root", new XmlObj { Count = 4, Name = "a b", On = true });
			xml.Save();
			XmlObj back = new XmlFile(path).Read<XmlObj>("Root");
			Assert.Equal(4, back.Count);
			Assert.Equal("a b", back.Name);
			Assert.True(back.On);
		}

		[Fact]
		public void ArgumentListParsesSwitchesAndRejectsOthers()
		{
			// Switch names match regardless of case, and a switch with no colon has no value.
			ArgumentList args = new ArgumentList(new[] { "/FrameSleep:5", "/quiet" });
			Assert.Equal("5", args.GetValue("framesleep"));
			Assert.False(args.GetArgument("quiet").HasValue);
			// A word without a leading slash is not a switch and is rejected.
			Assert.Throws<ArgumentParseException>(() => new ArgumentList(new[] { "framesleep" }));
			// With the second argument false, the repeated switch is accepted and the later value
			// is returned.
			Assert.Equal("2", new ArgumentList(new[] { "/a:1", "/A:2" }, false).GetValue("a"));
		}
	}
}
