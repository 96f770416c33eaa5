using ВидеоКлиент.Imp;

namespace Domination
{
	internal partial class DominationControlInternal
	{
		/// <summary>
		/// Passes every change the server dispatcher reports on to ServerStateChanged, with the
		/// server's state and the dispatcher's action code.
		/// </summary>
		private void ДиспетчерСерверов_ИзменилосьСостояниеСервера(IНеподключённыйСервер сервер, СостоянияСерверов состояние, int действие)
		{
			if (ServerStateChanged != null)
				ServerStateChanged(создатьСостояниеСервера(сервер, состояние), (ServerAction)действие);
		}
	}
}
