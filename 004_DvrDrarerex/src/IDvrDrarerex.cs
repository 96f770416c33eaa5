using System;
using System.Runtime.InteropServices;

namespace DvrDrarerex
{
    // Индентификатор интерфейса IDvrDrarerex
    [Guid("6D263ABB-5BFA-4592-BE66-282F0A790461"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvrDrarerex
    {
		//**********************************************************************************/ 
		// Свойства интерфейса IDvrDrarerex
		//**********************************************************************************/ 

        // Идентификатор канала DVR
        long IidkId { get; set; }

		//**********************************************************************************/ 
		// Методы интерфейса IDvrDrarerex
		//**********************************************************************************/ 
		
        // Получить сообщение
        void ReceiveMsg(string Msg);	

		// Закрыть поток Live-Видео
        void CloseLive();

		// Закрыть Alarm-Видео
        void CloseAlarm();

		// Закрыть Archive-Видео
        void CloseArchive();
		
		// Послать реакцию
        bool SendReactToCore(string Reaction);

        // Послать сообщение
        bool SendMsg(string Msg);
	}

	// Индентификатор интерфейса IDvrDrarerexCamera
    [Guid("76B09736-8B15-4766-A6B3-040BE8B71DFA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvrDrarerexCamera
    {
		//**********************************************************************************/ 
		// Свойства интерфейса IDvrDrarerexCamera
		//**********************************************************************************/ 

        // Идентификатор хоста трансляции PTZ
        string PtzControlId { get; set; }

		//**********************************************************************************/ 
		// Методы интерфейса IDvrDrarerexCamera
		//**********************************************************************************/	
		
		// Закрыть Alarm-Видео
        void CloseAlarmVideo();
    }

    // Индентификатор интерфейса IDvrDrarerexList
    [Guid("790D0776-4443-4c8d-90AD-58A1DF692507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDvrDrarerexList
    {
		
		//**********************************************************************************/ 
		// Свойства интерфейса IDvrDrarerexList
		//**********************************************************************************/ 
		
		// Интерфейс обработки сообщений недополученных от клиента
        DvrDrarerexWrpLib.IDvrDrarerexWrp Wrp { get; }

		// Номер монитора куда выводится изображение Live-Видео
		int LiveVideoMonitor { set; get; }

		// Ширина видео окна Live-Видео
		int LiveVideoMonitorWidth { get; set; }

		// Высота видео окна Live-Видео
		int LiveVideoMonitorHeight { get; set; }

		// X- координата Live-Видео на экране
		int LiveVideoX { get; set; }

		// Y- координата Live-Видео на экране
		int LiveVideoY { get; set; }

		// Номер монитора куда выводится изображение Archive-Видео
		int ArchiveVideoMonitor { set; get; }

		// Ширина видео окна Archive-Видео
		int ArchiveVideoMonitorWidth { get; set; }

		// Высота видео окна Archive-Видео
		int ArchiveVideoMonitorHeight { get; set; }

		// X- координата Archive-Видео на экране
		int ArchiveVideoX { get; set; }

		// Y- координата Archive-Видео на экране
		int ArchiveVideoY { get; set; }

		// Номер монитора куда выводится изображение Alarm-Видео
		int AlarmVideoMonitor { set; get; }

		// Ширина видео окна Alarm-Видео
		int AlarmVideoMonitorWidth { get; set; }

		// Высота видео окна Alarm-Видео
		int AlarmVideoMonitorHeight { get; set; }

		// X- координата Alarm-Видео на экране
		int AlarmVideoX { get; set; }

		// Y- координата Alarm-Видео на экране
		int AlarmVideoY { get; set; }

		// Путь к клиентской часте
		string ClientPath { get; }

		// Полное имя программы, которая запускается
		string FullClientName { get; }
		
		// Запустить клиент
		bool StartClient(out bool Started);
		
		// Автомтический запуск клиента
		bool AutoStartClientEnabled { get; set; }

		//**********************************************************************************/ 
		// Методы интерфейса IDvrDrarerexList
		//**********************************************************************************/ 
		
		// Закрыть поток Live-Видео
        void CloseLive();

		// Закрыть Alarm-Видео
        void CloseAlarm();

		// Закрыть Archive-Видео
        void CloseArchive();
	}
}
