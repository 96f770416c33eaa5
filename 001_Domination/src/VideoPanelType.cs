/*
 * Describes a video panel grid as a PanelClass plus counts of rows and columns.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Domination
{
    [ComVisible(true), Guid("2552B196-2FB3-4769-A341-CBFCD942A443")]
    public struct VideoPanelType
    {
        public PanelClass Class;
        public int Rows;
        public int Columns;
    }
}
