using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmeno.Network
{
    /// <summary>
    /// Helper class for setting up lobbies on a network.  Chat, player join, player leave, and refresh requests are handled.
    /// </summary>
    public class Lobby : IDisposable
    {
        #region Properties
        /// <summary>
        /// The name of the player on this computer.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            // Peers get a leave for the old name and a join for the new one. With Echo on, the
            // matching local events are raised as well.
            set
            {
                this.sendPlayerLeave();
                this.name = value;
                this.sendPlayerJoin();
            }
        }
        /// <summary>
        /// Determines whether or not this instance should receive events for its own actions on the network.
        /// </summary>
        public bool Echo
        {
            get { return this.echo; }
            set { this.echo = value; }
        }
        #endregion

        #region Events
        public event EventHandler<ChatEventArgs> ChatReceived;
        public event EventHandler<PlayerEventArgs> PlayerJoined;
        public event EventHandler<PlayerEventArgs> PlayerLeft;
        public event EventHandler<EventArgs> RefreshRequested;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a lobby using the provided channels.
        /// </summary>
        /// <param name="chat">The channel corresponding to chat.</param>
        /// <param name="playerJoin">The channel corresponding to player join notifications.</param>
        /// <param name="playerLeave">The channel corresponding to player leave notifications.</param>
        /// <param name="refresh">The channel corresponding to refresh requests.</param>
        /// <param name="name">The name of the player on this machine.</param>
        /// <param name="id">The unique ID of the player on this machine.</param>
        public Lobby(Channel chat, Channel playerJoin, Channel playerLeave, Channel refresh, string name, int id)
        {
            this.name = name;
            this.id = id;
            this.chat = chat;
            this.playerJoin = playerJoin;
            this.playerLeave = playerLeave;
            this.refresh = refresh;

            // Handlers are attached before announcing, so join replies to the refresh below can be
            // handled.
            this.chat.MessageReceived += this.onChatMessageReceived;
            this.playerJoin.MessageReceived += this.onPlayerJoinMessageReceived;
            this.playerLeave.MessageReceived += this.onPlayerLeaveMessageReceived;
            this.refresh.MessageReceived += this.onRefreshMessageReceived;

            // No event handler can be attached yet, so the echoed PlayerJoined events raised here
            // and in Refresh reach nobody.
            this.sendPlayerJoin();
            this.Refresh();
        }
        /// <summary>
        /// Creates a lobby by opening channels on the provided channel manager.
        /// </summary>
        /// <param name="cm">The channel manager for opening channels.</param>
        /// <param name="name">The name of the player on this machine.</param>
        /// <param name="id">The unique ID of the player on this machine.</param>
        public Lobby(IChannelManager cm, TransmitMode mode, int priority, string name, int id)
            : this(cm.OpenChannel(mode, priority), cm.OpenChannel(mode, priority), cm.OpenChannel(mode, priority), cm.OpenChannel(mode, priority), name, id)
        {
            // The base call opens the channels in parameter order: chat, join, leave, refresh.
            // Only channels opened here belong to the lobby and are closed by Close; channels
            // passed to the other constructor stay open.
            this.closeChannels = true;
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Explicit implementation, reachable only through an IDisposable reference. It does the
        /// same as Close.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Close();
        }
        #endregion

        #region Public Methods
        public void Close()
        {
            // The leave notice goes out before the channels are closed.
            this.sendPlayerLeave();

            this.chat.MessageReceived -= this.onChatMessageReceived;
            this.playerJoin.MessageReceived -= this.onPlayerJoinMessageReceived;
            this.playerLeave.MessageReceived -= this.onPlayerLeaveMessageReceived;
            this.refresh.MessageReceived -= this.onRefreshMessageReceived;

            if (this.closeChannels)
            {
                this.chat.Close();
                this.playerJoin.Close();
                this.playerLeave.Close();
                this.refresh.Close();
            }

            GC.SuppressFinalize(this);
        }
        public void Refresh()
        {
            // Known players are forgotten and then rebuilt from the join replies the request
            // triggers. The local player is never stored here; GetPlayers adds it.
            this.players.Clear();
            // The request carries no payload, and receivers ignore its contents.
            this.refresh.SendMessage(new byte[0]);
            if (this.echo)
                this.invokePlayerJoined(this.name, this.id);
        }
        public void SendChat(string text)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // Wire format: an Int32 id, then name and text as BinaryWriter length-prefixed
            // strings. onChatMessageReceived must read them in the same order.
            bw.Write(this.id);
            bw.Write(this.name);
            bw.Write(text);

            // GetBuffer returns the whole internal buffer, which can be longer than the data, so
            // only ms.Length bytes are sent.
            this.chat.SendMessage(ms.GetBuffer(), 0, (int)ms.Length);
            if (this.echo)
                this.invokeChatReceived(this.name, this.id, text);
        }
        public string[] GetPlayers()
        {
            // One extra slot is reserved for the local name.
            List<string> ret = new List<string>(this.players.Count + 1);
            if (this.echo)
                ret.Add(this.name);
            ret.AddRange(this.players.Values);
            // Sorted with the default culture-sensitive comparer, so the local name has no fixed
            // position. Players who share a name appear once per id.
            ret.Sort();
            return ret.ToArray();
        }
        #endregion

        #region Protected Methods
        protected void sendPlayerJoin()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(this.id);
            bw.Write(this.name);

            this.playerJoin.SendMessage(ms.GetBuffer(), 0, (int)ms.Length);
            if (this.echo)
                this.invokePlayerJoined(this.name, this.id);
        }
        protected void sendPlayerLeave()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(this.id);
            bw.Write(this.name);

            this.playerLeave.SendMessage(ms.GetBuffer(), 0, (int)ms.Length);
            if (this.echo)
                this.invokePlayerLeft(this.name, this.id);
        }
        #endregion

        #region Protected Members
        protected string name;
        protected int id;

        protected Channel chat;
        protected Channel playerJoin;
        protected Channel playerLeave;
        protected Channel refresh;
        protected bool echo = true;

        protected Dictionary<int, string> players = new Dictionary<int, string>();

        protected bool closeChannels;
        #endregion

        #region Event Handlers
        protected void onChatMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            e.Enqueue = false;
            MemoryStream ms = new MemoryStream(e.Data);
            BinaryReader br = new BinaryReader(ms);
            // The read order mirrors SendChat and sendPlayerJoin. A message that is too short
            // makes the reader throw EndOfStreamException inside this handler.
            int id = br.ReadInt32();
            string name = br.ReadString();
            string text = br.ReadString();
            this.invokeChatReceived(name, id, text);
        }
        protected void onPlayerJoinMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            e.Enqueue = false;
            MemoryStream ms = new MemoryStream(e.Data);
            BinaryReader br = new BinaryReader(ms);
            int id = br.ReadInt32();
            string name = br.ReadString();
            // A repeated join, such as a refresh reply, replaces the stored name instead of
            // letting Add throw on a duplicate id. PlayerJoined is raised every time.
            if (this.players.ContainsKey(id))
                this.players.Remove(id);
            this.players.Add(id, name);
            this.invokePlayerJoined(name, id);
        }
        protected void onPlayerLeaveMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            e.Enqueue = false;
            MemoryStream ms = new MemoryStream(e.Data);
            BinaryReader br = new BinaryReader(ms);
            int id = br.ReadInt32();
            string name = br.ReadString();
            // A leave for an unknown id is ignored and raises no event. The reported name comes
            // from the message, not from the stored entry.
            if (this.players.ContainsKey(id))
            {
                this.players.Remove(id);
                this.invokePlayerLeft(name, id);
            }
        }
        protected void onRefreshMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            e.Enqueue = false;
            // A refresh is answered by announcing this player again. With Echo on, this also
            // raises PlayerJoined locally.
            this.sendPlayerJoin();
            this.invokeRefreshRequested();
        }
        #endregion

        protected void invokeChatReceived(string name, int id, string text)
        {
            if (this.ChatReceived != null)
                this.ChatReceived(this, new ChatEventArgs(name, id, text));
        }
        protected void invokePlayerJoined(string name, int id)
        {
            if (this.PlayerJoined != null)
                this.PlayerJoined(this, new PlayerEventArgs(name, id));
        }
        protected void invokePlayerLeft(string name, int id)
        {
            if (this.PlayerLeft != null)
                this.PlayerLeft(this, new PlayerEventArgs(name, id));
        }
        protected void invokeRefreshRequested()
        {
            if (this.RefreshRequested != null)
                this.RefreshRequested(this, EventArgs.Empty);
        }
    }
}
