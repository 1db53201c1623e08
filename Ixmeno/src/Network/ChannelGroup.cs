/*
 * Combines several channels into one. Sends go to every member, while each member's received
 * messages are announced through the group's events and, if kept, queued by source channel in
 * arrival order. Adding a member hooks its events; removing it unhooks them and drops its queued
 * entries. ReceiveMessage reads from the channel at the head of the queue.
 */
using System;
using System.Collections.Generic;

namespace Ixmeno.Network;

public class ReceivedGroupMessage
{
	public readonly IChannel SourceChannel;
	public readonly byte[] Data;
	public ReceivedGroupMessage(IChannel sourceChannel, byte[] data)
	{
		SourceChannel = sourceChannel;
		Data = data;
	}
}

public class ChannelGroup : IChannel, ICollection<IChannel>, IEnumerable<IChannel>, System.Collections.IEnumerable
{
	private List<IChannel> channels = new List<IChannel>();
	/// <summary>
	/// One entry per queued message, naming the channel holding it, oldest first; a channel appears
	/// as often as it has queued messages.
	/// </summary>
	private List<IChannel> messages = new List<IChannel>();

	public ChannelGroup()
	{ }
	public ChannelGroup(IEnumerable<IChannel> channels)
	{
		foreach (IChannel c in channels)
			Add(c);
	}

	#region IChannel Members

	public void Add(IChannel channel)
	{
		channels.Add(channel);
		channel.MessageReceived += onMessageReceived;
		channel.MessageDequeued += onMessageDequeued;
	}
	public void AddRange(IEnumerable<IChannel> channels)
	{
		foreach (IChannel c in channels)
			Add(c);
	}
	public bool Remove(IChannel channel)
	{
		channel.MessageReceived -= onMessageReceived;
		channel.MessageDequeued -= onMessageDequeued;
		// Drops every queued entry for this channel, since its messages can no longer be received
		// through the group.
		messages.RemoveAll(c => Equals(c, channel));
		return channels.Remove(channel);
	}
	public void Clear()
	{
		// Removes the head repeatedly so every member is also unhooked and its queue entries
		// dropped.
		while (channels.Count > 0)
			Remove(channels[0]);
	}
	public bool Contains(IChannel channel)
	{
		return channels.Contains(channel);
	}
	/// <summary>
	/// Disposing a group lets go of its members; the members stay open.
	/// </summary>
	public void Dispose()
	{
		Clear();
	}
	public void SendMessage(byte[] message)
	{
		foreach (IChannel c in channels)
			c.SendMessage(message);
	}
	public void SendMessage(byte[] message, int startIndex, int length)
	{
		// Copies the slice to a fresh array. For example, startIndex 2 and length 3 sends
		// message[2], [3] and [4] to every member.
		byte[] data = new byte[length];
		Array.Copy(message, startIndex, data, 0, length);
		SendMessage(data);
	}

	byte[] IChannel.ReceiveMessage()
	{
		return ReceiveMessage().Data;
	}
	public ReceivedGroupMessage ReceiveMessage()
	{
		if (messages.Count == 0)
			throw new InvalidOperationException("There are no queued messages to receive.");
		// The head entry is not removed here; onMessageDequeued removes it when the channel
		// reports the dequeue.
		IChannel sourceChannel = messages[0];
		return new ReceivedGroupMessage(sourceChannel, sourceChannel.ReceiveMessage());
	}

	#endregion

	#region IEnumerable<IChannel> Members

	public IEnumerator<IChannel> GetEnumerator()
	{
		return channels.GetEnumerator();
	}
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	#endregion

	#region Array methods
	public IChannel[] ToArray()
	{
		return channels.ToArray();
	}
	public void CopyTo(IChannel[] array, int arrayIndex)
	{
		channels.CopyTo(array, arrayIndex);
	}
	#endregion

	#region Properties
	public int QueuedMessageCount
	{
		get
		{
			return messages.Count;
		}
	}
	public int ChannelCount
	{
		get
		{
			return channels.Count;
		}
	}
	int ICollection<IChannel>.Count
	{
		get
		{
			return ChannelCount;
		}
	}
	bool ICollection<IChannel>.IsReadOnly
	{
		get
		{
			return false;
		}
	}
	#endregion

	#region Event methods

	protected virtual void onMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		// The Enqueue flag passes through both group events and is written back, so the member
		// sees the group handlers' decision.
		bool enqueue = e.Enqueue;
		invokeMessageReceived(e.Data, e.SourceID, sender as IChannel, ref enqueue);
		e.Enqueue = enqueue;

		if (enqueue)
			messages.Add(sender as IChannel);
	}
	private void onMessageDequeued(object sender, EventArgs e)
	{
		// Removes only the first entry for that channel, matching its oldest queued message.
		messages.Remove(sender as IChannel);
		invokeMessageDequeued();
	}
	#endregion

	#region Event system

	#region MessageReceived
	private event EventHandler<MessageReceivedEventArgs> messageReceived;
	public event EventHandler<GroupMessageReceivedEventArgs> MessageReceived;
	/// <summary>
	/// Public handlers run first; IChannel handlers then get the value they left, and each may
	/// change it.
	/// </summary>
	private void invokeMessageReceived(byte[] message, int sourceID, IChannel sourceChannel, ref bool enqueue)
	{
		if (MessageReceived != null)
		{
			GroupMessageReceivedEventArgs ea = new GroupMessageReceivedEventArgs(message, sourceID, sourceChannel, enqueue);
			MessageReceived(this, ea);
			enqueue = ea.Enqueue;
		}

		if (messageReceived != null)
		{
			MessageReceivedEventArgs ea = new MessageReceivedEventArgs(message, sourceID, enqueue);
			messageReceived(this, ea);
			enqueue = ea.Enqueue;
		}
	}

	/// <summary>
	/// Routes IChannel subscriptions to the private event, giving those handlers plain
	/// MessageReceivedEventArgs.
	/// </summary>
	event EventHandler<MessageReceivedEventArgs> IChannel.MessageReceived { add { this.messageReceived += value; } remove { this.messageReceived -= value; } }
	#endregion

	#region MessageDequeued
	public event EventHandler<EventArgs> MessageDequeued;
	private void invokeMessageDequeued()
	{
		if (MessageDequeued != null)
			MessageDequeued(this, EventArgs.Empty);
	}
	#endregion

	#endregion
}
