// Stand-in for the video client program (its Codecs namespace): only what 001_Domination calls.
// Plain pixel copies and BT.601 conversions; no codec is reimplemented.
using System;

namespace Codecs
{
	public enum J_COLOR_SPACE
	{
		CS_BGRA,
		YCbCr422,
		YCbCrI420,
		YCbCrH2V1,
		G8
	}

	public static class TJpeg
	{
		/// <summary>Copies <paramref name="height"/> rows of <paramref name="width"/> bytes between pitched buffers.</summary>
		public static unsafe void j_copy(void* dest, void* src, int width, int height, int destPitch, int srcPitch, int step)
		{
			for (int row = 0; row < height; row++)
				Buffer.MemoryCopy((byte*)src + (long)row * srcPitch, (byte*)dest + (long)row * destPitch, width, width);
		}
	}

	public static class YUV2ColorConverter
	{
		public static unsafe void RGBToGrayscale(IntPtr src, int width, int height, int srcPitch, IntPtr dst, int dstPitch)
		{
			for (int y = 0; y < height; y++)
			{
				byte* s = (byte*)src + (long)y * srcPitch, d = (byte*)dst + (long)y * dstPitch;
				for (int x = 0; x < width; x++, s += 4)
					d[x] = (byte)((s[2] * 77 + s[1] * 150 + s[0] * 29) >> 8);
			}
		}

		public static unsafe void ConvertGrayscale(IntPtr src, int width, int height, int srcPitch, IntPtr dst, int dstPitch)
		{
			for (int y = 0; y < height; y++)
			{
				byte* s = (byte*)src + (long)y * srcPitch, d = (byte*)dst + (long)y * dstPitch;
				for (int x = 0; x < width; x++, d += 4)
				{
					d[0] = d[1] = d[2] = s[x];
					d[3] = 255;
				}
			}
		}

		/// <summary>Planar Y, Cb, Cr with chroma halved in both directions.</summary>
		public static void ConvertH2V2(IntPtr src, int width, int height, int chromaHeight, int srcPitch, IntPtr dst, int dstPitch, int step)
			=> Planar(src, width, height, srcPitch, 2, dst, dstPitch);

		/// <summary>Planar Y, U, V with chroma halved in both directions.</summary>
		public static void ConvertIYUV(IntPtr src, int width, int height, int srcPitch, IntPtr dst, int dstPitch, int step)
			=> Planar(src, width, height, srcPitch, 2, dst, dstPitch);

		/// <summary>Planar Y, Cb, Cr with chroma halved horizontally only.</summary>
		public static void ConvertH2V1(IntPtr src, int width, int height, int srcPitch, IntPtr dst, int dstPitch)
			=> Planar(src, width, height, srcPitch, 1, dst, dstPitch);

		private static unsafe void Planar(IntPtr src, int width, int height, int pitch, int vDiv, IntPtr dst, int dstPitch)
		{
			byte* yPlane = (byte*)src;
			int cPitch = pitch / 2, cRows = height / vDiv;
			byte* uPlane = yPlane + (long)pitch * height;
			byte* vPlane = uPlane + (long)cPitch * cRows;
			for (int y = 0; y < height; y++)
			{
				byte* d = (byte*)dst + (long)y * dstPitch;
				for (int x = 0; x < width; x++, d += 4)
				{
					int c = yPlane[(long)y * pitch + x] - 16;
					long ci = (long)(y / vDiv) * cPitch + x / 2;
					int u = uPlane[ci] - 128, v = vPlane[ci] - 128;
					d[2] = Clamp((298 * c + 409 * v + 128) >> 8);
					d[1] = Clamp((298 * c - 100 * u - 208 * v + 128) >> 8);
					d[0] = Clamp((298 * c + 516 * u + 128) >> 8);
					d[3] = 255;
				}
			}
		}

		private static byte Clamp(int value) => (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
	}
}
