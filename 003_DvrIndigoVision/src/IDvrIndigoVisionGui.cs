/*
 * Declares the COM contract for a viewer that opens live and playback windows for cameras, keeps
 * separate live and archive layouts plus alarm windows, and can save, load, show or close them.
 */
using System;
using System.Runtime.InteropServices;
using ControlCenterLib;
using BDvrLib;
using BDvrCnfg;
using BObjLib;
using BObjCnfg;
using ivbind2Lib;

namespace DvrIndigoVision {
	/// <summary>
	/// COM clients bind by this GUID and IUnknown layout, so changing either or reordering members
	/// breaks them.
	/// </summary>
	[Guid("BBE610F8-841E-47F1-90C9-1AE19871C84C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrIndigoVisionGui {
		void Init(IAutomation Automation);
		void Done();
		int WindowIdLive { get;}
		//LIVE

		int WindowIdArchive { get;}
		//PLAYBACK

		DvrIndigoVisionGuiLayout LayoutLive { get; set; }
		DvrIndigoVisionGuiLayout LayoutArchive { get; set; }

		IBObjDictionary AlarmWindows { get;}

		void Save();
		void Load();

		void OpenLive(IDvrIndigoVisionCamera Camera, bool AlarmWindow);
		void CloseLive(IDvrIndigoVisionCamera Camera, bool AlarmWindow);
		void OpenArchive(IDvrIndigoVisionCamera Camera, DateTime DateTime, bool Play);

		bool StayOnTop { get; set; }
		void ShowAll(bool Visible);
		void CloseAll();
		void CheckConnection();
	}
}
