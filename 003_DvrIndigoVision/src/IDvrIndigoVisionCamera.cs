/*
 * Declares the COM contract for a camera, set up from a logical number and IP address, with preset
 * timing and queue settings.
 */
using System;
using System.Runtime.InteropServices;
using ControlCenterLib;
using BDeviceLib;
using BDvrLib;

namespace DvrIndigoVision {
	[Guid("260EEDF4-31B7-42c5-8AEC-91832B703741")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrIndigoVisionCamera {
		void Init(int LogicalNumber, string IpAddress);
		void Done();
		string IpAddress { get;}
		//the IP address of the Camera

		int PresetDelay { get; set; }
		int PresetQueueSize { get; set; }
	}
}
