using System;
using System.Runtime.InteropServices;


namespace Domination
{
	[ComVisible(true)]
	[Guid("AB076709-87C4-4D2C-B5E5-DE7A64CA2841")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICell2 : ICell
	{
		/// <summary>
		/// These new redeclarations repeat ICell's members so they also sit in ICell2's own vtable.
		/// </summary>
		new HOST Host { get;}

		/// <summary>
		/// Возвращает видеоисточник.
		/// </summary>
		new int VideoSource {get; }

		/// <summary>
		/// Возвращает аудиоисточник.
		/// </summary>
		new int AudioSource {get;}

		/// <summary>
		/// Определяет, присвоена ли переменной ICell какая либо ячейка в виде.
		/// </summary>
		new bool IsEmpty{get;}

		/// <summary>
		/// Выключает в активном Виде данную ячейку и отключается от камеры, поставляющей видеопоток.
		/// </summary>
		new void clear();

		/// <summary>
		/// Возвращает объект ToolBar панели ячейки.
		/// </summary>
		new ICellToolBar ToolBar	{get;}

		/// <summary>
		/// Getter - проверяет, увеличена ячейка на экране или нет
		/// Setter - переключает состояние ячейки (увеличенная / обычная)
		/// </summary>
		bool Zoomed	{get; set;}

		/// <summary>
		/// Getter - проверяет, сделана данная ячейка активной или нет
		/// Setter - переключает состояние ячейки (активная / неактивная)
		/// </summary>
		bool Selected	{get; set;}
		
		/// <summary>
		/// Getter - проверяет, сделана данная ячейка тревожной или нет
		/// Setter - переключает состояние ячейки (тревожная / обычная)
		/// </summary>
		bool Alarmed	{get; set;}
	}

}
