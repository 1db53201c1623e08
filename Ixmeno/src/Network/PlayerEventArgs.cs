namespace Ixmeno.Network
{
	using System;

	/// <summary>
	/// The event arguments for a player changed action.
	/// </summary>
	public class PlayerEventArgs : EventArgs
	{
		/// <summary>
		/// Both values are fixed at construction and read-only afterwards.
		/// </summary>
		private string name;
		private int uniqueID;

		/// <summary>
		/// Creates event arguments for a player changed action.
		/// </summary>
		/// <param name="name">The name of the player.</param>
		/// <param name="uniqueID">The ID of the player.</param>
		public PlayerEventArgs(string name, int uniqueID)
		{
			this.name = name;
			this.uniqueID = uniqueID;
		}

		/// <summary>
		/// Gets the name of the player.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets the ID of the player.
		/// </summary>
		public int UniqueID
		{
			get { return this.uniqueID; }
		}
	}

	/// <summary>
	/// The event arguments for a chat event.
	/// </summary>
	public class ChatEventArgs : PlayerEventArgs
	{
		/// <summary>
		/// The text is stored as given; an empty or null string is passed on unchanged.
		/// </summary>
		private string text;

		/// <summary>
		/// Creates event argumnents for a chat event.
		/// </summary>
		/// <param name="name">The name of the player that sent the chat message.</param>
		/// <param name="uniqueID">The ID of the player that sent the message.</param>
		/// <param name="text">The text sent.</param>
		public ChatEventArgs(string name, int uniqueID, string text) : base(name, uniqueID)
		{
			this.text = text;
		}

		/// <summary>
		/// Gets the text sent.
		/// </summary>
		public string Text
		{
			get { return this.text; }
		}
	}
}
