using System;
using System.Runtime.InteropServices;

namespace Domination
{
	/// <summary>
	/// Read-only from COM: all members are getters describing what the current user may do with the
	/// camera.
	/// </summary>
	[ComVisible(true),InterfaceType(ComInterfaceType.InterfaceIsDual),Guid("E55A45B4-750A-4d16-8617-DFB641F46E1A")]
	public interface ICamera
	{
		/// <summary>
		/// имя камеры 
		/// </summary>
		string Name
		{
			get;
		}

		/// <summary>
		/// номер камеры на регистраторе 
		/// </summary>
		int	Index
		{
			get;
		}

		/// <summary>
		/// true если к камере есть доступ 
		/// </summary>
		bool Enabled
		{
			get;
		}

		/// <summary>
		/// разрешен ли выбор этой камеры 
		/// </summary>
		bool CanConnect
		{
			get;
		}

		/// <summary>
		/// разрешено ли изменять разрешение на построение изображения данной камеры 
		/// </summary>
		bool CanModify
		{
			get;
		}

		/// <summary>
		/// разрешено ли воспроизведение видеоарихва камеры 
		/// </summary>
		bool CanPlay
		{
			get;
		}

		/// <summary>
		/// разрешен ли поворот изображения на 180 градусов 
		/// </summary>
		bool CanTurn
		{
			get;
		}
	}
}
