/*
 * Callback signature for a device state report, with a timestamp and two flags.
 */
namespace Domination
{
    public delegate void VersEventHandler(HOST host, int sourceIndex, int deviceAddr,
                                long timeStamp, int state, bool isDuty, bool isFire);
}
