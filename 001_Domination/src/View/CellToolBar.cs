/*
 * Adapts a video cell's toolbar panel to ICellToolBar for COM clients. Clipping calls made off the
 * UI thread re-invoke the same interface method through the toolbar's Invoke. On the UI thread
 * they then add or remove a control or region in the toolbar's clipping. Removals also invalidate
 * the cell so that it repaints.
 */
using System;
using System.Windows.Forms;

namespace Domination.View
{
	public class CellToolBar : ICellToolBar
	{
		/// <summary>
		/// Set once by the constructor; every member dereferences it and its ToolBar.
		/// </summary>
		private Cells.TVideoCell cell = null;

		public CellToolBar(Cells.TVideoCell cell)
		{
			this.cell = cell;
		}

		#region ICellToolBar Members

		IntPtr ICellToolBar.Handle
		{
			get {return cell.ToolBar.Handle;}
		}

		/// <summary>
		/// Reads and writes cell.ToolBar directly, on whatever thread calls it.
		/// </summary>
		bool ICellToolBar.Transparent
		{
			set 
			{
				cell.ToolBar.Transparent = value;
			}
			get {return cell.ToolBar.Transparent;}
		}

		private void setICellToolBar_Transparent(bool value)
		{
			if (cell.ToolBar.InvokeRequired)
				cell.ToolBar.Invoke(new setICellToolBar_TransparentInvoke(setICellToolBar_Transparent), new object[] {value});
			else
				cell.ToolBar.Transparent = value;
		}

		void ICellToolBar.addClippingForControl(IntPtr hControl)
		{
			if (cell.ToolBar.InvokeRequired)
				cell.ToolBar.Invoke(new addClippingForControlInvoke(((ICellToolBar)this).addClippingForControl), new object[] {hControl});
			else
				cell.ToolBar.addClippingForControl(hControl);
		}

		/// <summary>
		/// Regions are OR-combined into the toolbar's clipping, while removeClippingRegion
		/// subtracts them with COMBINE_DIFF.
		/// </summary>
		void ICellToolBar.addClippingRegion(IntPtr region)
		{
			if (cell.ToolBar.InvokeRequired)
				cell.ToolBar.Invoke(new addClippingRegionInvoke(((ICellToolBar)this).addClippingRegion), new object[] {region});
			else
				cell.ToolBar.clippingOpeartion(region, Cells.ToolBarPanel.RegionOperation.COMBINE_OR);
		}

		void ICellToolBar.removeClippingForControl(IntPtr hControl)
		{
			if (cell.ToolBar.InvokeRequired)
				cell.ToolBar.Invoke(new removeClippingForControlInvoke(((ICellToolBar)this).removeClippingForControl), new object[] {hControl});
			else
			{
				cell.ToolBar.removeClippingForControl(hControl);
				// Invalidate repaints the cell, so the area the control no longer clips is
				// redrawn.
				cell.Invalidate();
			}
		}

		void ICellToolBar.removeClippingRegion(IntPtr region)
		{
			if (cell.ToolBar.InvokeRequired)
				cell.ToolBar.Invoke(new removeClippingRegionInvoke(((ICellToolBar)this).removeClippingRegion), new object[] {region});
			else
			{
				cell.ToolBar.clippingOpeartion(region, Cells.ToolBarPanel.RegionOperation.COMBINE_DIFF);
				cell.Invalidate();
			}
		}

		#endregion

		#region Delegate

		private delegate void addClippingForControlInvoke(IntPtr hControl);

		private delegate void addClippingRegionInvoke(IntPtr region);
		private delegate void removeClippingForControlInvoke(IntPtr hControl);
		private delegate void removeClippingRegionInvoke(IntPtr region);       
		private delegate void setICellToolBar_TransparentInvoke(bool	value);
		#endregion
	}
}
