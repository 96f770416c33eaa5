/*
 * Grid layouts for the live and archive video windows, mapped one to one onto client layouts by
 * ClassGui.
 */
using BObjCnfg;
using BDvrLib;
using ControlCenterLib;
using BObjLib;

namespace DvrIndigoVision
{
	public enum DvrIndigoVisionGuiLayout
	{
		Layout1x1,
		Layout2x2,
		Layout3x3,
		Layout4x4,
		Layout5x5,
		Layout3x3HotSpot,
		Layout4x4HotSpot,
		Layout4x4HotSpotCentre,
		Layout5x5HotSpot,
		Layout5x5HotSpotCentre,
		Layout4x3,
		Layout4x3HotSpot,
		Layout4x3HotSpotCentre,
		Layout3x2,
		Layout6x4
	}
}
