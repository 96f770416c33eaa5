/*
 * Drives the video-client GUI from camera requests through its COM automation object. Live open
 * and close requests go into one of two queues as start or stop items, and those items pick a pane
 * when they execute. Archive opens run directly. GetDestId looks for a pane already showing the
 * camera's input; failing that, GetFreeDestId picks an empty pane or the occupied pane whose
 * camera has the smallest open time. In live mode, per-pane alarm flags keep auto-close requests
 * apart from other requests. Init must supply the automation before any pane lookup, Done tears
 * down, and the client window's placement is saved by CheckConnection and restored on Init.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using BObjLib;
using BObjCnfg;

using BDvrCnfg;

using ControlCenterLib;

namespace DvrIndigoVision
{
	[Guid("A46DC0E0-94E2-4CA5-BEAE-F8D1D92A4016")]
	public class ClassGui : IDvrIndigoVisionGui
	{
		/// <summary>
		/// Win32 ShowWindow command that shows the window without activating it, so the client does
		/// not take focus.
		/// </summary>
		private const int SW_SHOWNA = 8;

		private IAutomation automation;

		/// <summary>
		/// The live layout is reapplied by CheckLayout before every queued live start; the archive
		/// layout is applied only when LayoutArchive is set.
		/// </summary>
		private DvrIndigoVisionGuiLayout layoutLive = DvrIndigoVisionGuiLayout.Layout4x4, layoutArchive = DvrIndigoVisionGuiLayout.Layout2x2;
		/// <summary>
		/// Maps keys "[1]" to "[25]" to bools and is read by position: entry i holds the alarm flag
		/// of pane i+1.
		/// </summary>
		private IBObjDictionary alarmWindows;

		private int windowIdLive = 1, windowIdArchive = 2;
		private int maxWindows = 25;

		private bool stayOnTop = true;

		/// <summary>
		/// Action tags for queue items, made fresh each process run; the queue compares them to
		/// tell a start from a stop for the same camera.
		/// </summary>
		public static Guid guidOpen = Guid.NewGuid(), guidClose = Guid.NewGuid();

		/// <summary>
		/// Created on first use by the properties below, and disposed and set back to null by Done.
		/// </summary>
		private ClassBObjQueue classQueueAutoClose = null, classQueueLive = null;

		/// <summary>
		/// Set by ShowAll; while false, OpenLive ignores requests but CloseLive still queues stops.
		/// </summary>
		private bool visible = true;

		private IDvrIndigoVision dvrIndigoVision;

		public ClassGui(IDvrIndigoVision Dvr)
		{
			dvrIndigoVision = Dvr;
			alarmWindows = new BObjDictionaryClass();
			// Fills all 25 pane flags as non-alarm before the defaults below are set.
			for (int i = 1; i <= maxWindows; i++)
			{
				alarmWindows.Add("[" + i.ToString() + "]", false);
			}
			// Values is zero-based, as IsAlarmWindow shows, so indexes 12 to 15 mark panes 13 to
			// 16 as alarm panes by default.
			alarmWindows.set_Values(12, true);
			alarmWindows.set_Values(13, true);
			alarmWindows.set_Values(14, true);
			alarmWindows.set_Values(15, true);
		}

		/// <summary>
		/// Sends SC_RESTORE so a minimized client window comes back before a camera is shown in it.
		/// </summary>
		private void RestoreClientWindow()
		{
			if (dvrIndigoVision != null)
			{
				ClassBObjWin32.SendMessage(dvrIndigoVision.ControlCenterWindowHwnd, ClassBObjWin32.WM_SYSCOMMAND, ClassBObjWin32.SC_RESTORE, 0);
			}
		}

		private ClassBObjQueue ClassQueueAutoClose
		{
			get
			{
				if (classQueueAutoClose == null)
				{
					classQueueAutoClose = new ClassBObjQueue();
				}

				return classQueueAutoClose;
			}
		}

		private ClassBObjQueue ClassQueueLive
		{
			get
			{
				if (classQueueLive == null)
				{
					classQueueLive = new ClassBObjQueue();
				}

				return classQueueLive;
			}
		}

		public IAutomation Automation
		{
			get
			{
				return automation;
			}
		}

		/// <summary>
		/// Maps each value to the client layout of the same name; any other value, such as an
		/// out-of-range number loaded from settings, falls back to 1x1.
		/// </summary>
		private Layout GetLayout(DvrIndigoVisionGuiLayout Layout)
		{
			switch (Layout)
			{
				case DvrIndigoVisionGuiLayout.Layout2x2: return ControlCenterLib.Layout.Layout2x2;
				case DvrIndigoVisionGuiLayout.Layout3x3: return ControlCenterLib.Layout.Layout3x3;
				case DvrIndigoVisionGuiLayout.Layout4x4: return ControlCenterLib.Layout.Layout4x4;
				case DvrIndigoVisionGuiLayout.Layout5x5: return ControlCenterLib.Layout.Layout5x5;
				case DvrIndigoVisionGuiLayout.Layout3x3HotSpot: return ControlCenterLib.Layout.Layout3x3HotSpot;
				case DvrIndigoVisionGuiLayout.Layout4x4HotSpot: return ControlCenterLib.Layout.Layout4x4HotSpot;
				case DvrIndigoVisionGuiLayout.Layout4x4HotSpotCentre: return ControlCenterLib.Layout.Layout4x4HotSpotCentre;
				case DvrIndigoVisionGuiLayout.Layout5x5HotSpot: return ControlCenterLib.Layout.Layout5x5HotSpot;
				case DvrIndigoVisionGuiLayout.Layout5x5HotSpotCentre: return ControlCenterLib.Layout.Layout5x5HotSpotCentre;
				case DvrIndigoVisionGuiLayout.Layout4x3: return ControlCenterLib.Layout.Layout4x3;
				case DvrIndigoVisionGuiLayout.Layout4x3HotSpot: return ControlCenterLib.Layout.Layout4x3HotSpot;
				case DvrIndigoVisionGuiLayout.Layout4x3HotSpotCentre: return ControlCenterLib.Layout.Layout4x3HotSpotCentre;
				case DvrIndigoVisionGuiLayout.Layout3x2: return ControlCenterLib.Layout.Layout3x2;
				case DvrIndigoVisionGuiLayout.Layout6x4: return ControlCenterLib.Layout.Layout6x4;
				default: return ControlCenterLib.Layout.Layout1x1;
			}
		}

		/// <summary>
		/// Needs Init to have set Automation, because the value is dereferenced without a null
		/// check.
		/// </summary>
		private IVideoWindow GetVideoWindow(bool LiveMode)
		{
			if (LiveMode)
			{
				return Automation.Gui.VideoWindows[WindowIdLive] as IVideoWindow;
			}
			else
			{
				return Automation.Gui.VideoWindows[WindowIdArchive] as IVideoWindow;
			}
		}

		/// <summary>
		/// Returns the camera input shown in pane nDestId; callers treat 0 as an empty pane.
		/// </summary>
		private uint GetCamera(bool LiveMode, uint nDestId)
		{
			if (LiveMode)
			{
				return Automation.Live.CurrentCamera[nDestId];
			}
			else
			{
				return Automation.Playback.CurrentCamera[nDestId];
			}
		}

		/// <summary>
		/// Panes numbered past the 25 flags count as non-alarm. Example: pane 13 reads Values[12],
		/// which is true by default.
		/// </summary>
		private bool IsAlarmWindow (uint nDestId)
		{
			if (nDestId > AlarmWindows.Count)
			{
				return false;
			}
			else
			{
				return (bool)AlarmWindows.Values[(int)(nDestId - 1)];
			}
		}

		/// <summary>
		/// Scans visible panes from 1 upward and returns the first whose input equals the camera's
		/// Input. In live mode the pane's alarm flag must also equal AlarmWindow; in playback any
		/// pane qualifies. Returns 0 for a null camera or no match.
		/// </summary>
		public uint GetDestId(IDvrIndigoVisionCamera Camera, bool LiveMode, bool AlarmWindow)
		{
			if (Camera != null)
			{
				IVideoWindow vw = GetVideoWindow(LiveMode);

				if (vw != null)
				{
					for (uint nDestId = 1; nDestId <= vw.VisiblePanesCount; nDestId++)
					{
						if (((LiveMode && (AlarmWindow == IsAlarmWindow(nDestId))) || (!LiveMode)) && ((int)GetCamera(LiveMode, nDestId) == (Camera as BDvrLib.IBDvrCamera).Input))
						{
							return nDestId;
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// First pass: the lowest empty pane, which in live mode must also match AlarmWindow.
		/// Second pass: the occupied pane whose camera has the smallest TimeOpenLive or
		/// TimeOpenArchive. Example: open times 50, 20, 20 and 70 in panes 1 to 4 give pane 2,
		/// because the strict comparison keeps the lowest pane on a tie. Returns 0 if no camera
		/// resolves.
		/// </summary>
		public uint GetFreeDestId(IDvrIndigoVisionCamera Camera, bool LiveMode, bool AlarmWindow)
		{
			IVideoWindow vw = GetVideoWindow(LiveMode);

			for (uint nDestId = 1; nDestId <= vw.VisiblePanesCount; nDestId++)
			{
				if (GetCamera(LiveMode, nDestId) == 0)
				{
					if ((AlarmWindow == IsAlarmWindow(nDestId)) || (!LiveMode))
					{
						return nDestId;
					}
				}
			}

			// Sentinel, so any real open time is smaller on the first comparison.
			int iTimeOpen = int.MaxValue;
			uint nDestIdFree = 0;
			for (uint nDestId = 1; nDestId <= vw.VisiblePanesCount; nDestId++)
			{
				uint nCameraInput = GetCamera(LiveMode, nDestId);
				if (nCameraInput != 0)
				{
					// Resolves the pane's input to a camera object under the same parent as the
					// requested camera.
					ClassBDvrCameraWindowLess classCamera = new BDvrLib.BDvrUtilsClass().GetBDvrCameraByInput((Camera as BObjLib.IBObj).Parent, (int)nCameraInput, false) as ClassBDvrCameraWindowLess;
					if (classCamera != null)
					{
						if (LiveMode)
						{
							if ((AlarmWindow == IsAlarmWindow(nDestId)) && (iTimeOpen > classCamera.TimeOpenLive))
							{
								iTimeOpen = classCamera.TimeOpenLive;
								nDestIdFree = nDestId;
							}
						}
						else
						{
							if (iTimeOpen > classCamera.TimeOpenArchive)
							{
								iTimeOpen = classCamera.TimeOpenArchive;
								nDestIdFree = nDestId;
							}
						}
					}
				}
			}

			return nDestIdFree;
		}

		/// <summary>
		/// Attaching to the foreground window's input queue lets this thread raise the client
		/// window while another thread owns the foreground. It detaches right after, then shows the
		/// window without activating it.
		/// </summary>
		private void ForceBringWindowToTop()
		{
			uint processId = 0;
			if ((dvrIndigoVision != null) && (dvrIndigoVision.ControlCenterWindowHwnd != IntPtr.Zero))
			{
				uint attachToThread = ClassBObjWin32.GetWindowThreadProcessId(ClassBObjWin32.GetForegroundWindow(), ref processId);
				uint threadId = ClassBObjWin32.GetCurrentThreadId();
				if (attachToThread != threadId)
				{
					ClassBObjWin32.AttachThreadInput(attachToThread, threadId, true);
					ClassBObjWin32.BringWindowToTop(dvrIndigoVision.ControlCenterWindowHwnd);
					ClassBObjWin32.AttachThreadInput(attachToThread, threadId, false);
				}
				else
				{
					ClassBObjWin32.BringWindowToTop(dvrIndigoVision.ControlCenterWindowHwnd);
				}

				ClassBObjWin32.ShowWindow(dvrIndigoVision.ControlCenterWindowHwnd, SW_SHOWNA);
			}
		}

		/// <summary>
		/// Reads the placement saved by CheckConnection. If reading the settings throws, the error
		/// is logged and SetWindowPlacement still runs with whatever fields were filled.
		/// </summary>
		private void LoadWindowPlacement()
		{
			if ((dvrIndigoVision != null) && (dvrIndigoVision.ControlCenterWindowHwnd != IntPtr.Zero))
			{
				ClassBObjWin32.WINDOWPLACEMENT windowPlacement = new ClassBObjWin32.WINDOWPLACEMENT();
				// Win32 requires length to hold the struct size before the placement call.
				windowPlacement.length = System.Runtime.InteropServices.Marshal.SizeOf(windowPlacement);
				try
				{
					windowPlacement.rcNormalPosition = Properties.Settings.Default.Rectangle;
					windowPlacement.showCmd = Properties.Settings.Default.ShowCmd;
					windowPlacement.ptMinPosition = Properties.Settings.Default.MinPosition;
					windowPlacement.ptMaxPosition = Properties.Settings.Default.MaxPosition;
					windowPlacement.flags = Properties.Settings.Default.Flags;
				}
				catch (Exception e)
				{
					IndigoVisionEventLog.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, IndigoVisionEventLog.EventCode.Error);
				}

				ClassBObjWin32.SetWindowPlacement(dvrIndigoVision.ControlCenterWindowHwnd, ref windowPlacement);
			}

			// Runs even without a window handle, because ForceBringWindowToTop does its own check.
			ForceBringWindowToTop();
		}

		/// <summary>
		/// Writes the live layout only when it differs from the current one; errors are logged, not
		/// thrown.
		/// </summary>
		public void CheckLayout()
		{
			if (Automation != null)
			{
				if (Automation.Gui != null)
				{
					try
					{
						if ((Automation.Gui.VideoWindows[windowIdLive] as IVideoWindow).Layout != GetLayout(layoutLive))
						{
							(Automation.Gui.VideoWindows[windowIdLive] as IVideoWindow).Layout = GetLayout(layoutLive);
						}
					}
					catch (Exception e)
					{
						IndigoVisionEventLog.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, IndigoVisionEventLog.EventCode.Error);
					}
				}
			}
		}

		/// <summary>
		/// Must run before any queued item executes, because items do nothing while Automation is
		/// null.
		/// </summary>
		public void Init(IAutomation Automation)
		{
			automation = Automation;

			LoadWindowPlacement();
		}

		/// <summary>
		/// Queue items check Automation for null, so clearing it last turns any late item into a
		/// no-op; the window is also made visible again.
		/// </summary>
		public void Done()
		{
			if (classQueueAutoClose != null)
			{
				classQueueAutoClose.Dispose();
				classQueueAutoClose = null;
			}

			if (classQueueLive != null)
			{
				classQueueLive.Dispose();
				classQueueLive = null;
			}

			ShowAll(true);

			automation = null;
		}

		public int WindowIdLive
		{
			get
			{
				return windowIdLive;
			}
		}

		public int WindowIdArchive
		{
			get
			{
				return windowIdArchive;
			}
		}
		
		/// <summary>
		/// Setting this applies the layout at once through CheckLayout, including during Load.
		/// </summary>
		public DvrIndigoVisionGuiLayout LayoutLive
		{
			get
			{
				return layoutLive;
			}
			set
			{
				layoutLive = value;
				CheckLayout();
			}
		}
		
		public DvrIndigoVisionGuiLayout LayoutArchive
		{
			get
			{
				return layoutArchive;
			}
			set
			{
				layoutArchive = value;
				if (Automation != null)
				{
					if (Automation.Gui != null)
					{
						try
						{
							(Automation.Gui.VideoWindows[windowIdArchive] as IVideoWindow).Layout = GetLayout(value);
						}
						catch (Exception e)
						{
							IndigoVisionEventLog.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, IndigoVisionEventLog.EventCode.Error);
						}
					}
				}
			}
		}

		public IBObjDictionary AlarmWindows
		{
			get
			{
				return alarmWindows;
			}
		}

		/// <summary>
		/// Stores only the live layout and the alarm flags, in memory; they reach disk when
		/// CheckConnection calls Settings.Save. Example: 25 flags give "True,False,...,True," with
		/// a trailing comma.
		/// </summary>
		public void Save()
		{
			Properties.Settings.Default.LayoutLive = (int)LayoutLive;
			string sAlarmWindows = "";
			for (int i = 0; i < alarmWindows.Count; i++)
			{
				sAlarmWindows += alarmWindows.Values[i].ToString();
				sAlarmWindows += ",";
			}
			Properties.Settings.Default.AlarmWindows = sAlarmWindows;
		}

		/// <summary>
		/// Parses the comma list back by position. If it has fewer than 25 entries, or a value is
		/// not a bool, the exception is logged and flags already read stay set.
		/// </summary>
		public void Load()
		{
			string sAlarmWindows = null;

			try
			{
				sAlarmWindows = Properties.Settings.Default.AlarmWindows;
				LayoutLive = (DvrIndigoVisionGuiLayout)Properties.Settings.Default.LayoutLive;

				if (sAlarmWindows != null)
				{
					string[] ArrayWindows = sAlarmWindows.Split(new char[] { ',' });
					for (int i = 0; i < alarmWindows.Count; i++)
					{
						AlarmWindows.Values[i] = System.Convert.ToBoolean(ArrayWindows[i]);
					}
				}
			}
			catch (Exception e)
			{
				IndigoVisionEventLog.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, IndigoVisionEventLog.EventCode.Error);
			}
		}

		/// <summary>
		/// Only queues the request; ClassQueueDataStart.Execute later chooses the pane. AutoClose
		/// picks both the queue and alarm-pane matching.
		/// </summary>
		public void OpenLive(IDvrIndigoVisionCamera Camera, bool AutoClose)
		{
			if (visible)
			{
				RestoreClientWindow();
				if (AutoClose)
				{
					ClassQueueAutoClose.Push(new ClassQueueDataStart(Camera, guidOpen, this, true));
				}
				else
				{
					ClassQueueLive.Push(new ClassQueueDataStart(Camera, guidOpen, this, false));
				}
			}
		}

		/// <summary>
		/// Queues a stop even while hidden, so cameras can still be closed.
		/// </summary>
		public void CloseLive(IDvrIndigoVisionCamera Camera, bool AutoClose)
		{
			if (AutoClose)
			{
				ClassQueueAutoClose.Push(new ClassQueueDataStop(Camera, guidClose, this, true));
			}
			else
			{
				ClassQueueLive.Push(new ClassQueueDataStop(Camera, guidClose, this, false));
			}
		}

		/// <summary>
		/// Runs directly, not queued. It switches to playback, reuses a pane already showing the
		/// input or else a free one, then starts playback at DateTime or only seeks. Alarm flags
		/// play no part in playback.
		/// </summary>
		public void OpenArchive(IDvrIndigoVisionCamera Camera, DateTime DateTime, bool Play)
		{
			RestoreClientWindow();
			if ((automation != null) && (automation.Gui != null) && (Camera != null))
			{
				if (automation.Gui.ApplicationMode != ApplicationMode.ApplicationModePlayback)
				{
					automation.Gui.ApplicationMode = ApplicationMode.ApplicationModePlayback;
				}

				uint nDestId = GetDestId(Camera, false, false);
				if (nDestId == 0)
				{
					nDestId = GetFreeDestId(Camera, false, false);
				}

				if (nDestId>0)
				{
					if (Play)
					{
						automation.Playback.StartCamera(nDestId, (uint)(Camera as BDvrLib.IBDvrCamera).Input, DateTime);
					}
					else
					{
						automation.Playback.GoToTime(nDestId, DateTime);
					}
				}
			}
		}

		public bool StayOnTop
		{
			get
			{
				return stayOnTop;
			}
			// Reapplies the topmost state without moving or resizing; CheckConnection reassigns it
			// to reassert it.
			set
			{
				stayOnTop = value;

				if ((dvrIndigoVision != null) && (dvrIndigoVision.ControlCenterWindowHwnd != IntPtr.Zero))
				{
					ClassBObjWin32.SetWindowPos(dvrIndigoVision.ControlCenterWindowHwnd, stayOnTop ? ClassBObjWin32.HWND_TOPMOST : ClassBObjWin32.HWND_NOTOPMOST, 0, 0, 0, 0, ClassBObjWin32.SWP_NOSIZE | ClassBObjWin32.SWP_NOMOVE);
				}
			}
		}

		public void ShowAll(bool Visible)
		{
			visible = Visible;

			if ((dvrIndigoVision != null) && (dvrIndigoVision.ControlCenterWindowHwnd != IntPtr.Zero))
			{
				ClassBObjWin32.ShowWindow(dvrIndigoVision.ControlCenterWindowHwnd, Visible ? SW_SHOWNA : ClassBObjWin32.SW_HIDE);
			}
		}

		/// <summary>
		/// Walks the live panes only, looks up each shown input under the DVR object and asks that
		/// camera to close its live view.
		/// </summary>
		public void CloseAll()
		{
			IVideoWindow vw = GetVideoWindow(true);

			for (uint nDestId = 1; nDestId <= vw.VisiblePanesCount; nDestId++)
			{
				uint nCameraInput = GetCamera(true, nDestId);
				if (nCameraInput != 0)
				{
					BDvrLib.IBDvrWindowLess classCamera = new BDvrLib.BDvrUtilsClass().GetBDvrCameraByInput(dvrIndigoVision, (int)nCameraInput, false) as BDvrLib.IBDvrWindowLess;
					if (classCamera != null)
					{
						classCamera.CloseLive();
					}
				}
			}
		}

		/// <summary>
		/// Saves the current placement to disk along with anything Save stored, only when
		/// GetWindowPlacement succeeds, then reasserts the topmost state.
		/// </summary>
		public void CheckConnection()
		{
			if ((dvrIndigoVision != null) && (dvrIndigoVision.ControlCenterWindowHwnd != IntPtr.Zero))
			{
				ClassBObjWin32.WINDOWPLACEMENT windowPlacement = new ClassBObjWin32.WINDOWPLACEMENT();
				windowPlacement.length = System.Runtime.InteropServices.Marshal.SizeOf(windowPlacement);
				if (ClassBObjWin32.GetWindowPlacement(dvrIndigoVision.ControlCenterWindowHwnd, ref windowPlacement))
				{
					try
					{
						Properties.Settings.Default.Rectangle = windowPlacement.rcNormalPosition;
						Properties.Settings.Default.ShowCmd = windowPlacement.showCmd;
						Properties.Settings.Default.MinPosition = windowPlacement.ptMinPosition;
						Properties.Settings.Default.MaxPosition = windowPlacement.ptMaxPosition;
						Properties.Settings.Default.Flags = windowPlacement.flags;
						Properties.Settings.Default.Save();
					}
					catch (Exception e)
					{
						IndigoVisionEventLog.WriteEntry(e.Message + "\r\n" + e.StackTrace + "\r\n" + e.InnerException, IndigoVisionEventLog.EventCode.Error);
					}
				}

				StayOnTop = stayOnTop;
			}
		}
	}

	/// <summary>
	/// Queued live start. When executed, it reapplies the live layout, switches to live mode and
	/// starts the camera only if no matching pane already shows it; with no free pane, nothing
	/// happens.
	/// </summary>
	class ClassQueueDataStart : ClassBObjQueueData
	{
		private ClassGui gui;
		private bool autoClose;

		public ClassQueueDataStart(object Obj, System.Guid Action, ClassGui Gui, bool AutoClose)
			: base(Obj, Action)
		{
			gui = Gui;
			autoClose = AutoClose;
		}

		private IDvrIndigoVisionCamera Camera
		{
			get
			{
				return Source as IDvrIndigoVisionCamera;
			}
		}

		public override void Execute()
		{
			if ((gui != null) && (gui.Automation != null) && (Camera != null))
			{
				gui.CheckLayout();

				if (gui.Automation.Gui.ApplicationMode != ApplicationMode.ApplicationModeLive)
				{
					gui.Automation.Gui.ApplicationMode = ApplicationMode.ApplicationModeLive;
				}

				uint nDestId = gui.GetDestId(Camera, true, autoClose);
				if (nDestId == 0)
				{
					nDestId = gui.GetFreeDestId(Camera, true, autoClose);
					if (nDestId > 0)
					{
						gui.Automation.Live.StartCamera(nDestId, (uint)(Camera as BDvrLib.IBDvrCamera).Input);
					}
				}
			}
		}
	}

	/// <summary>
	/// Queued live stop. It stops only the pane whose alarm flag matches autoClose, so a camera
	/// shown only in a pane of the other kind stays open.
	/// </summary>
	class ClassQueueDataStop : ClassBObjQueueData
	{
		private ClassGui gui;
		private bool autoClose;

		public ClassQueueDataStop(object Obj, System.Guid Action, ClassGui Gui, bool AutoClose)
			: base(Obj, Action)
		{
			gui = Gui;
			autoClose = AutoClose;
		}

		private IDvrIndigoVisionCamera Camera
		{
			get
			{
				return Source as IDvrIndigoVisionCamera;
			}
		}

		public override void Execute()
		{
			if ((gui != null) && (gui.Automation != null) && (Camera != null))
			{
				uint nDestId = gui.GetDestId(Camera, true, autoClose);

				if (nDestId > 0)
				{
					gui.Automation.Live.Stop(nDestId);
				}
			}
		}
	}

	class ClassBObjQueue : BObjCnfg.ClassBObjQueue
	{
		public ClassBObjQueue()
			: base(0)
		{
		}

		/// <summary>
		/// Returns true only when no pending item has the same source. If one does and the actions
		/// differ, the new item takes its place in the list; with the same action, the list is left
		/// unchanged.
		/// </summary>
		protected override bool Check(ClassBObjQueueData QueueData)
		{
			foreach (ClassBObjQueueData qd in List)
			{
				if (QueueData.Source.Equals(qd.Source))
				{
					if (QueueData.Action != qd.Action)
					{
						List.Insert(List.IndexOf(qd), QueueData);
						List.Remove(qd);
					}

					// Returns right after changing List, so the foreach never resumes over the
					// modified list.
					return false;
				}
			}

			return true;
		}
	}
}
