using System;
using System.Runtime.InteropServices;

namespace Domination
{
	
	[ComVisible(true)]
	[GuidAttribute("1F946D07-7AC3-44d8-863C-FAE4FFAEF506")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICellToolBar
	{
		/// <summary>
		/// Getter - возвращает hWnd панели инструментов ячейки.
		/// </summary>
		IntPtr Handle {get;}

		/// <summary>
		/// Getter - проверяет, прозрачна ли панель ячейки или нет
		/// Setter - выставляет панель в прозрачный / непрозрачный режим
		/// </summary>
		bool Transparent {get; set;}
		
        /// <summary>
        /// Handles are native window and region handles; the implementation marshals each call to
        /// the toolbar's UI thread.
        /// </summary>
        void addClippingForControl(IntPtr hControl);

        void addClippingRegion(IntPtr region);

        void removeClippingForControl(IntPtr hControl);
	
		void removeClippingRegion(IntPtr region);
	
	}
}
