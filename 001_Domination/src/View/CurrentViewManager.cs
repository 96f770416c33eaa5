/*
 * Presents the control's current view to COM clients as IView3: its description, its cells wrapped
 * as CellWraper, camera placement and lookup, and emptiness checks. Cell queries read the live
 * video panel. HasCameras, HasSounds and sound numbers read cell attributes from the form's
 * project objects, keyed by the view's name. Adding a camera is marshaled onto the control's UI
 * thread, while clearing and zoom delegate to DominationControlInternal.
 */
using System;
using System.Collections;
using Interfaces;
using packetParser;
using NLog;
using vi;

namespace Domination.View
{
	/// Summary description for CurrentViewManager.

	

	internal class CurrentViewManager : IView3
	{
		private DominationControlInternal главнаяФорма = null;
        protected static readonly Logger nlog = LogManager.GetCurrentClassLogger();

		internal Cells.VideoPanelsManager VideoPanel {get {return главнаяФорма.videoPanel;}}

		internal CurrentViewManager(DominationControlInternal главнаяФорма)
		{
			this.главнаяФорма = главнаяФорма;
		}

		#region IView Members

		/// <summary>
		/// Built fresh on each read. Class, rows and columns come from Panels[0] only, so a view
		/// with several panels reports that panel's layout.
		/// </summary>
		public ViewType Description 
		{
			get 
			{
				ViewType viewType = new ViewType();
				viewType.Name = (string)главнаяФорма.Вид.имя;
				viewType.VideoPanelConfiguration.Class = (PanelClass)главнаяФорма.Вид.Panels[0].Type;
				viewType.VideoPanelConfiguration.Rows = главнаяФорма.Вид.Panels[0].Rows;
				viewType.VideoPanelConfiguration.Columns = главнаяФорма.Вид.Panels[0].Columns;
				viewType.RealTime = главнаяФорма.Вид.вРеальномВремени; 
				viewType.MaxLoad = главнаяФорма.Вид.MaxНагрузка;
				return viewType;
			}
		}

		/// <summary>
		/// Enumerates all cells. Must returns ICell elements.
		/// </summary>
		public IEnumerator Cells
		{
			// Snapshots the panel's cells into fresh wrappers, so later cell changes don't alter
			// an enumerator already handed out. Each wrapper marshals through its cell's parent
			// panel.
			get 
			{
				ArrayList arl = new ArrayList();
				foreach(Cells.TVideoCell cell in VideoPanel.Cells)
					arl.Add(new CellWraper(cell, this, cell.ParentPanel)); 

				return arl.GetEnumerator();
			}
		}

		public ICell SelectedCell
		{
			get 
			{ 
				if (VideoPanel.SelectedCell == null)
					return null;

				foreach (Cells.TVideoCell v in VideoPanel.Cells)
					if (v == VideoPanel.SelectedCell)
						return new CellWraper(v, this, v.ParentPanel);
				return null;
			}
		}

		public void addCam(HOST host, int source, ref ICell cell)
		{
			this.addCamInternal(host, source, ref cell);
		}

        delegate void addCamInternalInvoke(HOST host, int source, ref ICell cell);
		/// <summary>
		/// Called off the UI thread, it re-invokes itself with cell inside an object array. The ref
		/// result is copied back from args[2], because Invoke cannot write a ref parameter
		/// directly.
		/// </summary>
		private void addCamInternal(HOST host, int source, ref ICell cell)
		{
            nlog.Debug("addCamInternal start");
            if (главнаяФорма.InvokeRequired)
            {
                nlog.Debug("addCamInternal : InvokeRequired = true");
				object[] args = new object[] {host, source, cell};
				this.главнаяФорма.Invoke(new addCamInternalInvoke(this.addCamInternal), args);
				cell = args[2] as ICell;
				return;
			}

			// A caller-supplied CellWraper selects the target cell; any other ICell, or null,
			// passes null and leaves the choice of cell to добавитьКамеруВВид.
			CellWraper cellWrapper = cell as CellWraper;
			packetParser.ErrorCodes err = ((ВидеоКлиент.IViewManager)главнаяФорма).добавитьКамеруВВид(host.ToString(), source, cellWrapper != null ? cellWrapper.cell : null, false, null);
            // The error code is only logged; it is not returned to the caller.
            nlog.Debug("добавитьКамеруВВид : errCode = " + err);

            // When no cell was passed in, the cell now showing this host and source is looked up
            // and returned; cell stays null if none is found.
            if (cell == null)
			{
				Cells.TVideoCell foundCell = VideoPanel.GetCellBySource(source, host.ToString());
				if (foundCell != null)
					cell = new CellWraper(foundCell, this, foundCell.ParentPanel);
			}
            nlog.Debug("addCamInternal end");
		}

		public ICell findCam(HOST host, int source)
		{
			Cells.TVideoCell cell = VideoPanel.GetCellBySource(source, host.ToString());
			if (cell != null)
				return  new CellWraper(cell, this, cell.ParentPanel);
			else 
				return null;
		}
	        
		#endregion

		internal void выключитьЯчейкуИОтвязатьОтКамеры(Cells.TVideoCell cell)
		{
			главнаяФорма.выключитьЯчейкуИОтвязатьОтКамеры(cell);
			главнаяФорма.стеретьИзПроектаИДиспетчераТрВида(cell);
		}

		internal int getCellSoundNo(int cellNo)
		{
			vi.CellType cellType;
			if (главнаяФорма.рабочийПроект.GetCellAttributes((string)главнаяФорма.Вид.имя, cellNo, out cellType))
				return cellType.soundNo;
			return -1;
		}

        #region IView3 members

        public bool IsEmpty
        {
            get
            {                
                // A view is empty only when it has neither a camera cell nor any sound source.
                return !HasCameras && !HasSounds;
            }
        }

        public bool HasCameras
        {
            get
            {
                int count = главнаяФорма.Вид.числоЯчеек;
                string viewName = (string)главнаяФорма.Вид.имя;
                vi.CellType cellType;
                for (int i = 0; i < count; i++)
                {
                    if (главнаяФорма.активныйПроект.GetCellAttributes(viewName, i, out cellType))
                    {
                        // A cell counts as a camera only with a non-negative source and a
                        // non-empty host; the first such cell ends the scan.
                        if (cellType.source >= 0 && cellType.host != string.Empty)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool HasSounds
        {
            get
            {
                string viewName = (string)главнаяФорма.Вид.имя;
                string host;
                int source;
                vi.CellType cellType;
                // The view-level sound setting is checked first. Per-cell sound numbers are
                // scanned only if that setting has an empty host or a negative source.
                if (this.главнаяФорма.активныйПроект.GetSoundAttributes(viewName, out host, out source))
                {
                    if ((host != string.Empty) && source >= 0)
                    {
                        return true;
                    }
                }

                int count = главнаяФорма.Вид.числоЯчеек;
                for (int i = 0; i < count; i++)
                {
                    if (главнаяФорма.активныйПроект.GetCellAttributes(viewName, i, out cellType))
                    {
                        if (cellType.soundNo >= 0 && cellType.soundHost != string.Empty)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public ICell2 ConvertToOldVersion(Domination.VideoOutput.IVideoCell cell)
        {
            // The cast throws InvalidCastException for any IVideoCell that is not a
            // Cells.TVideoCell.
            Cells.TVideoCell old = (Cells.TVideoCell)cell;
            return new CellWraper(old,this,old.ParentPanel);
        }
        #endregion

        internal void убратьZoom()
        {
            главнаяФорма.убратьZoom();
        }
        internal void поставитьZoom(Cells.TVideoCell cell)
        {
            главнаяФорма.поставитьZoom(cell);
        }
    }
}
