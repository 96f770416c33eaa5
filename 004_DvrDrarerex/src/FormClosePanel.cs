/*
 * Keeps one floating panel whose buttons pass close requests for live, alarm, archive or all video
 * windows to a shared list object, and writes any exception to the event log instead of letting it
 * escape. Init must run first: it stores the list and creates the panel once, and the panel shows
 * itself at its saved position. Done closes the panel, and the FormClosed handler then clears the
 * static instance so a later Init builds a new one. Every move saves the location to user
 * settings, and a 300 ms timer keeps reasserting the topmost state.
 */
using System;
using System.Windows.Forms;
using BDvrLib;
using BObjCnfg;
using DvrDrarerex.Properties;

namespace DvrDrarerex
{
    public partial class FormClosePanel : Form
    {
        private static FormClosePanel value;
        private static IDvrDrarerexList dvrDrarerexList;

        #region Public members
        public static FormClosePanel Value
        {
            get { return value; }
        }

        /// <summary>
        /// The list is replaced on every call, even when the panel already exists, so an existing
        /// panel's buttons use the newest list.
        /// </summary>
        public static void Init(IDvrDrarerexList DvrDrarerexList)
        {
            dvrDrarerexList = DvrDrarerexList;
            if (value == null)
            {
                value = new FormClosePanel();
            }
        }

        /// <summary>
        /// Does nothing when no panel exists. The instance is reset to null by the FormClosed
        /// handler, not here.
        /// </summary>
        public static void Done()
        {
            if (value != null)
            {
                value.Close();
            }
        }
        #endregion

        #region Event handlers
        private void FormCloseMonitor_FormClosed(object sender, FormClosedEventArgs e)
        {
            value = null;
        }

        private void buttonCloseLive_Click(object sender, EventArgs e)
        {
            try
            {
                dvrDrarerexList.CloseLive();
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void buttonCloseArchive_Click(object sender, EventArgs e)
        {
            try
            {
                dvrDrarerexList.CloseArchive();
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void buttonCloseAlarm_Click(object sender, EventArgs e)
        {
            try
            {
                dvrDrarerexList.CloseAlarm();
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void buttonCloseAll_Click(object sender, EventArgs e)
        {
            // If the list does not implement IBDvrListWindowLess, the as-cast yields null, and the
            // resulting exception is logged like any other.
            try
            {
                (dvrDrarerexList as BDvrLib.IBDvrListWindowLess).CloseAll();
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        #endregion

        private void FormCloseMonitor_Move(object sender, EventArgs e)
        {
            try
            {
                // Move is already wired when the constructor applies the saved position, so this
                // also runs then and rewrites the same value.
                Settings.Default.FormCloseMonitorPos = Location;
                Settings.Default.Save();
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        public FormClosePanel()
        {
            InitializeComponent();
            // This is applied after InitializeComponent so the saved position overrides the
            // designer default. StartPosition is Manual, so the form keeps it when shown.
            Location = Settings.Default.FormCloseMonitorPos;
            Show();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // This checks the static instance rather than this form, so once FormClosed has
                // cleared it, the tick does nothing.
                if (value != null)
                {
                    // HWND_TOPMOST; SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE
                    ClassBObjWin32.SetWindowPos(Value.Handle, ClassBObjWin32.HWND_TOPMOST, 0, 0, 0, 0, 0x13);
                }
            }
            catch (Exception E)
            {
                DrarerexEventLog.WriteEntry(E.Message + "\r\n" + E.StackTrace + "\r\n" + E.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
