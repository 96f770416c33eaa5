/*
 * Edits which alarm servers belong to an IndigoVision recorder object. The left list shows the
 * servers the recorder offers and the right list shows its child server objects, and each row is
 * matched to an object by the text of its IP address column. DoInit subscribes to object and list
 * events on the root, fills both lists and sets the buttons, and DoDone must later unsubscribe.
 * Add and Remove change the recorder's children, and the list events OnAdded and OnRemoved then
 * move rows between the two views. The Update button and a state change to bdsExist both refresh
 * what is offered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BObjLib;
using BObjCnfg;

namespace DvrIndigoVision
{
    public class FormAlarmServerListPP : FormBObjPP, _IBObj, _IBObjList
    {
        /// <summary>
        /// Subscription cookies returned by Advise. Zero means not subscribed, and DoDone relies on
        /// that to unsubscribe at most once.
        /// </summary>
        private Int32 cookieBObj;
        private Int32 cookieBObjList;

        public FormAlarmServerListPP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns true at the first selected item and false for an empty collection. The Add and
        /// Remove buttons are enabled from its result.
        /// </summary>
        private Boolean IsSelected(ListView.ListViewItemCollection Items)
        {
            foreach (ListViewItem item in Items)
            {
                if (item.Selected)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the used list from Obj's children that implement IDvrIndigoVisionAlarmServer.
        /// Each row holds the name and, in SubItems[1], the IP address that the other methods use
        /// as the key.
        /// </summary>
        private void UpdateUsedAlarmServers()
        {
            listView.Items.Clear();
            BObjUnknownList list = new BObjUtilsClass().EnumByInterfaceId(Obj, typeof(IDvrIndigoVisionAlarmServer).GUID, false);
            for (Int32 i = 0; i < list.Count; i++)
            {
                ListViewItem item = new ListViewItem((list[i] as IBObj).Name);
                item.SubItems.Add((list[i] as IDvrIndigoVisionAlarmServer).IpAddress);

                listView.Items.Add(item);
            }
        }

        /// <summary>
        /// Rebuilds the offered list from the recorder's AvailableAlarmServers and skips any server
        /// whose IP already belongs to a child. For example, if A and B are offered and a child has
        /// A's address, only B is listed.
        /// </summary>
        private void UpdateAvailableAlarmServers()
        {
            listViewAvailable.Items.Clear();
            IBObjUnknownList list = (Obj as IDvrIndigoVision).AvailableAlarmServers;
            for (Int32 i = 0; i < list.Count; i++)
            {
                if (this.GetAlarmServer((list[i] as IDvrIndigoVisionAlarmServer).IpAddress, false) == null)
                {
                    ListViewItem item = new ListViewItem((list[i] as IBObj).Name);
                    item.SubItems.Add((list[i] as IDvrIndigoVisionAlarmServer).IpAddress);

                    listViewAvailable.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Does a linear search by exact string match on IpAddress and returns the first match, or
        /// null if none matches. When Available is true it searches the recorder's offered list;
        /// when false it searches Obj's current children.
        /// </summary>
        private IDvrIndigoVisionAlarmServer GetAlarmServer(String IpAddress, Boolean Available)
        {
            IBObjUnknownList list;
            if (Available)
            {
                list = (Obj as IDvrIndigoVision).AvailableAlarmServers;
            }
            else
            {
                list = new BObjUtilsClass().EnumByInterfaceId(Obj, typeof(IDvrIndigoVisionAlarmServer).GUID, false);
            }

            for (Int32 i = 0; i < list.Count; i++)
            {
                IDvrIndigoVisionAlarmServer item = list[i] as IDvrIndigoVisionAlarmServer;
                if (item.IpAddress == IpAddress)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Copies each selected offered server into a new child of Obj. The class id is the second
        /// entry of the configuration list info for Obj, and it is matched against the GUIDs of the
        /// types in this assembly.
        /// </summary>
        private void AvailableToUsed()
        {
            Guid classID = (new BObjUtilsClass().FindInterface(Obj, typeof(IBObjCnfg).GUID) as IBObjCnfg).GetListInfo(Obj)[1].ClassId;

            // The loop relies on OnAdded removing the matching row from listViewAvailable, which
            // also drops it from the selection; a row the recorder no longer offers is deselected.
            while (listViewAvailable.SelectedItems.Count > 0)
            {
                String IpAddress = listViewAvailable.SelectedItems[0].SubItems[1].Text;
                IDvrIndigoVisionAlarmServer item = this.GetAlarmServer(IpAddress, true);
                if (item != null)
                {
                    // A new instance of the plug-in's own class with that id is created instead of adding
                    // the available object itself; its settings are copied through an in-memory storage.
                    IDvrIndigoVisionAlarmServer alarmServer = Activator.CreateInstance(Array.Find(GetType().Assembly.GetTypes(), t => t.GUID == classID)) as IDvrIndigoVisionAlarmServer;

                    BObjStorage storage = new BObjStorageClass();
                    storage.MemCreate();

                    (item as IBObjPersistStorage).Save(storage, true);
                    (alarmServer as IBObjPersistStorage).Load(storage, false, true);

                    new BObjUtilsClass().AddBObjToBObjList(alarmServer, Obj);
                }
                else
                {
                    listViewAvailable.SelectedItems[0].Selected = false;
                }
            }
        }

        /// <summary>
        /// Removes every selected used server from Obj's children. Matches are gathered first and
        /// removed afterwards, because each removal raises OnRemoved, which deletes rows from
        /// listView while the loop would still be walking its SelectedItems.
        /// </summary>
        private void UsedToAvailable()
        {
            BObjUnknownList list = new BObjUnknownListClass();
            foreach (ListViewItem itemUsed in listView.SelectedItems)
            {
                String IpAddress = itemUsed.SubItems[1].Text;
                IDvrIndigoVisionAlarmServer item = this.GetAlarmServer(IpAddress, false);
                if (item != null)
                {
                    list.Add(item);
                }
            }

            for (Int32 i = 0; i < list.Count; i++)
            {
                new BObjUtilsClass().RemoveBObjFromBObjList(list[i], Obj);
            }

            // Refills the offered view from the recorder's list after all removals, replacing any
            // rows that OnRemoved appended.
            UpdateAvailableAlarmServers();
        }

        /// <summary>
        /// Advises both event interfaces on Obj.Root and keeps the cookies for DoDone. Add and
        /// Remove start disabled because the freshly filled lists have no selection. Update is
        /// enabled only when exactly one object is edited and the recorder state is bdsExist.
        /// </summary>
        public override void DoInit()
        {
            cookieBObj = (Obj.Root as IBObjConnectionPointContainer).Advise(typeof(_IBObj).GUID, this);
            cookieBObjList = (Obj.Root as IBObjConnectionPointContainer).Advise(typeof(_IBObjList).GUID, this);

            buttonAdd.Enabled = false;
            buttonRemove.Enabled = false;

            buttonUpdateAvailable.Enabled = (UnknownList.Count == 1) && ((Obj as BDvrLib.IBDvr).State == BDvrLib.BDvrState.bdsExist);

            UpdateUsedAlarmServers();
            UpdateAvailableAlarmServers();
        }

        /// <summary>
        /// Unadvises only the cookies that are set and then zeroes them, so a second call does
        /// nothing. Root is reached through Obj, which is why Obj is checked for null first.
        /// </summary>
        public override void DoDone()
        {
            if (Obj != null)
            {
                if (cookieBObj > 0)
                {
                    (Obj.Root as IBObjConnectionPointContainer).Unadvise(typeof(_IBObj).GUID, cookieBObj);
                    cookieBObj = 0;
                }
                if (cookieBObjList > 0)
                {
                    (Obj.Root as IBObjConnectionPointContainer).Unadvise(typeof(_IBObjList).GUID, cookieBObjList);
                    cookieBObjList = 0;
                }
            }
        }

        /// <summary>
        /// Splits the panel between the two lists around the buttons, with 6-pixel gaps. For a 728
        /// by 286 panel and 85 by 23 buttons, the offered list is (728 - 12 - 85) / 2 = 315 wide
        /// and 286 - 23 - 6 = 257 high. The buttons sit at x 321, with Add at y 128 - 23 = 105 and
        /// Remove at 134, and the used list sits at x 412 with width 313.
        /// </summary>
        private void FormAlarmServerListPP_ClientSizeChanged(object sender, EventArgs e)
        {
            Int32 Width = this.panel.ClientSize.Width;
            Int32 Height = this.panel.ClientSize.Height;
            this.listViewAvailable.Bounds = new System.Drawing.Rectangle(0, 0, (Width - 2 * 6 - this.buttonAdd.Width) / 2, Height - this.buttonUpdateAvailable.Height - 6);
            this.buttonAdd.Left = this.buttonRemove.Left = this.listViewAvailable.Right + 6;
            this.buttonAdd.Top = this.listViewAvailable.Height / 2 - this.buttonAdd.Height;
            this.buttonRemove.Top = this.buttonAdd.Bottom + 6;
            this.listView.Bounds = new System.Drawing.Rectangle(this.buttonAdd.Right + 6, 0, this.listViewAvailable.Width - 2, this.listViewAvailable.Height);
        }

        private void listViewAvailable_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            buttonAdd.Enabled = this.IsSelected(listViewAvailable.Items);
        }

        private void listViewUsed_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            buttonRemove.Enabled = this.IsSelected(listView.Items);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            this.AvailableToUsed();
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            this.UsedToAvailable();
        }

        /// <summary>
        /// Asks the recorder to refresh its offered servers, then rebuilds both views. The finally
        /// block restores the cursor even if the refresh throws.
        /// </summary>
        private void buttonUpdateAvailable_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                (Obj as IDvrIndigoVision).UpdateAvailableAlarmServers();

                UpdateUsedAlarmServers();
                UpdateAvailableAlarmServers();
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        void _IBObj.OnChange(BObj Source)
        {
        }

        /// <summary>
        /// Reacts only to Obj's own state, and only when a single object is edited. BeginInvoke
        /// queues OnStateDelegate on the form's thread with Message.Data as the state.
        /// </summary>
        void BObjLib._IBObj.OnState(BObj Source, BObjMessage Message)
        {
            if (Obj.Equals(Source) && (UnknownList.Count == 1))
            {
                this.BeginInvoke(new invokerState(this.OnStateDelegate), Message.Data);
            }
        }

        /// <summary>
        /// In bdsExist the offered list is refilled and Update is enabled. In any other state
        /// Update is disabled and the offered rows are left as they are.
        /// </summary>
        private void OnStateDelegate(BDvrLib.BDvrState State)
        {
            if (State == BDvrLib.BDvrState.bdsExist)
            {
                this.UpdateAvailableAlarmServers();
            }

            buttonUpdateAvailable.Enabled = (State == BDvrLib.BDvrState.bdsExist);
        }

        private delegate void invokerState(BDvrLib.BDvrState State);

        /// <summary>
        /// For a new alarm-server child of Obj, appends a used row and removes the first offered
        /// row with the same IP. Add is then reset, because the removed row may have been the only
        /// selected one.
        /// </summary>
        void _IBObjList.OnAdded(BObj Source)
        {
            if (Obj.Equals(Source.Parent) && (Source is IDvrIndigoVisionAlarmServer))
            {
                ListViewItem itemUsed = new ListViewItem(Source.Name);
                itemUsed.SubItems.Add((Source as IDvrIndigoVisionAlarmServer).IpAddress);
                listView.Items.Add(itemUsed);

                foreach (ListViewItem itemAvail in listViewAvailable.Items)
                {
                    String IpAddress = itemAvail.SubItems[1].Text;
                    if ((Source as IDvrIndigoVisionAlarmServer).IpAddress == IpAddress)
                    {
                        listViewAvailable.Items.Remove(itemAvail);
                        break;
                    }
                }

                buttonAdd.Enabled = IsSelected(listViewAvailable.Items);
            }
        }

        /// <summary>
        /// For a removed alarm-server child of Obj, appends an offered row only while the recorder
        /// state is bdsExist. It then drops the first used row with the same IP and resets Remove.
        /// </summary>
        void _IBObjList.OnRemoved(BObj Source)
        {
            if ((Obj != null) && Obj.Equals(Source.Parent) && (Source is IDvrIndigoVisionAlarmServer))
            {
                if ((Source.Parent as BDvrLib.IBDvr).State == BDvrLib.BDvrState.bdsExist)
                {
                    ListViewItem itemAvail = new ListViewItem(Source.Name);
                    itemAvail.SubItems.Add((Source as IDvrIndigoVisionAlarmServer).IpAddress);
                    listViewAvailable.Items.Add(itemAvail);
                }
                foreach (ListViewItem itemUsed in listView.Items)
                {
                    String IpAddress = itemUsed.SubItems[1].Text;
                    if ((Source as IDvrIndigoVisionAlarmServer).IpAddress == IpAddress)
                    {
                        listView.Items.Remove(itemUsed);
                        break;
                    }
                }

                buttonRemove.Enabled = IsSelected(listView.Items);
            }
        }

        void _IBObjList.OnRemoving(BObj Source)
        {
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listViewAvailable;
        private System.Windows.Forms.ColumnHeader columnHeaderAvailable;
        private System.Windows.Forms.ColumnHeader columnHeaderAvailableIpAddress;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader columnHeaderUsed;
        private System.Windows.Forms.ColumnHeader columnHeaderUsedIpAddress;
        protected System.Windows.Forms.Label labelMainProps;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Button buttonUpdateAvailable;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. At run time, FormAlarmServerListPP_ClientSizeChanged repositions the
        /// two lists and the Add and Remove buttons inside panel.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewAvailable = new System.Windows.Forms.ListView();
            this.columnHeaderAvailable = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderAvailableIpAddress = new System.Windows.Forms.ColumnHeader();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.listView = new System.Windows.Forms.ListView();
            this.columnHeaderUsed = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUsedIpAddress = new System.Windows.Forms.ColumnHeader();
            this.labelMainProps = new System.Windows.Forms.Label();
            this.panel = new System.Windows.Forms.Panel();
            this.buttonUpdateAvailable = new System.Windows.Forms.Button();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.listViewAvailable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAvailable,
            this.columnHeaderAvailableIpAddress});
            this.listViewAvailable.FullRowSelect = true;
            this.listViewAvailable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAvailable.Location = new System.Drawing.Point(14, 19);
            this.listViewAvailable.Name = "listViewAvailable";
            this.listViewAvailable.Size = new System.Drawing.Size(295, 220);
            this.listViewAvailable.TabIndex = 2;
            this.listViewAvailable.UseCompatibleStateImageBehavior = false;
            this.listViewAvailable.View = System.Windows.Forms.View.Details;
            this.listViewAvailable.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewAvailable_ItemSelectionChanged);
            this.columnHeaderAvailable.Text = "Доступные серверы тревог";
            this.columnHeaderAvailable.Width = 158;
            this.columnHeaderAvailableIpAddress.Text = "IP-адрес";
            this.columnHeaderAvailableIpAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderAvailableIpAddress.Width = 120;
            this.buttonRemove.Location = new System.Drawing.Point(316, 60);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(85, 23);
            this.buttonRemove.TabIndex = 1;
            this.buttonRemove.Text = "<< Удалить";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            this.buttonAdd.Location = new System.Drawing.Point(316, 100);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(85, 23);
            this.buttonAdd.TabIndex = 0;
            this.buttonAdd.Text = "Добавить >>";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderUsed,
            this.columnHeaderUsedIpAddress});
            this.listView.FullRowSelect = true;
            this.listView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView.Location = new System.Drawing.Point(407, 19);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(307, 220);
            this.listView.TabIndex = 4;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewUsed_ItemSelectionChanged);
            this.columnHeaderUsed.Text = "Используемые серверы тревог";
            this.columnHeaderUsed.Width = 173;
            this.columnHeaderUsedIpAddress.Text = "IP-адрес";
            this.columnHeaderUsedIpAddress.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderUsedIpAddress.Width = 120;
            this.labelMainProps.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelMainProps.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelMainProps.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelMainProps.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.labelMainProps.Location = new System.Drawing.Point(0, 0);
            this.labelMainProps.Name = "labelMainProps";
            this.labelMainProps.Size = new System.Drawing.Size(752, 22);
            this.labelMainProps.TabIndex = 68;
            this.labelMainProps.Text = "Настройка списка серверов тревог";
            this.labelMainProps.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.Controls.Add(this.buttonUpdateAvailable);
            this.panel.Controls.Add(this.listViewAvailable);
            this.panel.Controls.Add(this.listView);
            this.panel.Controls.Add(this.buttonAdd);
            this.panel.Controls.Add(this.buttonRemove);
            this.panel.Location = new System.Drawing.Point(12, 34);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(728, 286);
            this.panel.TabIndex = 69;
            this.buttonUpdateAvailable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonUpdateAvailable.Location = new System.Drawing.Point(0, 263);
            this.buttonUpdateAvailable.Name = "buttonUpdateAvailable";
            this.buttonUpdateAvailable.Size = new System.Drawing.Size(85, 23);
            this.buttonUpdateAvailable.TabIndex = 67;
            this.buttonUpdateAvailable.Text = "Обновить";
            this.buttonUpdateAvailable.UseVisualStyleBackColor = true;
            this.buttonUpdateAvailable.Click += new System.EventHandler(this.buttonUpdateAvailable_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(752, 332);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.labelMainProps);
            this.Name = "FormAlarmServerListPP";
            this.Text = "Серверы тревог";
            this.ClientSizeChanged += new System.EventHandler(this.FormAlarmServerListPP_ClientSizeChanged);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
