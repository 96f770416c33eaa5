/*
 * COM-visible interface of the DVR object: automation, GUI wrapper, client path, alarm servers,
 * camera lookup by IP, and the client window handle ClassGui uses for Win32 calls.
 */
using System;
using System.Runtime.InteropServices;
using BObjCnfg;
using ControlCenterLib;
using BDvrLib;

namespace DvrIndigoVision
{
	[Guid("1AF99C94-20EC-4b64-9899-4DE2182AE93E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrIndigoVision
	{
		IAutomation Automation { get; }

		IDvrIndigoVisionGui Gui { get; }

		String ClientPath { get; }

        BObjLib.IBObjUnknownList AvailableAlarmServers { get; }

		void UpdateAvailableAlarmServers();
		ControlCenterLib.ICamera GetCamera(string IpAddress);
		bool UpdateAvailableCamerasComplite { get; }

		IntPtr ControlCenterWindowHwnd { get; }
	}
}
