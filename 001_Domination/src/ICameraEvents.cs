using System;
using System.Runtime.InteropServices;

namespace Domination
{
	/// <summary>
	/// Интерфейс передачи событий видеовхода
	/// </summary>
	[ComVisible(true),Guid("35013434-8E6C-4571-BCF0-AC456A12AD01")]
	public interface ICameraEvents
	{
		/// <summary>
		/// Метод передачи тревог от регистратора
		/// </summary>
		/// <param name="camHost"> имя регистратора, сгенерировавшего тревогу</param>
		/// <param name="camIndex">номер видеовхода на регистраторе, сгенерировавшем тревогу</param>
		/// <param name="camEvent">события тревоги</param>
		void CamAlarm(HOST camHost, int camIndex, CameraEvent camEvent);
	}
}
