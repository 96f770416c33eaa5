using System;
using System.Runtime.InteropServices;

namespace Domination
{
	#region ErrorCodes

	/// <summary>
	/// Summary description for ErrorCodes.
	/// </summary>
	[Guid("137D6443-302D-49e4-9EC3-B80B5A996B49"),ComVisible(true)]
	public enum ErrorCodes
	{
		/// <summary>
		/// Операция выполнена успешно 
		/// </summary>
		Success = 0,

		/// <summary>
		/// неверный формат имени регистратора ( где-то есть исключение)
		/// </summary>
		InvalidHost = 1,

		/// <summary>
		/// недопустимый номер видеовхода 
		/// </summary>
		InvalidSourceNo = 2,

		/// <summary>
		/// недопустимое значение параметра 
		/// </summary>
		InvalidValue = 3,

		/// <summary>
		/// отсутствует подключение к регистратору для данного видеовхода 
		/// </summary>
		ServerDisconnect = 4,

		/// <summary>
		/// Не поддерживается данной версией сервера
		/// </summary>
		InvalidServerVersion = 13,

		/// <summary>
		/// Client lib Error Codes
		/// </summary>
		InvalidCommand = 6,
		/// <summary>
		/// Values are not contiguous: 5 and 7 to 12 are unused here, and hosts compare these
		/// numbers directly.
		/// </summary>
		SecurityError = 17
	}
	#endregion ErrorCodes

}
