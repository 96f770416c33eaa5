using System;
using System.Runtime.InteropServices;

namespace Domination
{
	/// <summary>
	/// Тип тревоги.
	/// </summary>
	[Guid("09445716-EAF6-49af-9C2E-0E0C43678B74"),ComVisible(true)]
	public enum CameraEvent
	{
		/// <summary>
		/// Событие-тревога. Интерпретация происходит в контрольном приложении.
		/// </summary>
		Alarm = 0,

		/// <summary>
		/// Пропал сигнал.
		/// </summary>
		SignalLost = 1,

		/// <summary>
		/// Сигнал появился.
		/// </summary>
		SignalRestore = 2
	}
}
