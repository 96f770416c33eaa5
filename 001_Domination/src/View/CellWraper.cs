/*
 * Wraps one video cell as an ICell2 for COM clients and caches only its toolbar adapter. Every
 * other property reads or writes the cell or asks the view manager. Clearing is marshaled to the
 * UI thread through the ISynchronizeInvoke passed in, which the view manager supplies as the
 * cell's parent panel.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Domination.View
{
	/// Summary description for Cell.

	internal class CellWraper : ICell2
	{
		private CellToolBar toolBar = null;
		private CurrentViewManager currentViewManager = null;
		internal Cells.TVideoCell cell = null;		
		private ISynchronizeInvoke synchronizeInvoke = null;

		internal CellWraper(Cells.TVideoCell cell, CurrentViewManager currentViewManager, ISynchronizeInvoke synchronizeInvoke)
		{
			this.cell = cell;
			this.currentViewManager = currentViewManager;
			this.synchronizeInvoke = synchronizeInvoke;
		}

		#region ICell Members

		public HOST Host
		{
			get {return new HOST(cell.Host);}
		}

		public int VideoSource
		{
			get {return this.cell.SourceNo;}
		}

		public int AudioSource
		{
			// The sound number comes from the project's cell attributes, not from the cell, and is
			// -1 when the view has no attributes for this cell number.
			get {return this.currentViewManager.getCellSoundNo(cell.CellNo);}
		}

		public bool IsEmpty
		{
			// A negative source number marks an empty cell, e.g. a SourceNo of -1.
			get {return cell.SourceNo < 0;}
		}

		public void clear()
		{
			this.clearInternal();
		}

		private void clearInternal()
		{
			if (synchronizeInvoke.InvokeRequired)
				synchronizeInvoke.Invoke(new ВидеоКлиент.Imp.NoArgsHandler(clearInternal), new object[] {});
			else
			{				
                currentViewManager.выключитьЯчейкуИОтвязатьОтКамеры(cell);
			}
		}
		#endregion

		#region ICell2 Members

		public ICellToolBar ToolBar
		{
			get 
			{
				// Created lazily and reused for the life of this wrapper.
				if (toolBar == null)
					toolBar = new CellToolBar(cell);
				return toolBar;
			}
		}

		public bool Zoomed
		{
			set 
			{
				// Switches only when the requested state differs from cell.Expanded, so setting
				// the current state does nothing.
				if (!value && cell.Expanded)
					currentViewManager.убратьZoom();
				if (value && !cell.Expanded)
					currentViewManager.поставитьZoom(cell);
			}
			get 
			{
				return cell.Expanded;
			}
		}

		public bool Selected
		{
			set 
			{				
				cell.Selected = value;
			}
			get 
			{				
				return cell.Selected;
			}
		}

		public bool Alarmed
		{
			set 
			{
				// Repeated sets of the same value are skipped, so the border delegate is only
				// replaced on a change. The state is the cell's: a wrapper is made on each lookup.
				if (Alarmed == value)
					return;

				if (value)
				{					
					cell.EvaluateBorderColor = delegate(Cells.TVideoCell videoCell)
					{
						return Color.Red;
					};
				}
				else
				{					
					cell.EvaluateBorderColor = null;
				}
			}
			get 
			{
				return cell.EvaluateBorderColor != null;
			}
		}

        #endregion
    }
}
