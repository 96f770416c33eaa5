using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

	public class AssemblyResolverTests
	{
		/// <summary>A host program whose own folder lacks the control's references, as one that loads the control from the control's folder.</summary>
		[Fact]
		public void ReferencesOfTheControlLoadFromItsFolder()
		{
			string root = Path.Combine(Path.GetTempPath(), "ax_" + Guid.NewGuid().ToString("N"));
			string host = Path.Combine(root, "host"), control = Path.Combine(root, "control");
			Directory.CreateDirectory(host);
			Directory.CreateDirectory(control);
			string tests = typeof(AssemblyResolverTests).Assembly.Location;
			File.Copy(tests, Path.Combine(host, Path.GetFileName(tests)));
			foreach (string name in new[] { "ActiveXControl.dll", "VideoClient.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(control, name));
			AppDomain domain = AppDomain.CreateDomain("host", null, new AppDomainSetup { ApplicationBase = host });
			try
			{
				domain.SetData("control", control);
				domain.DoCallBack(LoadVideoClientThroughTheResolver);
				Assert.Equal(Path.Combine(control, "VideoClient.dll"), domain.GetData("loaded"));
			}
			finally
			{
				AppDomain.Unload(domain);
				Directory.Delete(root, true);
			}
		}

		private static void LoadVideoClientThroughTheResolver()
		{
			Assembly control = Assembly.LoadFile(Path.Combine((string)AppDomain.CurrentDomain.GetData("control"), "ActiveXControl.dll"));
			control.GetType("Domination.AssemblyResolver").GetMethod("addResolveHadler").Invoke(null, null);
			AppDomain.CurrentDomain.SetData("loaded", Assembly.Load(control.GetReferencedAssemblies().Single(a => a.Name == "VideoClient")).Location);
		}
	}
}
