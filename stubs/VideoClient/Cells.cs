// Stand-in for the video client program (its Cells and Domination.VideoOutput namespaces): only what 001_Domination calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Codecs;

namespace Domination.VideoOutput
{
	public interface IVideoCell { }

	public interface IVideoPanelsManager { }

	/// <summary>A panel of video cells laid out in rows and columns.</summary>
	public class VideoPanelControl : UserControl
	{
		public int Rows { get; private set; } = 1;
		public int Columns { get; private set; } = 1;

		/// <summary>Places the cells in a grid over the panel's client area.</summary>
		public void CalculateBounds()
		{
			int i = 0;
			foreach (Control cell in Controls)
			{
				int row = i / Columns, column = i % Columns;
				cell.Bounds = new Rectangle(column * Width / Columns, row * Height / Rows, Width / Columns, Height / Rows);
				i++;
			}
		}

		internal void SetGrid(int rows, int columns)
		{
			Rows = Math.Max(rows, 1);
			Columns = Math.Max(columns, 1);
		}
	}
}

namespace Cells
{
	public delegate Color EvaluateBorderColorHandler(TVideoCell cell);

	public interface IStretcher
	{
		bool Stretch(int width, int height, int sourcePitch, J_COLOR_SPACE colorSpace, byte[] sourceData,
			int newWidth, int newHeight, byte[] dstBuffer);
	}

	/// <summary>Nearest-neighbour scaling of single-plane images (8-bit gray or 32-bit BGRA).</summary>
	public class Stretcher : IStretcher
	{
		private readonly TVideoPanel panel;

		public Stretcher(TVideoPanel panel) { this.panel = panel; }

		public bool Stretch(int width, int height, int sourcePitch, J_COLOR_SPACE colorSpace, byte[] sourceData,
			int newWidth, int newHeight, byte[] dstBuffer)
		{
			int bytes = colorSpace == J_COLOR_SPACE.G8 ? 1 : colorSpace == J_COLOR_SPACE.CS_BGRA ? 4 : 0;
			if (bytes == 0 || newWidth <= 0 || newHeight <= 0 || dstBuffer.Length < newWidth * newHeight * bytes)
				return false;
			for (int y = 0; y < newHeight; y++)
				for (int x = 0; x < newWidth; x++)
					Array.Copy(sourceData, y * height / newHeight * sourcePitch + x * width / newWidth * bytes,
						dstBuffer, (y * newWidth + x) * bytes, bytes);
			return true;
		}
	}

	public class TitlesSettings
	{
		public bool NeedCaptionsOutput;
		public bool NeedTimeCaptionsOutput;
		public bool NeedDateCaptionsOutput;
		public Color TitleColor = Color.White;
		public Color TitleBackColor = Color.Black;
		public float UserScaleFactor = 1;
	}

	/// <summary>The tool bar over a cell; keeps the windows and regions it must not paint over.</summary>
	public class ToolBarPanel : Panel
	{
		public enum RegionOperation { COMBINE_OR, COMBINE_DIFF }

		private readonly HashSet<IntPtr> clippedControls = new HashSet<IntPtr>();
		private readonly HashSet<IntPtr> clippedRegions = new HashSet<IntPtr>();

		public bool Transparent { get; set; }

		public void addClippingForControl(IntPtr hControl) => clippedControls.Add(hControl);

		public void removeClippingForControl(IntPtr hControl) => clippedControls.Remove(hControl);

		public void clippingOpeartion(IntPtr region, RegionOperation operation)
		{
			if (operation == RegionOperation.COMBINE_OR)
				clippedRegions.Add(region);
			else
				clippedRegions.Remove(region);
		}
	}

	public class TVideoCell : Control, Domination.VideoOutput.IVideoCell
	{
		public TVideoCell(TVideoPanel parentPanel, int cellNo)
		{
			ParentPanel = parentPanel;
			CellNo = cellNo;
			Controls.Add(ToolBar);
		}

		public TVideoPanel ParentPanel { get; }
		public int CellNo { get; }
		public string Host { get; set; } = string.Empty;
		public int SourceNo { get; set; } = -1;
		public bool Expanded { get; set; }
		public bool Selected { get; set; }
		public EvaluateBorderColorHandler EvaluateBorderColor { get; set; }
		public ToolBarPanel ToolBar { get; } = new ToolBarPanel { Dock = DockStyle.Top, Height = 16 };
	}

	public class TVideoPanel : Domination.VideoOutput.VideoPanelControl
	{
		public TitlesSettings TitlesSettings { get; set; } = new TitlesSettings();

		public void Suspend() { }

		public void Resume() { }
	}

	/// <summary>The video panels of the current view and their cells.</summary>
	public class VideoPanelsManager : Domination.VideoOutput.IVideoPanelsManager
	{
		private readonly List<TVideoPanel> panels = new List<TVideoPanel>();
		private readonly List<TVideoCell> cells = new List<TVideoCell>();

		public TVideoPanel PrimaryVideoPanel => panels.Count > 0 ? panels[0] : null;
		public TVideoPanel[] Panels => panels.ToArray();
		public TVideoCell[] Cells => cells.ToArray();
		public TVideoCell SelectedCell => cells.Find(c => c.Selected);

		public TVideoCell GetCellBySource(int source, string host) => cells.Find(c => c.SourceNo == source && c.Host == host);

		/// <summary>Replaces the panels with one panel per configuration, each holding rows × columns empty cells.</summary>
		internal void Build(Control host, vi.PanelConfiguration[] configurations)
		{
			foreach (TVideoPanel old in panels)
			{
				host.Controls.Remove(old);
				old.Dispose();
			}
			panels.Clear();
			cells.Clear();
			foreach (vi.PanelConfiguration configuration in configurations)
			{
				var panel = new TVideoPanel { Dock = DockStyle.Fill };
				panel.SetGrid(configuration.Rows, configuration.Columns);
				for (int i = 0; i < panel.Rows * panel.Columns; i++)
				{
					var cell = new TVideoCell(panel, cells.Count);
					panel.Controls.Add(cell);
					cells.Add(cell);
				}
				panels.Add(panel);
				host.Controls.Add(panel);
				panel.CalculateBounds();
			}
		}
	}
}
