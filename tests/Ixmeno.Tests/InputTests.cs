using System;
using System.Linq;
using Ixmeno.Input;
using Ixmeno.Tests.AppTests;
using Xunit;

namespace Ixmeno.Tests
{
	public class InputTests
	{
		[Fact]
		public void KeyNamesRoundTripWithDistinctValuesBesideTwoAliases()
		{
			string[] names = Enum.GetNames(typeof(Key));
			Key[] keys = names.Select(n => (Key)Enum.Parse(typeof(Key), n)).ToArray();
			Assert.Equal(names.Length - 2, keys.Distinct().Count());
			Assert.Equal(Key.None, Key.Unknown);
			Assert.Equal(Key.None, default(Key));

			TestKeyboard kb = new TestKeyboard();
			kb.Script.Enqueue(new[] { Key.Slash });
			kb.Poll();
			Assert.True(kb.KeyWasPressed(Key.ForwardSlash));
			Assert.Equal(MouseButton.Middle, Enum.Parse(typeof(MouseButton), "Middle"));
		}
	}
}
