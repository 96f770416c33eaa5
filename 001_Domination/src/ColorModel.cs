using System;
using System.Runtime.InteropServices;

namespace Domination
{

/// <summary>
/// Перечисление, задающее цветовую модель формата декодированного видеокадра.
/// </summary>

	[Guid("D612E2F0-FC00-40a7-8B4D-3EB6286FC36B")]
	[ComVisible(true)]
	public enum ColorModel
	{
		/// <summary>
		/// Numeric values are part of the COM contract; changing or reusing one breaks existing
		/// hosts.
		/// </summary>
		RGB = 0,
		YUV_H2V2 = 1,
		YUV_H2V1 = 2,
		GRAYSCALE = 3,
		IYUV = 4
	}
}
