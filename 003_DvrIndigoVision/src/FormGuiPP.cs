/*
 * Builds the page's controls in code and binds them to the Gui of the recorder object the page
 * edits. Both layout combos list the layout enum's names without their "Layout" prefix, and a
 * combo's index is cast straight to the enum. DoInit copies the Gui into every control while
 * initializing is set, so the handlers skip the events this raises. The alarm list has one item
 * per entry of AlarmWindows, read and written through get_Values and set_Values.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BObjCnfg;
using DvrIndigoVision.Properties;

namespace DvrIndigoVision
{
    /// <summary>
    /// Page of the client's video windows: layout of the live and the playback window (with a picture of
    /// the live layout), the live panes kept for alarm video, and whether the client stays on top. Each
    /// change is written to the recorder's Gui at once and marks the page changed.
    /// </summary>
    [Guid("B831AF5C-1511-40FC-AD2C-1E7B5C352CDB")]
    public class FormGuiPP : FormBObjPP
    {
        private Label labelMainProps;
        private Label labelLayoutLive;
        private ComboBox comboBoxLayoutLive;
        private PictureBox pictureBoxLayoutLive;
        private Label labelLayoutArchive;
        private ComboBox comboBoxLayoutArchive;
        private Label labelAlarmWindows;
        private CheckedListBox checkedListBoxAlarmWindows;
        private CheckBox checkBoxStayOnTop;
        /// <summary>
        /// True only while DoInit fills the controls; every handler checks it first.
        /// </summary>
        private bool initializing;

        public FormGuiPP()
        {
            InitializeComponent();
            Text = "Окна видео";
            foreach (string name in Enum.GetNames(typeof(DvrIndigoVisionGuiLayout)))
            {
                comboBoxLayoutLive.Items.Add(name.Substring("Layout".Length));
                // Both combos get the same items, so one index maps to the same enum value in
                // either.
                comboBoxLayoutArchive.Items.Add(name.Substring("Layout".Length));
            }
        }

        private IDvrIndigoVisionGui Gui
        {
            get
            {
                // Reached through Obj on every access, not through the page's list.
                return (Obj as IDvrIndigoVision).Gui;
            }
        }

        private static Image LayoutImage(DvrIndigoVisionGuiLayout Layout)
        {
            return Resources.ResourceManager.GetObject(Layout.ToString(), Resources.Culture) as Image;
        }

        public override void DoInit()
        {
            base.DoInit();
            initializing = true;
            try
            {
                comboBoxLayoutLive.SelectedIndex = (int)Gui.LayoutLive;
                comboBoxLayoutArchive.SelectedIndex = (int)Gui.LayoutArchive;
                // Only the live layout has a picture; the playback layout has none.
                pictureBoxLayoutLive.Image = LayoutImage(Gui.LayoutLive);
                checkedListBoxAlarmWindows.Items.Clear();
                for (int i = 0; i < Gui.AlarmWindows.Count; i++)
                {
                    // Labels are one-based, so three entries give [1], [2], [3]. Each stored value
                    // is unboxed to bool.
                    checkedListBoxAlarmWindows.Items.Add("[" + (i + 1) + "]", (bool)Gui.AlarmWindows.get_Values(i));
                }
                checkBoxStayOnTop.Checked = Gui.StayOnTop;
            }
            finally
            {
                initializing = false;
            }
        }

        private void comboBoxLayoutLive_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reselecting the current layout doesn't mark the page changed.
            if (!initializing && (int)Gui.LayoutLive != comboBoxLayoutLive.SelectedIndex)
            {
                Gui.LayoutLive = (DvrIndigoVisionGuiLayout)comboBoxLayoutLive.SelectedIndex;
                pictureBoxLayoutLive.Image = LayoutImage(Gui.LayoutLive);
                Changed = true;
            }
        }

        private void comboBoxLayoutArchive_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!initializing && (int)Gui.LayoutArchive != comboBoxLayoutArchive.SelectedIndex)
            {
                Gui.LayoutArchive = (DvrIndigoVisionGuiLayout)comboBoxLayoutArchive.SelectedIndex;
                Changed = true;
            }
        }

        private void checkedListBoxAlarmWindows_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!initializing)
            {
                // ItemCheck is raised before the list updates its own state, so e.NewValue holds
                // the value to store.
                Gui.AlarmWindows.set_Values(e.Index, e.NewValue == CheckState.Checked);
                Changed = true;
            }
        }

        private void checkBoxStayOnTop_CheckedChanged(object sender, EventArgs e)
        {
            // Setting Checked in DoInit also raises this event. The initializing flag and the
            // equality test each keep that from marking the page changed.
            if (!initializing && Gui.StayOnTop != checkBoxStayOnTop.Checked)
            {
                Gui.StayOnTop = checkBoxStayOnTop.Checked;
                Changed = true;
            }
        }

        /// <summary>
        /// The editable controls form one column at x = 160: the layouts at y 31 and 85, the alarm
        /// list from 115 to 359, and stay-on-top at 370.
        /// </summary>
        private void InitializeComponent()
        {
            labelMainProps = new Label();
            labelLayoutLive = new Label();
            comboBoxLayoutLive = new ComboBox();
            pictureBoxLayoutLive = new PictureBox();
            labelLayoutArchive = new Label();
            comboBoxLayoutArchive = new ComboBox();
            labelAlarmWindows = new Label();
            checkedListBoxAlarmWindows = new CheckedListBox();
            checkBoxStayOnTop = new CheckBox();
            SuspendLayout();
            labelMainProps.Location = new Point(0, 0);
            labelMainProps.Size = new Size(630, 22);
            labelMainProps.Text = "Окна видео";
            labelLayoutLive.Location = new Point(12, 34);
            labelLayoutLive.Size = new Size(140, 13);
            labelLayoutLive.Text = "Живое видео:";
            comboBoxLayoutLive.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLayoutLive.Location = new Point(160, 31);
            comboBoxLayoutLive.Size = new Size(160, 21);
            comboBoxLayoutLive.SelectedIndexChanged += new EventHandler(comboBoxLayoutLive_SelectedIndexChanged);
            pictureBoxLayoutLive.Location = new Point(330, 31);
            pictureBoxLayoutLive.Size = new Size(48, 48);
            pictureBoxLayoutLive.SizeMode = PictureBoxSizeMode.Zoom;
            labelLayoutArchive.Location = new Point(12, 88);
            labelLayoutArchive.Size = new Size(140, 13);
            labelLayoutArchive.Text = "Архивное видео:";
            comboBoxLayoutArchive.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLayoutArchive.Location = new Point(160, 85);
            comboBoxLayoutArchive.Size = new Size(160, 21);
            comboBoxLayoutArchive.SelectedIndexChanged += new EventHandler(comboBoxLayoutArchive_SelectedIndexChanged);
            labelAlarmWindows.Location = new Point(12, 118);
            labelAlarmWindows.Size = new Size(140, 13);
            labelAlarmWindows.Text = "Тревожные окна:";
            checkedListBoxAlarmWindows.CheckOnClick = true;
            checkedListBoxAlarmWindows.Location = new Point(160, 115);
            checkedListBoxAlarmWindows.Size = new Size(160, 244);
            checkedListBoxAlarmWindows.ItemCheck += new ItemCheckEventHandler(checkedListBoxAlarmWindows_ItemCheck);
            checkBoxStayOnTop.Location = new Point(160, 370);
            checkBoxStayOnTop.Size = new Size(240, 17);
            checkBoxStayOnTop.Text = "Поверх всех окон";
            checkBoxStayOnTop.CheckedChanged += new EventHandler(checkBoxStayOnTop_CheckedChanged);
            ClientSize = new Size(630, 530);
            Controls.Add(labelMainProps);
            Controls.Add(labelLayoutLive);
            Controls.Add(comboBoxLayoutLive);
            Controls.Add(pictureBoxLayoutLive);
            Controls.Add(labelLayoutArchive);
            Controls.Add(comboBoxLayoutArchive);
            Controls.Add(labelAlarmWindows);
            Controls.Add(checkedListBoxAlarmWindows);
            Controls.Add(checkBoxStayOnTop);
            Name = "FormGuiPP";
            ResumeLayout(false);
        }
    }
}
