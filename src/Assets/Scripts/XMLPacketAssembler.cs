using System;
using System.Collections;
using System.Collections.Generic;

public class XMLPacketAssembler
{
	protected string    assembledData = string.Empty;      // Assembled String
	protected string    zeroTerminatedPacket = string.Empty;   // Current active packet
	protected Queue<string> packetQueue = new Queue<string>();

	public XMLPacketAssembler()
	{
	}

	public void ProcessNullTerminated(char[] symbols, int count, object locker)
	{
		int start = 0;

		for (int i = 0; i < count; ++i)
		{
			if (symbols[i] != 0)
			{
				if (i == count - 1)
				{
					// no terminator. append everything to zeroTerminatedPacket
					zeroTerminatedPacket += new string(symbols, start, i - start + 1);
				}
			}
			else
			{
				// append packet up to the terminator
				bool  doEnqueue = true;
				zeroTerminatedPacket += new string(symbols, start, i - start);
				if (zeroTerminatedPacket[0] == SVXml.SOCKET_SPECIAL)
				{
					if (zeroTerminatedPacket[1] == SVXml.SOCKET_SPLIT)
					{
						doEnqueue = false;
					}
					assembledData += zeroTerminatedPacket.Substring(2);
				}
				else
				{
					assembledData += zeroTerminatedPacket;
				}
				zeroTerminatedPacket = string.Empty;
				start = i + 1;

				if(doEnqueue)
				{
					// define multiple data set, swap the assembledData
					// and add in the queue.

					// for thread locking: (it may make the main thread wait)
					if(locker!=null)
					{
						lock(locker)
						{
							packetQueue.Enqueue(assembledData);
						}
					}else
					{
						packetQueue.Enqueue(assembledData);
					}
					assembledData = string.Empty;
				}
			}
		}
	}
	public void ProcessNullTerminated(char[] symbols)
	{
		ProcessNullTerminated(symbols, symbols.Length, null);
	}
	public void ProcessNullTerminated(char[] symbols, object locker)
	{
		ProcessNullTerminated(symbols, symbols.Length, locker);
	}
	public bool HasMorePackets
	{
		get {
			return (packetQueue.Count > 0);
		}
	}
	public string NextPacket
	{
		get
		{
			string  result = string.Empty;
			if (HasMorePackets) {
				result = packetQueue.Dequeue();
			}
			return result;
		}
	}
}
