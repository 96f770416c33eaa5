/*
 * Bridges a COM component's message notifications to managed handlers: each added handler gets its
 * own sink advised on the component's connection point, and removing it unadvises that sink. The
 * connection point is looked up on the first add and released after the last removal, so a later
 * add repeats the lookup, all under a lock on this instance.
 */
namespace DvrDrarerexWrpLib
{
    internal sealed partial class _IDvrDrarerexWrp_EventProvider : _IDvrDrarerexWrp_Event, System.IDisposable
    {
        private System.WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// One sink per subscription, each holding its Advise cookie; null before the first add and
        /// after the last removal.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the event interface identified by the GUID below and
        /// starts an empty sink list.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            System.Guid guid = typeof(_IDvrDrarerexWrp).GUID;

            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out connectionPoint);

            m_ConnectionPoint = connectionPoint;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public void add_OnMsg(_IDvrDrarerexWrp_OnMsgEventHandler handler)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();

                _IDvrDrarerexWrp_SinkHelper eventSinkHelper = new _IDvrDrarerexWrp_SinkHelper();
                int cookie = 0;
                // The cookie identifies this subscription and is stored on the sink so removal can
                // pass it to Unadvise.
                m_ConnectionPoint.Advise(eventSinkHelper, out cookie);

                eventSinkHelper.m_dwCookie = cookie;
                eventSinkHelper.m_OnMsgDelegate = handler;

                m_aEventSinkHelpers.Add(eventSinkHelper);
            }
        }

        public void remove_OnMsg(_IDvrDrarerexWrp_OnMsgEventHandler handler)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int eventCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < eventCount; index++)
                    {
                        _IDvrDrarerexWrp_SinkHelper eventSinkHelper = (_IDvrDrarerexWrp_SinkHelper)m_aEventSinkHelpers[index];
                        // Only the first matching sink is removed, so a handler added twice needs
                        // two removals.
                        if (eventSinkHelper.m_OnMsgDelegate != null && eventSinkHelper.m_OnMsgDelegate.Equals(handler))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(eventSinkHelper.m_dwCookie);
                            // eventCount was read before RemoveAt, so 1 means the list is now
                            // empty.
                            if (eventCount == 1)
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }

        public _IDvrDrarerexWrp_EventProvider(object objSource)
        {
            // The cast throws at construction if the source is not a connection point container.
            m_wkConnectionPointContainer = new System.WeakReference((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)objSource, false);
        }

        public void Dispose()
        {
            Finalize();
            System.GC.SuppressFinalize(this);
        }

    }
}
