/*
 * Fills the camera page with the camera's input number and its two preset settings, and writes the
 * operator's choices back to the first object of UnknownList. DoInit calls base.DoInit first, then
 * sets the two lists from stored values. The handlers turn list positions back into stored values
 * and set Changed only when a value really differs.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using BObjLib;
using BObjUtils;
using BObjCnfg;

using BDeviceLib;

using BDvrLib;
using BDvrCnfg;

namespace DvrIndigoVision
{
    [Guid("FA9B76BE-A5E4-43fe-AB83-4C9A2DA4C67A")]
    public partial class FormCameraPP : FormBDvrCameraPP
    {
        public FormCameraPP() : base()
        {
            InitializeComponent();
        }

        private void comboBoxPresetDelay_SelectedIndexChanged(object sender, EventArgs e)
        {
            // PresetDelay holds the list position itself, not seconds. For example, position 6
            // stores 6 while the list shows 10 seconds. The equality check stops DoInit's own
            // selection from setting Changed.
            if (comboBoxPresetDelay.SelectedIndex != (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetDelay)
            {
                (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetDelay = comboBoxPresetDelay.SelectedIndex;
                Changed = true;
            }
        }

        private void comboBoxPresetQueueSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list position plus 2 gives the queue size: position 0 stores 2 and position 8
            // stores 10.
            if ((comboBoxPresetQueueSize.SelectedIndex + 2) != (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetQueueSize)
            {
                (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetQueueSize = comboBoxPresetQueueSize.SelectedIndex + 2;
                Changed = true;
            }
        }

        public override void DoInit()
        {
            base.DoInit();

            textBoxInput.Text = (Obj as IBDvrCamera).Input.ToString();
            comboBoxPresetDelay.SelectedIndex = (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetDelay;
            // Subtracting 2 undoes the handler's offset, so the stored size must lie from 2 to 10
            // to match one of the list's nine entries.
            comboBoxPresetQueueSize.SelectedIndex = (UnknownList.Items[0] as IDvrIndigoVisionCamera).PresetQueueSize - 2;
        }
    }
}
