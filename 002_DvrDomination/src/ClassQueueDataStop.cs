/*
 * Runs a queued archive-opening request. It makes sure the camera's DVR connects, opens the
 * archive view on the control form and waits for the player; it then sets the list's archive time
 * and starts playback.
 */
using System;
using System.Threading;

using BObjCnfg;
using BObjLib;
using BDvrLib;

namespace DvrDomination
{

    /// <summary>
    /// Queued request that opens a camera's archive and starts playback at a given time. Source
    /// must be an IDvrDominationCamera whose grandparent is the list; the archive is the list's.
    /// </summary>
    internal class ClassQueueDataStop : ClassBObjQueueData
    {
        private ClassGui gui;
        private DateTime dateTime;
        public ClassQueueDataStop(object Obj, ClassGui Gui, DateTime DateTime) :
            base(Obj, Guid.Empty)
        {
            gui = Gui;
            dateTime = DateTime;
        }
        private IDvrDominationCamera Camera
        {
            get { return Source as IDvrDominationCamera; }
        }
        private IBDvrArchive Archive
        {
            get { return DvrList as IBDvrArchive; }
        }
        private IBDvr Dvr
        {
            get
            {
                return (Source as IBObj).Parent as IBDvr;
            }
        }
        private IDvrDominationList DvrList
        {
            get { return ((Source as IBObj).Parent as IBObj).Parent as IDvrDominationList; }
        }
        /// <summary>
        /// Sets Connected when not already set, which TimerTick treats as a request to connect. It
        /// then polls up to 100 times at 100 ms, about 10 seconds, for state PROC.
        /// </summary>
        private bool WaitForDvrConnected()
        {
            if (!Dvr.Connected)
            {
                Dvr.Connected = true;
            }
            for (int i = 0, c = 100; i < c; i++)
            {
                if (Dvr.State == BDvrState.BDvrState_PROC)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
        /// <summary>
        /// Polls the flag that ClassDvrList.DaysListRecieved sets, with the same limit of about 10
        /// seconds.
        /// </summary>
        private bool WaitForDvrPlayerConnected()
        {
            for (int i = 0, c = 100; i < c; i++)
            {
                if ((Dvr as IDvrDomination).PlayerConnected)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
        public override void Execute()
        {
            if (WaitForDvrConnected())
            {
                gui.formDominationControl.OpenArchive(Camera);
                if (WaitForDvrPlayerConnected())
                {
                    // The time is set before PLAY so the player starts at the requested moment; if
                    // either wait times out, nothing further happens.
                    Archive.DateTime = dateTime;
                    Archive.Mode = BDvrLib.BDvrArchiveMode.BDvrArchiveMode_PLAY;
                }
            }
        }
    }
}
