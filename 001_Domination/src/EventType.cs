using System;
using System.Runtime.InteropServices;

namespace Domination
{
	[Guid("7A585603-685B-45d7-95E3-CF8EB682A8C0"),ComVisible(true)]
	public enum EventType
	{
		/// <summary>
		/// None is -1, so it stays apart from every real severity, all of which are 0 or above.
		/// </summary>
		None = -1,
		/// <summary>
		/// Неважное
		/// </summary>
		Unimportant = 0,				
		/// <summary>
		/// Вход на камере
		/// </summary>
		CamAlarm = 1,
		/// <summary>
		/// Информационное сообщение
		/// </summary>
		Information = 2,				
		/// <summary>
		/// Ошибка пользователя
		/// </summary>
		UserError = 3,
		/// <summary>
		/// Ошибка системы
		/// </summary>
		SystemError = 4,			
		/// <summary>
		/// Вход системы
		/// </summary>
		SystemAlarm = 5,
		/// <summary>
		/// Фатальная ошибка
		/// </summary>
		FatalError = 6
	}
}
