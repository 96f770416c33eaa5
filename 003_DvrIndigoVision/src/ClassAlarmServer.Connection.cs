using System;
using ivbind2Lib;
using BDvrLib;

namespace DvrIndigoVision
{
    /// <summary>
    /// Connection to the alarm server through the shared binding: the handlers are attached to it while
    /// this server is connected, and detector notifications are asked for this server's address.
    /// </summary>
    public partial class ClassAlarmServer
    {
        private bool subscribed;

        /// <summary>
        /// Creates the shared binding on first use. The state becomes Connected when the server grants
        /// detector notifications and Failed otherwise, so the worker tries again on its next pass.
        /// </summary>
        private void Connect()
        {
            if (ivBind == null)
            {
                ivBind = new IvBind2Class();
            }
            if (!subscribed)
            {
                ivBind.OnDetectorUpdate += new _IvBind2Events_OnDetectorUpdateEventHandler(ivBind_OnDetectorUpdate);
                ivBind.OnDetectorServerDisconnect += new _IvBind2Events_OnDetectorServerDisconnectEventHandler(ivBind_OnDetectorServerDisconnect);
                ivBind.OnDetectorRequestCancel += new _IvBind2Events_OnDetectorRequestCancelEventHandler(ivBind_OnDetectorRequestCancel);
                subscribed = true;
            }
            if (!receiveDetectorNotifications)
            {
                receiveDetectorNotifications = ivBind.RequestDetectorNotifications(ipAddress);
            }
            State = receiveDetectorNotifications ? BDvrState.Connected : BDvrState.Failed;
        }

        /// <summary>
        /// Cancels the notifications and detaches the handlers; with FireEvent the state becomes
        /// Disabled, otherwise it keeps the value already set.
        /// </summary>
        private void Disconnect(bool FireEvent)
        {
            if (ivBind != null)
            {
                if (receiveDetectorNotifications)
                {
                    ivBind.CancelDetectorNotifications(ipAddress);
                }
                if (subscribed)
                {
                    ivBind.OnDetectorUpdate -= new _IvBind2Events_OnDetectorUpdateEventHandler(ivBind_OnDetectorUpdate);
                    ivBind.OnDetectorServerDisconnect -= new _IvBind2Events_OnDetectorServerDisconnectEventHandler(ivBind_OnDetectorServerDisconnect);
                    ivBind.OnDetectorRequestCancel -= new _IvBind2Events_OnDetectorRequestCancelEventHandler(ivBind_OnDetectorRequestCancel);
                    subscribed = false;
                }
            }
            receiveDetectorNotifications = false;
            if (FireEvent)
            {
                State = BDvrState.Disabled;
            }
        }
    }
}
