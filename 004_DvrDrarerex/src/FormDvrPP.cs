/*
 * A property page for a DVR object that adds an IIDK number field to the base page. DoInit loads
 * the object's IidkId into the text box. Each edit is checked for the range 1..9999999999999999
 * and for uniqueness among objects under the same parent. The value is written back, and Changed
 * is set, only when the check passes and the number differs. The check results control the Connect
 * button through ValidateAll, and ReadyToConnect refuses when another connected sibling already
 * uses the same host.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BDvrCnfg;

namespace DvrDrarerex
{
	[Guid("E061DC59-3AEA-4dc3-BA43-5C9CA9CC45CD")]
    public partial class FormDvrPP : FormBDvrPP
    {
		public FormDvrPP() : base()
		{
			InitializeComponent();
			labelIidkIdMessage.Text = "";
		}

		public override void DoInit()
		{
			base.DoInit();
			textBoxIidk.Text = (Obj as IDvrDrarerex).IidkId.ToString();
		}

		protected override bool ReadyToConnect(object Source)
		{
			if (Source is BDvrLib.IBDvr)
			{
				BDvrLib.IBDvr dvr = Source as BDvrLib.IBDvr;
				// Connecting needs a host name and a positive IIDK number; for example, an IidkId
				// of 0 returns false.
				if ((string.IsNullOrEmpty(dvr.HostName)) || ((Source as IDvrDrarerex).IidkId < 1))
					return false;

				if (((Source as BObjLib.IBObj).Parent) != null)
				{
					BObjLib.IBObjUtils objUtils = new BObjLib.BObjUtilsClass();
					BObjLib.IBObjUnknownList list =
						objUtils.EnumByInterfaceId((Source as BObjLib.IBObj).Parent, typeof (BDvrLib.IBDvr).GUID, false)
						as BObjLib.IBObjUnknownList;
					try
					{
						for (int i = 0; i < list.Count; i++)
						{
							BDvrLib.IBDvr d = list[i] as BDvrLib.IBDvr;
							// The object itself is skipped, and host names are compared
							// case-insensitively, so "Srv" and "srv" clash.
							if ((!Source.Equals(d)) && (d.Connected)
								&& (String.Compare(d.HostName, dvr.HostName, true) == 0))
							{
								return false;
							}
						}
					}
					finally
					{
						// Because this is in the finally block, the COM list is cleared and
						// released even on the early return from the loop.
						list.Clear();
						if (Marshal.IsComObject(list)) Marshal.ReleaseComObject(list);
						list = null;
					}
				}
			}
			return true;
		}

		public override void DoUpdate()
		{
			base.DoUpdate();
			ValidateIidk(textBoxIidk.Text);
		}

		private bool ValidateIidk(string Value)
		{
			labelIidkIdMessage.Text = null;
			// With zero or several objects selected, nothing is checked, ValidateAll is not
			// called, and the method returns true.
			if (UnknownList != null && UnknownList.Count == 1)
			{
				long IidkId;
				// For "12a", TryParse fails; "0" parses but falls below 1. Both show the range
				// message.
				if (((string.IsNullOrEmpty(Value)) || (!Int64.TryParse(Value, out IidkId))) ||
					((IidkId < 1) || (IidkId > 9999999999999999)))
				{
					labelIidkIdMessage.Text = "Номер IIDK должен быть в диапазоне 1..9999999999999999";
				}
				else
				{
					BObjLib.IBObjUtils utils = new BObjLib.BObjUtilsClass();
					BObjLib.IBObjUnknownList list = utils.EnumByInterfaceId(Obj.Parent, typeof (IDvrDrarerex).GUID, false) as BObjLib.IBObjUnknownList;
					for (int i = 0; i < list.Count; i++)
					{
						IDvrDrarerex dvr = (list[i] as IDvrDrarerex);
						if ((!Obj.Equals(dvr)) && (dvr.IidkId == IidkId))
						{
							labelIidkIdMessage.Text = "Видеорегистратор с таким идентификатором IIDK уже присутствует в списке";
							break;
						}
					}
					list.Clear();
					if (Marshal.IsComObject(list)) Marshal.ReleaseComObject(list);
				}
				ValidateAll();
			}
			// The value counts as valid exactly when no message was set.
			return string.IsNullOrEmpty(labelIidkIdMessage.Text);
		}

		protected override void EnableControls(bool Enabled)
		{
			// отключаем возможность редактирования настроек при подключении
			textBoxHostName.ReadOnly = !Enabled;
			textBoxIidk.Enabled = Enabled;
		}

		protected override void ValidateAll()
		{
			buttonConnect.Enabled =
				(!((UnknownList[0] as BDvrLib.IBDvr).Connected))
					&& ((string.IsNullOrEmpty(this.labelHostNameMessage.Text)) && (string.IsNullOrEmpty(labelIidkIdMessage.Text)));
		}
		#region Обработчики событий

		private void textBoxIidk_TextChanged(object sender, EventArgs e)
		{
			IntTextBoxChanged(textBoxIidk);
			// long.Parse runs only after ValidateIidk has accepted the text as an in-range number.
			if ((UnknownList != null) && (UnknownList.Count == 1) && (ValidateIidk(textBoxIidk.Text)))
			{
				long Iidk = long.Parse(textBoxIidk.Text);
				if ((Obj as IDvrDrarerex).IidkId != Iidk)
				{
					(Obj as IDvrDrarerex).IidkId = Iidk;
					Changed = true;
				}
			}
		}

		private void textBoxIidk_Validating(object sender, CancelEventArgs e)
		{
			IntTextBoxValidate(textBoxIidk, 1, 9999999999999999, (Obj as IDvrDrarerex).IidkId);
		}

		#endregion
	}
}
