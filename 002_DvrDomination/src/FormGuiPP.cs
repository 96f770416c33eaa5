/*
 * Builds the viewer-window page in code and binds its controls to the Gui of the first object in
 * the page's list. The layout combo lists the layout enum's names without their "Layout" prefix,
 * and its index is cast straight to the enum. DoInit copies the Gui into every control while
 * initializing is set, so the handlers ignore the events this raises. The alarm list gets one
 * numbered item per entry of AlarmWindows, and the four panel check boxes share one handler that
 * tells them apart by sender.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BObjCnfg;
using BObjLib;
using DvrDomination.Properties;

namespace DvrDomination
{
    /// <summary>
    /// Страница окна просмотра: сетка окон (с картинкой), окна для тревог, панели и автоскрытие.
    /// Each change is written to the list's Gui at once and marks the page changed.
    /// </summary>
    [Guid("C6AE7322-7D98-4FF5-94C8-8EDCB7DD0057")]
    public class FormGuiPP : FormBObjPP
    {
        private Label labelMainProps;
        private Label labelLayout;
        private ComboBox comboBoxLayout;
        private PictureBox pictureBoxLayout;
        private Label labelAlarmWindows;
        private CheckedListBox checkedListBoxAlarmWindows;
        private CheckBox checkBoxToolBar;
        private CheckBox checkBoxObjectInspector;
        private CheckBox checkBoxEventLog;
        private CheckBox checkBoxAutoHide;
        /// <summary>
        /// True only while DoInit fills the controls. The handlers return early then, so loading
        /// never marks the page changed.
        /// </summary>
        private bool initializing;

        public FormGuiPP()
        {
            InitializeComponent();
            Text = "Окно просмотра";
            foreach (string name in Enum.GetNames(typeof(DvrDominationGuiLayout)))
            {
                // The combo index is cast to the enum elsewhere, so this mapping holds while the
                // enum's values run 0, 1, 2 … in order. Enum.GetNames returns the names sorted by
                // value.
                comboBoxLayout.Items.Add(name.Substring("Layout".Length));
            }
        }

        private IDvrDominationGui Gui
        {
            // Read again on every access, so each handler reaches the Gui of whatever object is
            // currently first in the list.
            get { return (UnknownList[0] as IDvrDominationList).Gui; }
        }

        private static Image LayoutImage(DvrDominationGuiLayout Layout)
        {
            // Looks up the resource keyed by the enum value's name. ResourceManager.GetObject
            // gives null for a missing key, and a null Image leaves the picture box empty.
            return Resources.ResourceManager.GetObject(Layout.ToString(), Resources.Culture) as Image;
        }

        public override void DoInit()
        {
            base.DoInit();
            initializing = true;
            try
            {
                comboBoxLayout.SelectedIndex = (int)Gui.LayoutMain;
                pictureBoxLayout.Image = LayoutImage(Gui.LayoutMain);
                checkedListBoxAlarmWindows.Items.Clear();
                for (int i = 0; i < Gui.AlarmWindows.Count; i++)
                {
                    // Labels are one-based: three entries give [1], [2], [3]. Each item starts
                    // checked as its stored value says, and that value is unboxed to bool.
                    checkedListBoxAlarmWindows.Items.Add("[" + (i + 1) + "]", (bool)Gui.AlarmWindows.Values[i]);
                }
                checkBoxToolBar.Checked = Gui.ToolBarVisible;
                checkBoxObjectInspector.Checked = Gui.ObjectInspectorVisible;
                checkBoxEventLog.Checked = Gui.EventLogVisible;
                checkBoxAutoHide.Checked = Gui.AutoHideEnabled;
            }
            finally
            {
                initializing = false;
            }
        }

        private void comboBoxLayout_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The comparison with the stored layout keeps reselecting the same item from marking
            // the page changed.
            if (!initializing && (int)Gui.LayoutMain != comboBoxLayout.SelectedIndex)
            {
                Gui.LayoutMain = (DvrDominationGuiLayout)comboBoxLayout.SelectedIndex;
                pictureBoxLayout.Image = LayoutImage(Gui.LayoutMain);
                Changed = true;
            }
        }

        private void checkedListBoxAlarmWindows_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!initializing)
            {
                // ItemCheck is raised before the list updates its own state, so e.NewValue, not
                // the item's current check, is the value to store.
                Gui.AlarmWindows.Values[e.Index] = e.NewValue == CheckState.Checked;
                Changed = true;
            }
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            if (initializing)
                return;
            // No comparison with the stored value is made here. Any sender other than the first
            // three is treated as the auto-hide box.
            if (sender == checkBoxToolBar)
                Gui.ToolBarVisible = checkBoxToolBar.Checked;
            else if (sender == checkBoxObjectInspector)
                Gui.ObjectInspectorVisible = checkBoxObjectInspector.Checked;
            else if (sender == checkBoxEventLog)
                Gui.EventLogVisible = checkBoxEventLog.Checked;
            else
                Gui.AutoHideEnabled = checkBoxAutoHide.Checked;
            Changed = true;
        }

        /// <summary>
        /// Every check box sits at x = 160 with a 240×17 size; the callers space them 23 pixels
        /// apart, at 340, 363, 386 and 409.
        /// </summary>
        private static CheckBox NewCheckBox(string Text, int Top, EventHandler Handler)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Location = new Point(160, Top);
            checkBox.Size = new Size(240, 17);
            checkBox.Text = Text;
            checkBox.CheckedChanged += Handler;
            return checkBox;
        }

        /// <summary>
        /// The check boxes start at y = 340, just below the alarm list, whose bottom edge is at 85
        /// + 244 = 329.
        /// </summary>
        private void InitializeComponent()
        {
            labelMainProps = new Label();
            labelLayout = new Label();
            comboBoxLayout = new ComboBox();
            pictureBoxLayout = new PictureBox();
            labelAlarmWindows = new Label();
            checkedListBoxAlarmWindows = new CheckedListBox();
            SuspendLayout();
            labelMainProps.Location = new Point(0, 0);
            labelMainProps.Size = new Size(630, 22);
            labelMainProps.Text = "Окно просмотра";
            labelLayout.Location = new Point(12, 34);
            labelLayout.Size = new Size(140, 13);
            labelLayout.Text = "Сетка окон:";
            comboBoxLayout.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxLayout.Location = new Point(160, 31);
            comboBoxLayout.Size = new Size(160, 21);
            comboBoxLayout.SelectedIndexChanged += new EventHandler(comboBoxLayout_SelectedIndexChanged);
            pictureBoxLayout.Location = new Point(330, 31);
            pictureBoxLayout.Size = new Size(48, 48);
            pictureBoxLayout.SizeMode = PictureBoxSizeMode.Zoom;
            labelAlarmWindows.Location = new Point(12, 88);
            labelAlarmWindows.Size = new Size(140, 13);
            labelAlarmWindows.Text = "Тревожные окна:";
            checkedListBoxAlarmWindows.CheckOnClick = true;
            checkedListBoxAlarmWindows.Location = new Point(160, 85);
            checkedListBoxAlarmWindows.Size = new Size(160, 244);
            checkedListBoxAlarmWindows.ItemCheck += new ItemCheckEventHandler(checkedListBoxAlarmWindows_ItemCheck);
            checkBoxToolBar = NewCheckBox("Панель инструментов", 340, checkBox_CheckedChanged);
            checkBoxObjectInspector = NewCheckBox("Инспектор объектов", 363, checkBox_CheckedChanged);
            checkBoxEventLog = NewCheckBox("Журнал событий", 386, checkBox_CheckedChanged);
            checkBoxAutoHide = NewCheckBox("Автоскрытие", 409, checkBox_CheckedChanged);
            ClientSize = new Size(630, 530);
            Controls.AddRange(new Control[] { labelMainProps, labelLayout, comboBoxLayout, pictureBoxLayout, labelAlarmWindows,
                checkedListBoxAlarmWindows, checkBoxToolBar, checkBoxObjectInspector, checkBoxEventLog, checkBoxAutoHide });
            Name = "FormGuiPP";
            ResumeLayout(false);
        }
    }
}
