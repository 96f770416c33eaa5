/*
 * Callback signature for one server log entry, with host, login, address, time and type.
 */
namespace Domination
{
    public delegate void ServerLogEventHandler(HOST host, string login, string userIP, 
                long timeStamp, EventType eventType, string message);
}
