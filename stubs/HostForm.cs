// Stand-in for the host application, which can't be had: a plain main window that shows the database as a tree,
// loads the plug-ins, builds their menus, creates their forms, hands them the export formats, and offers as
// commands on the selected object what the real host does as it works (new data, rename, remove, rebuild).
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
	public class HostForm : Form, IHostBI
	{
		public readonly DataBase DataBase;
		public readonly IPlugBI[] PlugIns;
		public readonly IPlugInFileFormat[] FileFormats;
		/// <summary>
		/// Shown while the database is rebuilt.
		/// </summary>
		public Form LoadingForm;

		private TreeView m_tvwDatabase = new TreeView();
		private MenuStrip m_mnuMain = new MenuStrip();
		private StatusBar m_sbrStatus = new StatusBar();

		public HostForm(DataBase objDataBase, IPlugInFileFormat[] arrFileFormats, IPlugBI[] arrPlugIns)
		{
			DataBase = objDataBase;
			FileFormats = arrFileFormats;
			PlugIns = arrPlugIns;
			Text = "Logger Data Manager - " + objDataBase.DataBaseLocation;
			ClientSize = new System.Drawing.Size(640, 480);

			m_tvwDatabase.Dock = DockStyle.Fill;
			m_tvwDatabase.HideSelection = false;
			m_tvwDatabase.LabelEdit = true;
			m_tvwDatabase.ItemDrag += delegate(object sender, ItemDragEventArgs e) { DoDragDrop(((TreeNode)e.Item).Tag, DragDropEffects.Copy); };
			m_tvwDatabase.AfterLabelEdit += new NodeLabelEditEventHandler(OnAfterLabelEdit);
			m_tvwDatabase.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
			{
				m_tvwDatabase.SelectedNode = e.Node;
				if (e.Button == MouseButtons.Right)
				{
					BuildContextMenu((PWObject)e.Node.Tag).Show(m_tvwDatabase, e.Location);
				}
			};
			m_sbrStatus.Name = "sbrStatus";
			m_sbrStatus.ShowPanels = true;
			m_sbrStatus.Panels.Add("Ready").AutoSize = StatusBarPanelAutoSize.Contents;

			ToolStripMenuItem mnuDatabase = new ToolStripMenuItem("Database");
			mnuDatabase.DropDownItems.Add("New Data", null, delegate
			{
				if (SelectedObject != null && SelectedObject.LoggingFunction != null)
				{
					AddNewData(SelectedObject);
				}
			});
			mnuDatabase.DropDownItems.Add("Rename", null, delegate
			{
				TreeNode objNode = m_tvwDatabase.SelectedNode;
				if (objNode != null)
				{
					BeginInvoke(new MethodInvoker(objNode.BeginEdit));
				}
			});
			mnuDatabase.DropDownItems.Add("Remove", null, delegate
			{
				if (SelectedObject != null && SelectedObject.Parent != null)
				{
					DataBase.Remove(SelectedObject);
					ShowDatabase();
				}
			});
			mnuDatabase.DropDownItems.Add("Rebuild", null, delegate { RebuildDatabase(); });
			m_mnuMain.Items.Add(mnuDatabase);

			Controls.Add(m_tvwDatabase);
			Controls.Add(m_sbrStatus);
			Controls.Add(m_mnuMain);
			MainMenuStrip = m_mnuMain;
		}

		private PWObject SelectedObject
		{
			get { return (m_tvwDatabase.SelectedNode != null) ? (PWObject)m_tvwDatabase.SelectedNode.Tag : null; }
		}

		#region Start and exit
		/// <summary>
		/// Loads the plug-ins, puts their menu items under the top menus they name, then builds the database.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (IPlugBI objPlugIn in PlugIns)
			{
				objPlugIn.Host = this;
				objPlugIn.Init();
				foreach (PWMenuItem mnuItem in objPlugIn.MenuItems ?? new PWMenuItem[0])
				{
					ToolStripMenuItem mnuParent = null;
					foreach (ToolStripMenuItem mnuI in m_mnuMain.Items)
					{
						mnuParent = (mnuI.Text == mnuItem.ParentMenuText) ? mnuI : mnuParent;
					}
					if (mnuParent == null)
					{
						mnuParent = new ToolStripMenuItem(mnuItem.ParentMenuText);
						m_mnuMain.Items.Add(mnuParent);
					}
					mnuParent.DropDownItems.Add(mnuItem);
				}
			}
			RebuildDatabase();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			foreach (IPlugBI objPlugIn in PlugIns)
			{
				objPlugIn.Term();
			}
			base.OnFormClosed(e);
		}
		#endregion

		#region Host commands
		/// <summary>
		/// Four new readings for a channel or event collection, one interval apart after its last one.
		/// </summary>
		public LoggingFunction AddNewData(PWObject objPWObject)
		{
			LoggingFunction objExisting = objPWObject.LoggingFunction;
			LoggingFunction objNewData = new LoggingFunction();
			objNewData.DataInterval = objExisting.DataInterval;
			double dblValue = (objExisting.Readings.Count > 0) ? objExisting.Readings.Values[objExisting.Readings.Count - 1] : 0;
			for (int i = 1; i <= 4; i++)
			{
				objNewData.Readings.Add(objExisting.DataFinish.AddTicks(objExisting.DataInterval.Ticks * i), dblValue + i);
			}
			DataBase.AddData(objPWObject, objNewData);
			return objNewData;
		}

		public void RebuildDatabase()
		{
			if (LoadingForm != null)
			{
				LoadingForm.Show(this);
				LoadingForm.Refresh();
			}
			DataBase.Build();
			ShowDatabase();
			if (LoadingForm != null)
			{
				LoadingForm.Hide();
			}
		}

		private void OnAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Label))
			{
				DataBase.Rename((PWObject)e.Node.Tag, e.Label);
			}
		}

		/// <summary>
		/// The plug-ins' context menu items for an object; a click sends the object to its plug-in.
		/// </summary>
		public ContextMenuStrip BuildContextMenu(PWObject objPWObject)
		{
			ContextMenuStrip mnuContext = new ContextMenuStrip();
			foreach (IPlugBI objPlugIn in PlugIns)
			{
				IPlugBI objTarget = objPlugIn;
				foreach (PWContextMenuItem objItem in objPlugIn.ContextMenuItems("", objPWObject) ?? new PWContextMenuItem[0])
				{
					mnuContext.Items.Add(objItem.Text, null, delegate { objTarget.Exec(new PlugCmd(null, objTarget.PlugID, "sentpwobject", objPWObject)); });
				}
			}
			return mnuContext;
		}

		public void ShowDatabase()
		{
			m_tvwDatabase.Nodes.Clear();
			m_tvwDatabase.Nodes.Add(MakeNode(DataBase.RootPWObject));
			m_tvwDatabase.ExpandAll();
		}

		private static TreeNode MakeNode(PWObject objPWObject)
		{
			TreeNode objNode = new TreeNode(objPWObject.Name);
			objNode.Tag = objPWObject;
			foreach (PWObject objChild in objPWObject.Children)
			{
				objNode.Nodes.Add(MakeNode(objChild));
			}
			return objNode;
		}
		#endregion

		#region IHostBI Members
		public AppInfo GetAppInfo()
		{
			AppInfo objAppInfo = new AppInfo();
			objAppInfo.Database = DataBase;
			return objAppInfo;
		}

		public IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData)
		{
			return CreatePlugInForm(objPlugIn, iPlugInFormID, objData, PlugInFormFlags.None);
		}

		/// <summary>
		/// Shows the plug-in's form, with its status bar panels in the host's status bar while it is open.
		/// </summary>
		public IPlugInForm CreatePlugInForm(IPlugBI objPlugIn, int iPlugInFormID, object objData, PlugInFormFlags enFlags)
		{
			IPlugInForm objPlugInForm = objPlugIn.CreateForm(iPlugInFormID, objData);
			Form frmPlugIn = (Form)objPlugInForm;
			PWStatusBarPanel[] arrPanels = objPlugInForm.StatusBarPanels ?? new PWStatusBarPanel[0];
			m_sbrStatus.Panels.AddRange(arrPanels);
			frmPlugIn.FormClosed += delegate
			{
				foreach (PWStatusBarPanel objPanel in arrPanels)
				{
					m_sbrStatus.Panels.Remove(objPanel);
				}
				m_sbrStatus.Invalidate();
			};
			if (enFlags == PlugInFormFlags.Modal)
			{
				frmPlugIn.ShowDialog(this);
			}
			else
			{
				frmPlugIn.Show(this);
			}
			return objPlugInForm;
		}

		/// <summary>
		/// Answers "getimportexportplugins" with the host's export formats.
		/// </summary>
		public void ExecuteReturn(PlugCmd objPlugCmd, out ArrayList arlPlugCmds)
		{
			if (objPlugCmd.Cmd == "getimportexportplugins")
			{
				objPlugCmd.ArgOut = new ArrayList(FileFormats);
			}
			arlPlugCmds = new ArrayList();
			arlPlugCmds.Add(objPlugCmd);
		}

		/// <summary>
		/// Shows the message on the window's own thread, whichever thread calls.
		/// </summary>
		public void ErrorMessage(string strMessage)
		{
			BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(this, strMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); }));
		}
		#endregion
	}
}
