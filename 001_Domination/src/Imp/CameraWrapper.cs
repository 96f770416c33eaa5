using System;
using ВидеоКлиент.Imp;
using vi;

namespace Domination.Imp
{
	/// <summary>
	///  Предоставляет доступ к отдельной камере на сервере
	/// </summary>
	public class CameraWrapper : ICamera
	{
		/// <summary>
		/// Read-only view over one camera. Every property is read live from the wrapped object and
		/// nothing is cached.
		/// </summary>
		private Видеовход камера;

		/// <summary>
		/// Подключает (и создаёт, если надо) одну камеру
		/// </summary>
		/// <param name="камера">упаковываемый объект</param>
		public CameraWrapper(Видеовход камера)
		{
			this.камера = камера;
		}

		#region ICamera Members

		string ICamera.Name
		{
			get { return камера.Название; }
		}

		int ICamera.Index
		{
			get { return камера.ПорядковыйНомер; }
		}

		bool ICamera.Enabled
		{
			// Enabled is true only for the On state; every other state reads as false.
			get { return камера.Состояние == global::ВидеоКлиент.utils.ВклВыклType.Вкл; }
		}

		bool ICamera.CanConnect
		{
			get { return камера.МожемПодключиться; }
		}

		bool ICamera.CanModify
		{
			get { return камера.МожемНастраивать; }
		}

		bool ICamera.CanPlay
		{
			get { return камера.МожемВоспроизводить; }
		}

		bool ICamera.CanTurn
		{
			get { return камера.МожемУправлять; }
		}

		#endregion
	}
}
