/*
 * COM-visible interface for an alarm server entry: IP address, connection flag and DVR state, all
 * settable.
 */
using System;
using System.Runtime.InteropServices;
using BDvrLib;
using BObjLib;

namespace DvrIndigoVision
{
	[Guid("2F31E6BA-93E8-4545-879A-70835A78EE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrIndigoVisionAlarmServer
	{
		string IpAddress { get; set; }
		bool Connected { get; set; }
		BDvrState State { get; set; }
	}
}
