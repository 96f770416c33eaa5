/*
 * Holds the window state of the Domination control form and applies it to that form once Init
 * attaches one. Every setter stores its value in a field first, so settings loaded before the form
 * exists are pushed to it in Init. Layout, panel visibility and the per-window alarm flags are
 * saved to and loaded from application settings. Archive openings are queued as ClassQueueDataStop
 * requests. The closed and visible flags decide whether ShowAll and OpenLive touch the form.
 */
using System;
using System.Windows.Forms;

using BObjLib;
using BObjCnfg;
using Domination;

namespace DvrDomination
{
    [System.Runtime.InteropServices.Guid("A46DC0E0-94E2-4CA5-BEAE-F8D1D92A4016")]
    public class ClassGui : IDvrDominationGui
    {
        /// <summary>
        /// The defaults are a 4x4 layout, stay on top, auto-close 3, auto-hide on, visible, and
        /// closed until a live or archive view is opened. The alarm dictionary gets 25 keys, [1] to
        /// [25], all false. Values is indexed from 0, as Save and Load also use it.
        /// </summary>
        public ClassGui(IDvrDominationList DominationList)
        {
            layoutMain = DvrDominationGuiLayout.Layout4x4;
            stayOnTop = true;
            autoCloseTime = 3;
            maxWindows = 25;
            autiHideEnabled = true;
            visible = true;
            closed = true;
            dominationList = DominationList;
            alarmWindows = new BObjDictionaryClass();
            for (int i = 1, c = maxWindows; i <= c; i++)
            {
                alarmWindows.Add("[" + i.ToString() + "]", false);
            }
            // show the windows just for 12-15 by default
            alarmWindows.Values[12] = true;
            alarmWindows.Values[13] = true;
            alarmWindows.Values[14] = true;
            alarmWindows.Values[15] = true;
        }
        /// <summary>
        /// Created on first use; Done disposes it and clears the field, so a later OpenArchive
        /// would create a new one.
        /// </summary>
        private ClassBObjQueue ClassQueueOpenArchive
        {
            get
            {
                if (classQueueOpenArchive == null)
                {
                    classQueueOpenArchive = new ClassBObjQueue(0);
                }
                return classQueueOpenArchive;
            }
        }
        /// <summary>
        /// Marks the GUI closed when the user or CloseAll closes the form, so ShowAll stops
        /// changing its visibility until a view is opened again.
        /// </summary>
        private void formDominationControl_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            closed = true;
        }
        /// <summary>
        /// Attaches the form and replays the stored values through the property setters, which now
        /// reach the form; stay-on-top is applied to TopMost directly.
        /// </summary>
        void IDvrDominationGui.Init(FormDominationControl FormDominationControl)
        {
            this.formDominationControl = FormDominationControl;
            this.formDominationControl.TopMost = stayOnTop;
            formDominationControl.FormClosing += new FormClosingEventHandler(formDominationControl_FormClosing);
            LayoutMain = layoutMain;
            ToolBarVisible = this.toolBarVisible;
            ObjectInspectorVisible = this.objectInspectorVisible;
            EventLogVisible = this.eventLogVisible;
        }
        /// <summary>
        /// Disposes the archive queue and closes the form, then detaches the closing handler with
        /// an equal delegate before dropping the references.
        /// </summary>
        void IDvrDominationGui.Done()
        {
            if (classQueueOpenArchive != null)
            {
                classQueueOpenArchive.Dispose();
                classQueueOpenArchive = null;
            }
            CloseAll();
            dominationList = null;
            if (formDominationControl != null)
            {
                formDominationControl.FormClosing -= new FormClosingEventHandler(formDominationControl_FormClosing);
                formDominationControl = null;
            }
        }
        public DvrDominationGuiLayout LayoutMain
        {
            get
            {
                return layoutMain;
            }
            set
            {
                layoutMain = value;
                if (formDominationControl != null)
                {
                    formDominationControl.GuiLayout = value;
                }
            }
        }
        /// <summary>
        /// Joins the alarm flags as True or False, each followed by a comma, so 25 flags give 25
        /// values and a trailing comma. StayOnTop and AutoCloseTime are not written here;
        /// ClassDvrList.ObjSave saves them.
        /// </summary>
        void IDvrDominationGui.Save()
        {
            string windows = "";
            for (int i = 0; i < alarmWindows.Count; i++)
            {
                windows += alarmWindows.Values[i].ToString();
                windows += ",";
            }
            try
            {
                Properties.Settings.Default.LayoutMain = (int)LayoutMain;
                Properties.Settings.Default.ToolBarVisible = ToolBarVisible;
                Properties.Settings.Default.ObjectInspectorVisible = ObjectInspectorVisible;
                Properties.Settings.Default.EventLogVisible = EventLogVisible;
                Properties.Settings.Default.AutoHideEnabled = AutoHideEnabled;
                Properties.Settings.Default.AlarmWindows = windows;
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
        }
        /// <summary>
        /// Reads the layout, panel and auto-hide settings through the setters; if reading fails,
        /// the error is logged and the alarm flags keep their current values.
        /// </summary>
        void IDvrDominationGui.Load()
        {
            string windows = null;
            try
            {
                LayoutMain = (DvrDominationGuiLayout)Properties.Settings.Default.LayoutMain;
                ToolBarVisible = Properties.Settings.Default.ToolBarVisible;
                ObjectInspectorVisible = Properties.Settings.Default.ObjectInspectorVisible;
                EventLogVisible = Properties.Settings.Default.EventLogVisible;
                AutoHideEnabled = Properties.Settings.Default.AutoHideEnabled;
                windows = Properties.Settings.Default.AlarmWindows;
            }
            catch (Exception ex)
            {
                DominationEventLog.WriteEntry(ex.Message + "\r\n" + ex.StackTrace + "\r\n" +
                    ex.InnerException, System.Diagnostics.EventLogEntryType.Error);
            }
            // An empty or missing string keeps the constructor defaults. Because of the trailing
            // comma, a saved string splits into one more part than there are flags; only the first
            // Count parts are converted.
            if (!string.IsNullOrEmpty(windows))
            {
                string[] boolValuesStr = windows.Split(',');
                for (int i = 0, c = alarmWindows.Count; i < c; i++)
                {
                    AlarmWindows.Values[i] = Convert.ToBoolean(boolValuesStr[i]);
                }
            }
        }
        /// <summary>
        /// Stores the requested visibility for later OpenLive calls, but changes nothing while
        /// closed. Otherwise the form follows Visible, except in live mode with auto-hide on, where
        /// it follows only when at least one cell is visible.
        /// </summary>
        void IDvrDominationGui.ShowAll(bool Visible)
        {
            visible = Visible;
            if (!closed)
            {
                if (formDominationControl != null)
                {
                    if (!(formDominationControl.LiveMode && autiHideEnabled))
                    {
                        formDominationControl.Visible = Visible;
                    }
                    else if (autiHideEnabled && formDominationControl.VisibleCells > 0)
                    {
                        formDominationControl.Visible = Visible;
                    }
                }
            }
        }
        bool IDvrDominationGui.StayOnTop
        {
            get
            {
                return stayOnTop;
            }
            set
            {
                stayOnTop = value;
                if (formDominationControl != null)
                {
                    formDominationControl.TopMost = value;
                }
            }
        }
        /// <summary>
        /// Only stored here; ClassDvrList copies the value to and from application settings.
        /// </summary>
        public int AutoCloseTime
        {
            get
            {
                return autoCloseTime;
            }
            set
            {
                autoCloseTime = value;
            }
        }
        /// <summary>
        /// Marks the GUI closed before closing the form, and keeps the form reference.
        /// </summary>
        public void CloseAll()
        {
            closed = true;
            if (formDominationControl != null)
            {
                formDominationControl.Close();
            }
        }
        /// <summary>
        /// Opening a live view clears closed even when hidden; the view reaches the form only when
        /// visible and a form is attached.
        /// </summary>
        public void OpenLive(IDvrDominationCamera Camera, bool AutoClose)
        {
            closed = false;
            if (visible)
            {
                if (formDominationControl != null)
                {
                    formDominationControl.OpenLive(Camera, AutoClose);
                }
            }
        }
        public void CloseLive(IDvrDominationCamera Camera)
        {
            if (formDominationControl != null)
            {
                formDominationControl.CloseLive(Camera);
            }
        }
        /// <summary>
        /// Queues the request; ClassQueueDataStop.Execute later waits for the DVR and its player
        /// before opening the archive at DateTime.
        /// </summary>
        public void OpenArchive(IDvrDominationCamera Camera, DateTime DateTime)
        {
            closed = false;
            ClassQueueOpenArchive.Push(new ClassQueueDataStop(Camera, this, DateTime));
        }
        public BObjLib.IBObjDictionary AlarmWindows
        {
            get
            {
                return alarmWindows;
            }
        }
        public bool ToolBarVisible
        {
            get
            {
                return toolBarVisible;
            }
            set
            {
                toolBarVisible = value;
                if (formDominationControl != null)
                {
                    formDominationControl.ToolBarVisible = value;
                }
            }
        }
        public bool ObjectInspectorVisible
        {
            get
            {
                return objectInspectorVisible;
            }
            set
            {
                objectInspectorVisible = value;
                if (formDominationControl != null)
                {
                    formDominationControl.ObjectInspectorVisible = value;
                }
            }
        }
        public bool EventLogVisible
        {
            get
            {
                return eventLogVisible;
            }
            set
            {
                eventLogVisible = value;
                if (formDominationControl != null)
                {
                    formDominationControl.EventLogVisible = value;
                }
            }
        }
        /// <summary>
        /// Returns null when no form is attached.
        /// </summary>
        public ICell GetCell(IDvrDominationCamera Camera)
        {
            return formDominationControl != null? formDominationControl.GetCell(Camera): null;
        }
        public bool AutoHideEnabled
        {
            get
            {
                return autiHideEnabled;
            }
            set
            {
                autiHideEnabled = value;
            }
        }
        private IDvrDominationList dominationList;
        /// <summary>
        /// Public so that ClassQueueDataStop can call OpenArchive on the form directly.
        /// </summary>
        public FormDominationControl formDominationControl;
        private DvrDominationGuiLayout layoutMain;
        private IBObjDictionary alarmWindows;
        private bool stayOnTop;
        private int autoCloseTime;
        private bool toolBarVisible;
        private bool objectInspectorVisible;
        private bool eventLogVisible;
        private int maxWindows;
        private bool autiHideEnabled;
        private bool visible;
        /// <summary>
        /// True until OpenLive or OpenArchive runs, and true again after CloseAll or after the form
        /// closes.
        /// </summary>
        private bool closed;
        private ClassBObjQueue classQueueOpenArchive;
    }
}
