/*
 * A COM dual interface for the embedded control. start and relogin take a login and password, and
 * read-only properties hand out the view, server, log, playback, PTZ, image and toolbar objects
 * along with the other sub-objects.
 */
using System;
using System.Runtime.InteropServices;

namespace Domination
{
	[ComVisible(true),InterfaceType(ComInterfaceType.InterfaceIsDual),Guid("2E13D8F0-7C95-4e9c-9F91-E01DE2876762")]
	public interface IDominationControl
	{
		void start(string login,string password);
		void stop();
		void setOEMmode();
        void onMove();

		IViewManager ViewManager { get;}
		ILogControl LogControl { get;}
		IServersManager ServersManager { get;}
		IPlayController PlayController { get;}
        IObjectInspector ObjectInspector { get;}
        IToolBar ToolBar { get;}
        IMiscUtils MiscUtils { get;} 
        IProject Project { get; }
        void relogin(string login, string password);
        IImageDispatcher ImageDispatcher { get; }
        IPTZCommandDispatcher PTZCommandDispatcher { get; }
	}
}
