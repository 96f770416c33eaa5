/*
 * Declares delegate signatures for camera-added, camera alarm, day-list, day-record-list, Adam,
 * contacts and client-log notifications. All except the camera-added one start with the HOST the
 * event concerns.
 */
namespace Domination
{
	public delegate void CamAddedHandler(IView view, ICell cell);

	public delegate void CamAlarmHandler(HOST camHost, int camIndex, CameraEvent camEvent);

	public delegate void DayRecordsListRecievedHandler(HOST host, long[] dayRecordsList);

	public delegate void DaysListRecievedHandler(HOST host, long[] daysList);

	public delegate void AdamEventHandler(HOST host, int sourceIndex, int deviceAddr, long timeStamp,
		bool state, bool isOut);

	public delegate void ContactsEventHandler(HOST host, int sourceIndex, long timeStamp,
		bool state);

	public delegate void ClientLogEventHandler(HOST host, int index, ObjectType type, 
		long timeStamp, EventType eventType , string message);
}
