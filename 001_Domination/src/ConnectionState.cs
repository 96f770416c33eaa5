using System;
using System.Runtime.InteropServices;

namespace Domination
{

/// <summary>
/// Перечисление, задающее состояние подключения к регистратору.
/// </summary>

	[Guid("DC7A9697-078F-4f98-8379-58D9D1339D26"),ComVisible(true)]
	public enum ConnectionState
	{
		/// <summary>
		///Ожидание ответа от сервера.
		/// </summary>
		Connecting = 0,

		/// <summary>
		/// Получен ответ OK от сервера.Подключение выполнено.
		/// </summary>
		Connected = 1,

		/// <summary>
		/// Сервер отказал в подключении. Отключаемся.
		/// </summary>
		Disconnected = 2
	}
}
