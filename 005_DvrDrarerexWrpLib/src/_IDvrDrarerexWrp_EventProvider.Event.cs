/*
 * Finishes the event provider. The explicit OnMsg accessors forward subscriptions to add_OnMsg and
 * remove_OnMsg, and Finalize, under a lock on the provider, unadvises every sink helper and
 * releases the connection point.
 */
namespace DvrDrarerexWrpLib
{
    internal sealed partial class _IDvrDrarerexWrp_EventProvider
    {
        event _IDvrDrarerexWrp_OnMsgEventHandler _IDvrDrarerexWrp_Event.OnMsg
        {
            add { add_OnMsg(value); }
            remove { remove_OnMsg(value); }
        }

        /// <summary>
        /// Unadvises every sink still connected and releases the connection point; Dispose calls it.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                // A null connection point means nothing is advised or teardown already ran, so
                // repeated calls return at once.
                if (m_ConnectionPoint == null)
                    return;
                try
                {
                    foreach (_IDvrDrarerexWrp_SinkHelper eventSinkHelper in m_aEventSinkHelpers)
                        m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                }
                catch (System.Exception)
                {
                }
                // Cleared even when unadvising threw, so a later call returns early.
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
