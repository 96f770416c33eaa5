using System;
using System.Runtime.InteropServices;


namespace Domination
{
	
	/// <summary>
	/// Dual interface: members are reachable both by vtable and by IDispatch, so member order and
	/// GUID must not change for existing clients.
	/// </summary>
	[ComVisible(true)]
	[Guid("4ECEFC48-AEE1-48e8-9E2E-4272A64FAB3C")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICell
	{
		/// <summary>
		/// Возвращает имя регистратора, с которого идет видеопоток.
		/// </summary>
		HOST Host { get;}

		/// <summary>
		/// Возвращает видеоисточник.
		/// </summary>
		int VideoSource {get;}

		/// <summary>
		/// Возвращает аудиоисточник.
		/// </summary>
		int AudioSource {get;}

		/// <summary>
		/// Определяет, присвоена ли переменной ICell какая либо ячейка в виде.
		/// </summary>
		bool IsEmpty{get;}

		/// <summary>
		/// Выключает в активном Виде данную ячейку и отключается от камеры, поставляющей видеопоток.
		/// </summary>
		void clear();

		/// <summary>
		/// Возвращает объект ToolBar панели ячейки.
		/// </summary>
		ICellToolBar ToolBar	{get;}
	}
}
