// Stand-in for the video client program (its Decoders namespace): only what 001_Domination calls.
// The stand-in "decoder" passes the packet bytes through as one row of 8-bit pixels; no codec is reimplemented.
using System;
using System.Collections.Generic;
using Buffers;
using Connections;
using vi;

namespace Decoders
{
	public delegate bool DecodedHandler(IDecoder decoder, IStreamClient client, bool wait);

	public interface IDecoder
	{
		bool IsSynchronized { get; }
	}

	public interface IVideoClient
	{
		int SourceNo { get; }
		bool ПолучаемКадрыПоЗапросу { get; }
		CamerasDecoders ServerDecoders { get; set; }
	}

	public class DecodeStatistic { }

	public class DecodeStatisticRT : DecodeStatistic { }

	public class MemoryWatcher { }

	public class DecodeContext
	{
		public DecodeContext(string name) { }
	}

	/// <summary>Wraps a client's data for decoding off its own buffers.</summary>
	public class ClientDataMemento : IStreamClient
	{
		public ClientDataMemento(TClient originalClient) { OriginalClient = originalClient; }
		public TClient OriginalClient { get; }
		public string Host => OriginalClient.Host;
		public void OutBuffer_Release(string who) => OriginalClient.OutBuffer_Release(who);
		public SImageHeader OutBuffer_ImageHeaderCopy => OriginalClient.OutBuffer_ImageHeaderCopy;
		public int TimeOffset => OriginalClient.TimeOffset;
		public TDecodedBuffer OutDecodedBuffer => OriginalClient.OutDecodedBuffer;
		public DateTime RecieveTime => OriginalClient.RecieveTime;
	}

	/// <summary>Pass-through decoder: the packet bytes become one row of 8-bit pixels.</summary>
	internal class PassThroughDecoder : IDecoder
	{
		public bool IsSynchronized => true;

		public void Decode(TClient client)
		{
			TBuffer packet = client.OutBuffer;
			TBitmapBuffer bmp = client.OutDecodedBuffer.BmpBuf;
			bmp.data = new byte[packet.DataSize];
			Array.Copy(packet.buffer, bmp.data, packet.DataSize);
			bmp.Width = bmp.Pitch = packet.DataSize;
			bmp.Height = 1;
			bmp.ColorSpace = Codecs.J_COLOR_SPACE.G8;
			client.OutDecodedBuffer.DecoderTimeStamp = DateTime.UtcNow.ToFileTimeUtc();
		}
	}

	/// <summary>The decoders of one server's cameras.</summary>
	public class CamerasDecoders
	{
		private readonly DecodersFactory factory;
		private readonly Dictionary<int, IDecoder> decoders = new Dictionary<int, IDecoder>();

		public CamerasDecoders(DecodersFactory factory) { this.factory = factory; }

		internal IDecoder GetDecoder(int camIndex)
		{
			lock (decoders)
			{
				if (!decoders.TryGetValue(camIndex, out IDecoder decoder))
					decoders[camIndex] = decoder = factory.CreateDecoder();
				return decoder;
			}
		}

		public void OnDisconnected()
		{
			lock (decoders) decoders.Clear();
		}

		public void OnDisconnected(int camIndex)
		{
			lock (decoders) decoders.Remove(camIndex);
		}
	}

	public class DecodersFactory : IDisposable
	{
		internal readonly DecodedHandler VideoDecoded;
		internal readonly DecodedHandler SoundDecoded;
		private bool disposed;

		public DecodersFactory(DecodedHandler videoDecoded, DecodedHandler soundDecoded, ILogSystem logSystem,
			MemoryWatcher memoryWatcher, ВидеоКлиент.Таймер timer, int threads)
		{
			VideoDecoded = videoDecoded;
			SoundDecoded = soundDecoded;
		}

		internal IDecoder CreateDecoder()
		{
			if (disposed)
				throw new ObjectDisposedException(nameof(DecodersFactory));
			return new PassThroughDecoder();
		}

		public void Dispose() => disposed = true;
	}

	/// <summary>Hands each captured packet to its camera's decoder and reports the result.</summary>
	public class DecodersManager
	{
		private readonly DecodersFactory factory;
		private readonly Func<bool> skipPacket;

		public DecodersManager(DecodersFactory factory, ILogSystem logSystem, Func<bool> skipPacket)
		{
			this.factory = factory;
			this.skipPacket = skipPacket;
		}

		public bool IgnoreClientsAX { get; set; }

		public void Process(TClient client)
		{
			if (IgnoreClientsAX || skipPacket())
			{
				client.OutBuffer_Release("DecodersManager.Process");
				return;
			}
			IVideoClient videoClient = client as IVideoClient;
			IDecoder decoder = videoClient?.ServerDecoders != null
				? videoClient.ServerDecoders.GetDecoder(videoClient.SourceNo)
				: factory.CreateDecoder();
			((PassThroughDecoder)decoder).Decode(client);
			DecodedHandler done = packetParser.PacketTypeHelper.IsVideo(client.OutBuffer.PacketType) ? factory.VideoDecoded : factory.SoundDecoded;
			done(decoder, client, false);
		}
	}
}
