/*
 * Manages UDP broadcast channels keyed by integer ID on top of a Win32NetworkMessenger. Outgoing
 * data from a channel goes through enqueueBroadcastMessage, which frames it with the message type,
 * the messenger's application ID and the channel ID and hands it to the messenger as an untracked
 * packet addressed to BroadcastAddress on the given port. Incoming broadcast data goes through
 * processBroadcastMessage, which drops packets from other application IDs or for channels not open
 * here and passes the rest of the payload to the matching channel.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using Ixmeno;

namespace Ixmeno.Network
{
    /// <summary>
    /// A Win32 version of <see cref="Broadcaster"/> using UDP.
    /// </summary>
    public class Win32Broadcaster : Broadcaster
    {
        private Win32NetworkMessenger nm;
        /// <summary>
        /// Open channels by ID; a channel counts as open exactly while it is in this map.
        /// </summary>
        private Dictionary<int, Win32BroadcastChannel> channels = new Dictionary<int, Win32BroadcastChannel>();
        private IPAddress broadcastAddress = IPAddress.Broadcast;

        internal Win32Broadcaster(Win32NetworkMessenger nm)
        {
            this.nm = nm;
        }

        public override BroadcastChannel OpenChannel(int id, int port, int priority)
        {
            if (!IDIsFree(id))
            {
                throw new InvalidOperationException("Broadcast channel '" + id + "' is already open.");
            }
            Win32BroadcastChannel channel = new Win32BroadcastChannel(this, id, port, priority);
            channels.Add(id, channel);
            return channel;
        }

        public override void CloseChannel(int id)
        {
            if (!ChannelIsOpen(id))
            {
                throw new InvalidOperationException("Broadcast channel '" + id + "' is either not open or already closed.");
            }
            // Only removes the entry; nothing else is called on the channel here.
            channels.Remove(id);
        }

        public override bool ChannelIsOpen(int id)
        {
            return channels.ContainsKey(id);
        }

        public override BroadcastChannel GetChannelByID(int id)
        {
            // Throws KeyNotFoundException for an ID that is not open; check ChannelIsOpen first.
            return channels[id];
        }

        public override BroadcastChannel[] GetChannels()
        {
            List<Win32BroadcastChannel> result = new List<Win32BroadcastChannel>(channels.Values);
            return result.ToArray();
        }

        public override IEnumerator<BroadcastChannel> GetEnumerator()
        {
            // Iterates the live dictionary, so opening or closing a channel during a foreach
            // throws InvalidOperationException.
            foreach (Win32BroadcastChannel channel in channels.Values)
            {
                yield return channel;
            }
        }

        /// <summary>
        /// The address broadcasts are sent to: IPAddress.Broadcast (every host on the subnet)
        /// unless set to another, such as the loopback address to keep them on this machine.
        /// </summary>
        public IPAddress BroadcastAddress
        {
            get { return broadcastAddress; }
            set { broadcastAddress = value; }
        }

        public override NetworkMessenger Messenger
        {
            get { return nm; }
        }

        internal void enqueueBroadcastMessage(int channelID, byte[] message, int port, int priority)
        {
            // Packet layout: one type byte, the application ID, the channel ID, then the message
            // bytes with no length prefix, since BinaryWriter.Write(byte[]) writes raw bytes only.
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);

            //write the packet type
            writer.Write((byte)MessageType.BroadcastMessage);

            writer.Write(nm.ApplicationID);
            writer.Write(channelID);
            writer.Write(message);
            nm.enqueueMessage(PacketType.Untracked, ms.ToArray(), new IPEndPoint(broadcastAddress, port), priority);
        }

        internal void processBroadcastMessage(ReceivedBroadcastMessage rbm)
        {
            // rbm.Data is read from the application ID onward; no type byte is read here.
            BinaryReader reader = new BinaryReader(new MemoryStream(rbm.Data));

            //read the application id, make sure its the same as ours
            int appid = reader.ReadInt32();
            if (appid != nm.ApplicationID)
            {
                // Packets carrying another application ID are dropped without notice.
                return;
            }

            //read the channel, make sure its open
            int id = reader.ReadInt32();
            if (!ChannelIsOpen(id))
            {
                return;
            }

            //create new message structure
            ReceivedBroadcastMessage msg = new ReceivedBroadcastMessage(
                rbm.SourceEP, rbm.SourceID, reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position)));

            // The payload is everything after the two 32-bit IDs: of 20 bytes of data, 8 are
            // header and the remaining 12 go to the channel.
            channels[id].processMessage(msg);
        }
    }
}
