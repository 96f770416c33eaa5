/*
 * Defines the COM contracts for the monitoring viewer and for the list object that exposes it
 * together with the form control, the credentials and a camera lookup. The viewer receives the
 * same FormDominationControl type in Init. It then opens live or archive video for
 * IDvrDominationCamera objects, keeps alarm windows in a dictionary, and switches grid layout and
 * panel visibility.
 */
using System;
using System.Runtime.InteropServices;
using BDvrLib;
using BObjLib;
using Domination;

namespace DvrDomination
{
    #region IDvrDominationGui interface
    /// <summary>
    /// DvrDominationGui interface.
    /// </summary>
	[Guid("BBE610F8-841E-47F1-90C9-1AE19871C84C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrDominationGui
	{
		#region Operations

		/// <summary>
		/// Initializes Gui.
		/// </summary>
		void Init( FormDominationControl FormDominationControl );

		/// <summary>
		/// Unitializes Gui.
		/// </summary>
		void Done();

		#endregion

		#region Propeties

		/// <summary>
		/// Uses the grid sizes from DvrDominationGuiLayout, so only the five square layouts can be
		/// set.
		/// </summary>
		DvrDominationGuiLayout LayoutMain
		{
			get;
			set;
		}

		#endregion

        #region Operations

		/// <summary>
		/// Repeated regions do not group vtable slots; every member keeps its slot in the order it
		/// appears in the text.
		/// </summary>
		void Save();

		void Load();

		void ShowAll( bool Visible );

		bool StayOnTop
        {
			get;
			set;
		}

		int AutoCloseTime
		{
			get;
			set;
		}

		void CloseAll();

		#endregion

		#region Operations

		void OpenLive( IDvrDominationCamera Camera, bool AlarmWindow );

		void CloseLive( IDvrDominationCamera Camera );

		void OpenArchive( IDvrDominationCamera Camera, DateTime DateTime );

		IBObjDictionary AlarmWindows
		{
			get;
		}

		#endregion

		#region Propeties

		bool ToolBarVisible
		{
			get;
			set;
		}
		
		bool ObjectInspectorVisible
		{
			get;
			set;
		}

		bool EventLogVisible
		{
			get;
			set;
		}

		bool AutoHideEnabled
		{
			get;
			set;
		}

		#endregion
	}
    #endregion

    #region IDvrDominationList interface
    /// <summary>
    /// IDvrDominatonList interface.
    /// </summary>
	[Guid("B448EBA8-7A57-4ffd-AD8D-2736D8577AA5")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDvrDominationList
	{
		#region Properties

		FormDominationControl FormDominationControl
		{
			get;
		}

		DominationControl DominationControl
		{
			get;
		}

		IDvrDominationGui Gui
		{
			get;
		}

		string UserName
		{
			get;
			set;
		}

		string Password
		{
			get;
			set;
		}

		#endregion

		#region Operations

		void Reconnect();

		/// <summary>
		/// Returns the IBDvrCamera type, not IDvrDominationCamera, for a given HOST and video
		/// source number.
		/// </summary>
		IBDvrCamera GetCamera(HOST Host, int VideoSource);

		#endregion
    }
    #endregion
}
