using System;
using Domination;
using Xunit;

namespace Domination.Tests
{
	[Collection("forms")]
	public class RuleTests
	{
		[Fact]
		public void BufferSizeFollowsTheColourModel()
		{
			using (var shown = new ShownControl())
			{
				var dispatcher = (IImageDispatcher5)shown.Control.ImageDispatcher;
				Assert.Equal(307200, dispatcher.CalcBufferSize(ColorModel.RGB, 480, 640));
				Assert.Equal(460800, dispatcher.CalcBufferSize(ColorModel.IYUV, 480, 640));
				Assert.Equal(614400, dispatcher.CalcBufferSize(ColorModel.YUV_H2V1, 480, 640));
			}
		}

		[Fact]
		public unsafe void GrayscaleCopiesTheLumaRowsAndUnsupportedTargetsFail()
		{
			using (var shown = new ShownControl())
			{
				var dispatcher = (IImageDispatcher5)shown.Control.ImageDispatcher;
				byte[] source = { 1, 2, 9, 3, 4, 9 };
				var dest = new byte[4];
				fixed (byte* s = source)
				fixed (byte* d = dest)
				{
					Assert.True(dispatcher.ConvertToColorModel(ColorModel.IYUV, s, 2, 2, 3, ColorModel.GRAYSCALE, d, 2));
					Assert.False(dispatcher.ConvertToColorModel(ColorModel.RGB, s, 2, 2, 3, ColorModel.IYUV, d, 2));
				}
				Assert.Equal(new byte[] { 1, 2, 3, 4 }, dest);
			}
		}

		[Fact]
		public void ColourSpacesMapBothWays()
		{
			foreach (ColorModel model in Enum.GetValues(typeof(ColorModel)))
				Assert.Equal(model, MiscUtils.ColorSpace2ColorModel(MiscUtils.ColorModel2ColorSpace(model)));
		}

		[Fact]
		public void TimesBeforeFileTimeEpochAreZero()
		{
			Assert.Equal(0, MiscUtils.toFileTimeUtc(new DateTime(1600, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
			Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc(), MiscUtils.toFileTimeUtc(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
		}

		[Fact]
		public void HostShowsStoragesWithoutPort()
		{
			Assert.Equal("10.0.0.5:8000", new HOST { ip = "10.0.0.5", port = 8000 }.ToString());
			Assert.Equal("/var/records", new HOST { ip = "/var/records", port = 8000 }.ToString());
		}
	}
}
