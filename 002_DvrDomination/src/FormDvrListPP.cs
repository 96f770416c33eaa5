/*
 * Shows and edits the login name and password of the first item in UnknownList, read as
 * IDvrDominationList. DoInit copies both values into the text boxes. Each TextChanged handler
 * writes its box straight back to that item and sets Changed, and the button asks the same item to
 * Reconnect.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BObjCnfg;
using BObjLib;

namespace DvrDomination
{
	/// <summary>
	/// Страница конфигурации видеорегистраторов.
	/// </summary>
	[Guid("789D54E2-E9CC-4157-9958-9C539F8052BA")]
	public partial class FormDvrListPP : FormBObjPP, IBObjCnfgPropertyPageAcselerator
	{
		private IContainer components;
		private TextBox textBoxPassword;
		private Label labelPassword;
		private TextBox textBoxUserName;
		private Label labelUserNAme;
		private Button buttonReconnect;
		protected Label labelMainProps;

		/// <summary>
		/// Конструктор.
		/// </summary>
		public FormDvrListPP()
		{
			InitializeComponent();
			// Set after InitializeComponent so it replaces the designer title.
			Text = ClassCatInfo.DvrName;
		}

		/// <summary>
		/// Отображает свойства в полях диалога.
		/// </summary>
		public override void DoInit()
		{
            // Item 0 must implement IDvrDominationList; otherwise the as cast gives null and
            // reading UserName throws.
            textBoxUserName.Text = (UnknownList.get_Items(0) as IDvrDominationList).UserName;
            textBoxPassword.Text = (UnknownList.get_Items(0) as IDvrDominationList).Password;
		}

		/// <summary>
		/// Имя пользователя.
		/// </summary>
		private void textBoxUserName_TextChanged(object sender, EventArgs e)
		{
            // Setting Text in DoInit raises this event too; comparing first keeps the unchanged
            // value from marking the page modified.
            if (textBoxUserName.Text != (UnknownList.get_Items(0) as IDvrDominationList).UserName)
            {
                (UnknownList.get_Items(0) as IDvrDominationList).UserName = textBoxUserName.Text;
                Changed = true;
            }
		}

		/// <summary>
		/// Пароль пользователя.
		/// </summary>
		private void textBoxPassword_TextChanged(object sender, EventArgs e)
		{
            // The same comparison keeps DoInit from setting Changed; any edit is stored at once,
            // keystroke by keystroke.
            if (textBoxPassword.Text != (UnknownList.get_Items(0) as IDvrDominationList).Password)
            {
                (UnknownList.get_Items(0) as IDvrDominationList).Password = textBoxPassword.Text;
                Changed = true;
            }
		}

		/// <summary>
		/// Повторное подключение.
		/// </summary>
		private void buttonReconnect_Click(object sender, EventArgs e)
		{
            (UnknownList.get_Items(0) as IDvrDominationList).Reconnect();
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
	}
}
