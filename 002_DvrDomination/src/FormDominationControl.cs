/*
 * Hosts a camera picture grid inside a window and routes live and recorded video requests from a
 * device list into its cells. OpenLive and OpenArchive switch the grid mode, bring the window
 * back, and then reuse the camera's cell or take a free or least recently opened one. CheckLayout
 * rebuilds the grid only when its size or live/recorded mode changes. While live mode is on, a
 * timer counts the occupied cells and can hide the window when none are left. Closing the window
 * only hides it. The window's position, size and maximized state are saved to the user settings
 * and restored at startup.
 */
namespace DvrDomination
{
    using BDvrLib;
    using Domination;
    using DvrDomination.Properties;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using ViewType = Domination.ViewType;

    public class FormDominationControl : Form
    {
        private IContainer components;
        private IDvrDominationList dominationList;
        private Domination.DominationControl dominationControl;
        /// <summary>
        /// Cached on the first read of CurrentView and returned on every later read.
        /// </summary>
        private Domination.IView currentView;
        private DvrDominationGuiLayout guiLayout;
        /// <summary>
        /// Count of occupied cells from the last timer tick. It is reset to zero whenever LiveMode
        /// is set.
        /// </summary>
        private int visibleCells;
        /// <summary>
        /// The three visibility flags keep the value that was last requested even when the grid
        /// control failed to start, so the getters still return it.
        /// </summary>
        private bool toolBarVisible = true;
        private bool objectInspectorVisible = true;
        private bool eventLogVisible = true;
        /// <summary>
        /// Thread that built the form. OpenLive, CloseLive and OpenArchive compare against it to
        /// decide whether they can touch the form directly or must marshal the call.
        /// </summary>
        private Thread startupThread;
        private System.Windows.Forms.Timer timerLive;
        public FormDominationControl(IDvrDominationList DominationList)
        {
            this.dominationList = DominationList;
            this.startupThread = Thread.CurrentThread;
            this.InitializeComponent();
            this.Icon = Resources.Domination;
            this.Text = ClassCatInfo.DvrName;
            // Forces the window handle to exist so that BeginInvoke from Relogin and CloseLive
            // works before the form is first shown.
            this.CreateHandle();
            this.TopMost = this.dominationList.Gui.StayOnTop;
            try
            {
                // Saved bounds are used only when a saved location or size exists and the location
                // lies within the virtual screen extents. For example, (1200, 50) on a 1920x1080
                // virtual screen passes, while (-5, 10) falls back to the default size.
                if ((!Settings.Default.MainLocation.IsEmpty || !Settings.Default.MainSize.IsEmpty) && ((((Settings.Default.MainLocation.X >= 0) && (Settings.Default.MainLocation.Y >= 0)) && (Settings.Default.MainLocation.X <= SystemInformation.VirtualScreen.Width)) && (Settings.Default.MainLocation.Y <= SystemInformation.VirtualScreen.Height)))
                {
                    base.Bounds = new Rectangle(Settings.Default.MainLocation, Settings.Default.MainSize);
                }
                else
                {
                    Size size = new Size(800, 600);
                    // Centres the default 800x600 window on the primary screen. On a 1920x1080
                    // screen this gives ((1920-800)/2, (1080-600)/2) = (560, 240).
                    Point location = new Point((Screen.PrimaryScreen.Bounds.Width - size.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - size.Height) / 2);
                    base.Bounds = new Rectangle(location, size);
                    this.MinimumSize = new Size(400, 300);
                }
                if (Settings.Default.MainMaximized)
                {
                    base.WindowState = FormWindowState.Maximized;
                }
            }
            catch (Exception exception)
            {
                DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
            }
            try
            {
                this.dominationControl = new Domination.DominationControl();
                this.dominationControl.Parent = this;
                this.dominationControl.Dock = DockStyle.Fill;
                // Starts the control with the list's credentials, then drops every server it knows
                // and turns off server search and automatic login, so cameras enter only through
                // the calls below.
                this.dominationControl.start(DominationList.UserName, DominationList.Password);
                this.dominationControl.ServersManager.removeAllServers();
                this.dominationControl.ServersManager.AutoSearch = false;
                this.dominationControl.AutoLogin = false;
            }
            catch (Exception exception)
            {
                DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
                // On a startup failure the control is detached and nulled, and every member that
                // checks dominationControl for null then does nothing.
                if (this.dominationControl != null)
                {
                    this.dominationControl.Parent = null;
                    this.dominationControl = null;
                }
            }
        }

        /// <summary>
        /// Stops the grid control before disposing it. A failure is logged and does not stop the
        /// form from being disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.dominationControl != null)
                {
                    this.dominationControl.stop();
                    this.dominationControl.Dispose();
                    this.dominationControl = null;
                }
            }
            catch (Exception exception)
            {
                DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
            }
            base.Dispose();
        }

        public void Relogin(string login, string password)
        {
            // Queues the relogin on the form's UI thread and returns at once, so this can be
            // called from any thread.
            base.BeginInvoke(new ReloginInvoker(this.ReloginDeligate), new object[] { login, password });
        }

        private void ReloginDeligate(string login, string password)
        {
            if (this.dominationControl != null)
            {
                this.dominationControl.relogin(login, password);
            }
        }

        private void RestoreWindowState()
        {
            // Switching TopMost off and back on pushes the window to the top of the z-order again.
            if (base.TopMost)
            {
                base.TopMost = false;
                base.TopMost = true;
            }
            if (base.WindowState == FormWindowState.Minimized)
            {
                try
                {
                    // Restores from minimized to the state recorded at the last close: maximized
                    // or normal.
                    base.WindowState = Settings.Default.MainMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
                }
                catch (Exception exception)
                {
                    DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
                }
            }
            if (!base.Visible)
            {
                base.Show();
            }
            else
            {
                base.BringToFront();
            }
            // Makes sure the grid matches the current layout and live/recorded mode before a
            // camera is placed in it.
            this.CheckLayout();
        }

        public bool ToolBarVisible
        {
            get
            {
                return this.toolBarVisible;
            }
            set
            {
                this.toolBarVisible = value;
                if (this.dominationControl != null)
                {
                    this.dominationControl.ToolBar.Visible = value;
                }
            }
        }

        public bool ObjectInspectorVisible
        {
            get
            {
                return this.objectInspectorVisible;
            }
            set
            {
                this.objectInspectorVisible = value;
                if (this.dominationControl != null)
                {
                    this.dominationControl.ObjectInspector.Visible = value;
                }
            }
        }

        public bool EventLogVisible
        {
            get
            {
                return this.eventLogVisible;
            }
            set
            {
                this.eventLogVisible = value;
                if (this.dominationControl != null)
                {
                    if (value)
                    {
                        this.dominationControl.LogControl.show();
                    }
                    else
                    {
                        this.dominationControl.LogControl.hide();
                        // KeepInvisible is set only on hiding. Showing the log does not clear it
                        // here.
                        this.dominationControl.LogControl.KeepInvisible = true;
                    }
                }
            }
        }

        public DvrDominationGuiLayout GuiLayout
        {
            get
            {
                return this.guiLayout;
            }
            set
            {
                this.guiLayout = value;
                this.CheckLayout();
            }
        }

        public int VisibleCells
        {
            get
            {
                return this.visibleCells;
            }
        }

        public Domination.DominationControl DominationControl
        {
            get
            {
                return this.dominationControl;
            }
        }

        public Domination.IView CurrentView
        {
            get
            {
                if (this.currentView == null)
                {
                    this.currentView = (this.DominationControl).CurrentView;
                }
                return this.currentView;
            }
        }

        /// <summary>
        /// Tells whether any occupied cell showing this camera's input is flagged as an alarm cell.
        /// Only the video source is compared, not the host. Camera inputs count from 1 and cell
        /// video sources from 0, so input 3 matches VideoSource 2.
        /// </summary>
        public bool IsAlarmWindow(object Obj)
        {
            if ((this.DominationControl) != null)
            {
                int input = ((IBDvrCamera)Obj).Input;
                IEnumerator enumerator = (this.CurrentView).Cells;
                int nDestId = 0;
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    ICell2 current = enumerator.Current as ICell2;
                    if ((!current.IsEmpty && (current.VideoSource == (input - 1))) && this.IsAlarmWindow(nDestId))
                    {
                        return true;
                    }
                    // nDestId counts cells in enumeration order and is the index into the
                    // alarm-window settings.
                    nDestId++;
                }
            }
            return false;
        }

        public ICell2 GetCell(IDvrDominationCamera Camera)
        {
            // Looks up the cell already showing this camera on its host. The result is null when
            // none is found, the cell is not an ICell2 or the grid control failed to start.
            if ((this.DominationControl) == null)
            {
                return null;
            }
            return ((this.CurrentView).findCam((Camera).Host, (Camera as IBDvrCamera).Input - 1) as ICell2);
        }

        /// <summary>
        /// Live mode is the same thing as the auto-hide timer running, so turning it off stops the
        /// occupied-cell counting.
        /// </summary>
        public bool LiveMode
        {
            get
            {
                return this.timerLive.Enabled;
            }
            set
            {
                this.timerLive.Enabled = value;
                this.visibleCells = 0;
            }
        }

        /// <summary>
        /// Clears every cell of the current view. It is used when the window is closed and hidden.
        /// </summary>
        private void Clear()
        {
            if ((this.DominationControl) != null)
            {
                IEnumerator enumerator = (this.CurrentView).Cells;
                while (enumerator.MoveNext())
                {
                    (enumerator.Current as ICell).clear();
                }
            }
        }

        /// <summary>
        /// Returns the first zoomed cell in enumeration order, or null.
        /// </summary>
        private ICell2 GetZoomedCell()
        {
            if ((this.DominationControl) != null)
            {
                IEnumerator enumerator = (this.CurrentView).Cells;
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    ICell2 current = enumerator.Current as ICell2;
                    if ((current != null) && current.Zoomed)
                    {
                        return current;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Picks a cell for a new camera. The first empty cell whose alarm flag equals AlarmWindow
        /// is returned at once. Otherwise the occupied cell whose camera was opened earliest wins.
        /// In live mode only cells with a matching alarm flag count, and in recorded mode all cells
        /// count. Returns null when nothing qualifies.
        /// </summary>
        private ICell2 GetFreeCell(IDvrDominationCamera Camera, bool liveMode, bool AlarmWindow)
        {
            if ((this.DominationControl) != null)
            {
                ICell2 cell = null;
                // Starts at int.MaxValue so any real time wins. The strict comparisons keep the
                // earlier cell on ties: live times 500, 200, 200 select the second cell.
                int minTime = int.MaxValue;
                IEnumerator enumerator = (this.CurrentView).Cells;
                int nDestId = 0;
                enumerator.Reset();
                while (enumerator.MoveNext())
                {
                    IDvrDominationCamera camera;
                    ICell2 current = enumerator.Current as ICell2;
                    if (current.IsEmpty && (AlarmWindow == this.IsAlarmWindow(nDestId)))
                    {
                        return current;
                    }
                    if (current.VideoSource >= 0)
                    {
                        camera = this.dominationList.GetCamera(current.Host, current.VideoSource) as IDvrDominationCamera;
                        if (camera != null)
                        {
                            if (liveMode)
                            {
                                if ((AlarmWindow == this.IsAlarmWindow(nDestId)) && (camera.TimeOpenLive < minTime))
                                {
                                    minTime = camera.TimeOpenLive;
                                    cell = current;
                                }
                            }
                            else if (minTime > camera.TimeOpenArchive)
                            {
                                minTime = camera.TimeOpenArchive;
                                cell = current;
                            }
                        }
                    }
                    nDestId++;
                }
                return cell;
            }
            return null;
        }

        private bool IsAlarmWindow(int nDestId)
        {
            // Reads the per-cell alarm flag from the GUI settings by cell index. Indexes outside
            // the settings give false.
            if (((nDestId < 0) || (nDestId >= this.dominationList.Gui.AlarmWindows.Count)) || !((bool)this.dominationList.Gui.AlarmWindows.get_Values(nDestId)))
            {
                return false;
            }
            return true;
        }

        private void CheckLayout()
        {
            if ((this.DominationControl) != null)
            {
                int rows;
                int columns;
                // Maps the layout setting to a square grid. Any other value gives a single 1x1
                // cell.
                switch (this.GuiLayout)
                {
                    case DvrDominationGuiLayout.Layout2x2:
                        columns = rows = 2;
                        break;

                    case DvrDominationGuiLayout.Layout3x3:
                        columns = rows = 3;
                        break;

                    case DvrDominationGuiLayout.Layout4x4:
                        columns = rows = 4;
                        break;

                    case DvrDominationGuiLayout.Layout5x5:
                        columns = rows = 5;
                        break;

                    default:
                        columns = rows = 1;
                        break;
                }
                ViewType description = (this.CurrentView).Description;
                // The virtual view is reopened only when mode, rows or columns differ, so repeated
                // calls leave the open cameras in place.
                if ((description.RealTime != this.LiveMode) || (description.VideoPanelConfiguration.Rows != rows) || (description.VideoPanelConfiguration.Columns != columns))
                {
                    ViewType desc = new ViewType {
                        MaxLoad = 80,
                        Name = "",
                        RealTime = this.LiveMode,
                        VideoPanelConfiguration = { Class = PanelClass._table, Rows = rows, Columns = columns }
                    };
                    (this.dominationControl.ViewManager).openVirtualView(desc);
                }
                (this.DominationControl).ObjectInspector.Visible = this.LiveMode ? this.objectInspectorVisible : true;
            }
        }

        public void OpenLive(IDvrDominationCamera Camera, bool AutoClose)
        {
            // Shown from another thread the form hangs the windowing layer, so the call runs on the
            // form's own thread and returns when it is done there.
            if (this.startupThread != Thread.CurrentThread)
            {
                base.Invoke(new invokerOpenLive(this.OpenLive), new object[] { Camera, AutoClose });
                return;
            }
            // Setting live mode starts the auto-hide timer before the window is brought back.
            this.LiveMode = true;
            this.RestoreWindowState();
            ICell2 cell = this.GetCell(Camera);
            if (cell == null)
            {
                // AutoClose is passed as the alarm-cell flag, so auto-closing pictures go only
                // into cells configured as alarm cells.
                cell = this.GetFreeCell(Camera, true, AutoClose);
                if ((cell != null) && ((this.DominationControl) != null))
                {
                    // addCam takes the cell by ref as ICell, so the ICell2 is copied into a
                    // variable of that exact type.
                    ICell cellRef = cell;
                    (this.CurrentView).addCam((Camera).Host, (Camera as IBDvrCamera).Input - 1, ref cellRef);
                }
            }
            if (cell != null)
            {
                // For auto-closing pictures any zoomed cell is unzoomed so the whole grid, with
                // the alarmed cell, is visible. Other pictures are simply selected.
                if (AutoClose)
                {
                    ICell2 zoomedCell = this.GetZoomedCell();
                    if (zoomedCell != null)
                    {
                        zoomedCell.Zoomed = false;
                    }
                    cell.Selected = false;
                    cell.Alarmed = true;
                }
                else
                {
                    cell.Selected = true;
                }
            }
        }

        /// <summary>
        /// UI-thread target of CloseLive when it is called from another thread.
        /// </summary>
        private void OnCloseLiveDelegate(IDvrDominationCamera Camera)
        {
            ICell2 cell = this.GetCell(Camera);
            if (cell != null)
            {
                cell.clear();
            }
        }

        public void CloseLive(IDvrDominationCamera Camera)
        {
            // Called on the form's own thread, the cell is cleared directly. Otherwise the work is
            // queued through BeginInvoke and this method returns before the cell is cleared.
            if (this.startupThread == Thread.CurrentThread)
            {
                ICell2 cell = this.GetCell(Camera);
                if (cell != null)
                {
                    cell.clear();
                }
            }
            else
            {
                base.BeginInvoke(new invokerCloseLive(this.OnCloseLiveDelegate), new object[] { Camera });
            }
        }

        public void OpenArchive(IDvrDominationCamera Camera)
        {
            // Runs on the form's own thread, as OpenLive does.
            if (this.startupThread != Thread.CurrentThread)
            {
                base.Invoke(new invokerCloseLive(this.OpenArchive), new object[] { Camera });
                return;
            }
            // Turning live mode off stops the timer, so the window is not auto-hidden while
            // recordings are shown.
            this.LiveMode = false;
            this.RestoreWindowState();
            ICell cell = this.GetCell(Camera);
            if (cell == null)
            {
                // Recorded pictures use ordinary cells only and replace the camera with the
                // earliest archive open time when no cell is empty.
                cell = this.GetFreeCell(Camera, false, false);
                if (cell != null)
                {
                    (this.CurrentView).addCam((Camera).Host, (Camera as IBDvrCamera).Input - 1, ref cell);
                }
            }
        }

        private void FormDominationControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Closing is cancelled and the form only hidden, so it stays available for later
                // OpenLive, OpenArchive and Relogin calls. Its cells are emptied and the maximized
                // state is saved first.
                e.Cancel = true;
                this.Clear();
                Settings.Default.MainMaximized = base.WindowState == FormWindowState.Maximized;
                Settings.Default.Save();
                base.Hide();
            }
            catch (Exception exception)
            {
                DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
            }
        }

        private void FormDominationControl_Move(object sender, EventArgs e)
        {
            try
            {
                // Location is saved only in the normal state, so the positions of maximized or
                // minimized windows never replace the remembered bounds.
                if (base.WindowState == FormWindowState.Normal)
                {
                    Settings.Default.MainLocation = base.Location;
                    Settings.Default.Save();
                }
                if (this.dominationControl != null)
                {
                    this.dominationControl.onMove();
                }
            }
            catch (Exception exception)
            {
                DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
            }
        }

        private void FormDominationControl_Resize(object sender, EventArgs e)
        {
            // As with Move, only a normal-state size is stored. It is restored with the location
            // at the next startup.
            if (base.WindowState == FormWindowState.Normal)
            {
                try
                {
                    Settings.Default.MainSize = base.Size;
                    Settings.Default.Save();
                }
                catch (Exception exception)
                {
                    DominationEventLog.WriteEntry(exception.Message + "\r\n" + exception.StackTrace + "\r\n" + exception.InnerException, EventLogEntryType.Error);
                }
            }
        }

        private void timerLive_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while the cells are counted and restarted in the finally block,
            // so ticks never overlap and counting resumes even if the enumeration throws.
            this.timerLive.Stop();
            try
            {
                this.visibleCells = 0;
                if ((this.DominationControl) != null)
                {
                    IEnumerator enumerator = (this.CurrentView).Cells;
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        if (!(enumerator.Current as ICell2).IsEmpty)
                        {
                            this.visibleCells++;
                        }
                    }
                }
                // Hides the window when auto-hide is on and no cell holds a camera. Counting
                // continues while it is hidden.
                if (this.dominationList.Gui.AutoHideEnabled && (this.VisibleCells == 0))
                {
                    base.Hide();
                }
            }
            finally
            {
                this.timerLive.Start();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes timerLive, which was registered with it.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates timerLive with a 300 ms interval inside the components container and wires the
        /// close, move and resize handlers. StartPosition Manual lets the constructor's bounds take
        /// effect. The constructor then replaces the icon and title set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDominationControl));
            this.timerLive = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timerLive
            // 
            this.timerLive.Interval = 300;
            this.timerLive.Tick += new System.EventHandler(this.timerLive_Tick);
            // 
            // FormDominationControl
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(320, 225);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(336, 263);
            this.Name = "FormDominationControl";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Domination";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormDominationControl_FormClosing);
            this.Move += new System.EventHandler(this.FormDominationControl_Move);
            this.Resize += new System.EventHandler(this.FormDominationControl_Resize);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Signature matches ReloginDeligate for the BeginInvoke call in Relogin.
        /// </summary>
        private delegate void ReloginInvoker(string login, string password);

        /// <summary>
        /// Signature matches OnCloseLiveDelegate for the BeginInvoke call in CloseLive.
        /// </summary>
        private delegate void invokerCloseLive(IDvrDominationCamera Camera);

        /// <summary>
        /// Signature matches OpenLive for the Invoke call in OpenLive.
        /// </summary>
        private delegate void invokerOpenLive(IDvrDominationCamera Camera, bool AutoClose);
    }
}
