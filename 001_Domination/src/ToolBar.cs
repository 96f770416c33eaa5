/*
 * Exposes a WinForms panel and help menu item, both injected through write-only properties, as the
 * COM toolbar object. Visibility reads and writes on the panel are marshaled onto its UI thread
 * through Invoke. An unset panel or menu item reads as hidden and ignores writes.
 */
using System.Windows.Forms;

namespace Domination
{
	public class ToolBar : IToolBar2
	{
        System.Windows.Forms.Panel panel;
        System.Windows.Forms.MenuItem menuItem_Help;

        /// <summary>
        /// Панель ToolBar, расположенная на неуправляемом HOST'е. 
        /// </summary>
        public Panel Panel
        {
            set
            {
                panel = value;
            }
        }

        public MenuItem MenuItem_Help
        {
            set
            {
                menuItem_Help = value;
            }
        }
        

		public ToolBar()
		{
		}

        public bool Visible
        {
            set
            {
                setIToolBar_Visible(value);
            }

            get
            {
                return getIToolBar_Visible();
            }
        }

        /// <summary>
        /// Touches the menu item directly, without the Invoke marshaling used for the panel.
        /// </summary>
        public bool MenuItem_Help_Visible
        {
            set
            {
                if (menuItem_Help != null)
                    menuItem_Help.Visible = value;
            }

            get
            {
                if (menuItem_Help != null)
                    return menuItem_Help.Visible;
                else
                    return false;
            }
        }

		/// <summary>
		/// Called off the UI thread, it re-invokes itself through Invoke, which blocks until the UI
		/// thread has run it, and then unboxes the returned bool.
		/// </summary>
		private bool getIToolBar_Visible()
		{
			if (panel == null)
				return false;

			if (panel.InvokeRequired)
				return (bool)panel.Invoke(new getIToolBar_VisibleInvoke(getIToolBar_Visible));
			else
				return panel.Visible;
		}

		private void setIToolBar_Visible(bool value)
		{
			if (panel == null)
				return;

			if (panel.InvokeRequired)
				panel.Invoke(new setIToolBar_VisibleInvoke(setIToolBar_Visible), new object[] {value});
			else				
				panel.Visible = value;
		}

		private delegate bool getIToolBar_VisibleInvoke();
		private delegate void setIToolBar_VisibleInvoke(bool value);
	}
}
