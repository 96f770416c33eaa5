/*
 * Read-only page showing an alarm server's IP address and its state, turned into text by
 * BDvrUtilsClass. DoInit fills both fields and sets UpdateEnabled; DoUpdate rereads only the
 * state.
 */
using System.Windows.Forms;

using BObjLib;
using BObjUtils;
using BObjCnfg;

using BDvrLib;

namespace DvrIndigoVision
{
    public partial class FormAlarmServerPP : FormBObjPP
    {
        public FormAlarmServerPP()
            : base()
        {
            InitializeComponent();
        }

        public override void DoInit()
        {
            // DoInit does not call base.DoInit; it fills both fields itself.
            textBoxIpAddress.Text = (Obj as IDvrIndigoVisionAlarmServer).IpAddress;
            textBoxState.Text = new BDvrUtilsClass().GetBDvrStateDescription((Obj as IDvrIndigoVisionAlarmServer).State);

            UpdateEnabled = true;
        }

        public override void DoUpdate()
        {
            // Only the state is refreshed; the address keeps the value set in DoInit.
            textBoxState.Text = new BDvrUtilsClass().GetBDvrStateDescription((Obj as IDvrIndigoVisionAlarmServer).State);
        }
    }
}
