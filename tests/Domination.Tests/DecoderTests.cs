using System;
using System.Threading.Tasks;
using Domination;
using Xunit;

namespace Domination.Tests
{
	public class DecoderTests
	{
		private static VideoDataInfo Packet(byte[] data, int size, VideoDataType type = VideoDataType.stdJpeg)
			=> new VideoDataInfo { camHost = new HOST { ip = "10.0.0.7", port = 8000 }, camIndex = 3, data = data, dataSize = size, dataTypeCode = type };

		[Fact]
		public void DecodedVideoFrameIsReportedWithItsCameraAndPixels()
		{
			using (var decoder = new Decoder())
			{
				ImageInfo2? got = null;
				decoder.ImageDecoded2 += (ref ImageInfo2 info) => got = info;

				decoder.Decode(Packet(new byte[] { 1, 2, 3, 4, 9 }, 4));

				Assert.True(got.HasValue);
				Assert.Equal("10.0.0.7", got.Value.camHost.ip);
				Assert.Equal(8000, got.Value.camHost.port);
				Assert.Equal(3, got.Value.camIndex);
				Assert.Equal(new byte[] { 1, 2, 3, 4 }, got.Value.data);
				Assert.Equal(ColorModel.GRAYSCALE, got.Value.colorModel);
			}
		}

		[Fact]
		public void AudioPacketRaisesNoImage()
		{
			using (var decoder = new Decoder())
			{
				int images = 0;
				decoder.ImageDecoded += (ref ImageInfo info) => images++;

				decoder.Decode(Packet(new byte[] { 1, 2 }, 2, (VideoDataType)99));
				decoder.Decode(Packet(new byte[] { 1, 2 }, 2));

				Assert.Equal(1, images);
			}
		}

		[Fact]
		public void SizeLargerThanDataIsRejected()
		{
			using (var decoder = new Decoder())
				Assert.Throws<ArgumentOutOfRangeException>(() => decoder.Decode(Packet(new byte[2], 3)));
		}

		[Fact]
		public void OversizedPacketFreesTheCameraBufferForTheNextOne()
		{
			using (var decoder = new Decoder())
			{
				int images = 0;
				decoder.ImageDecoded += (ref ImageInfo info) => images++;
				var big = new byte[Buffers.TBuffer.DefaultSize + 1];

				Assert.Throws<ArgumentOutOfRangeException>(() => decoder.Decode(Packet(big, big.Length)));
				Assert.True(Task.Run(() => decoder.Decode(Packet(new byte[] { 5 }, 1))).Wait(TimeSpan.FromSeconds(10)));
				Assert.Equal(1, images);
			}
		}

		[Fact]
		public void DestroyedDecoderLetsTheCameraStartAgain()
		{
			using (var decoder = new Decoder())
			{
				int images = 0;
				decoder.ImageDecoded += (ref ImageInfo info) => images++;
				var packet = Packet(new byte[] { 1 }, 1);

				decoder.Decode(packet);
				decoder.DestroyDecoder(packet.camHost, packet.camIndex);
				decoder.DestroyDecoders(packet.camHost);
				decoder.Decode(packet);

				Assert.Equal(2, images);
			}
		}
	}
}
