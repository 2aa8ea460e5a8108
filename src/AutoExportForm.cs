/*
 * Lets the user pick which database objects are auto-exported, the target folder, file format,
 * text encoding, and whether auto export is on. The constructor binds the form to an
 * AutoExportInterface plug-in and builds the format and encoding lists from it and the config
 * file. It then fills the object grid from the stored list. OK writes the choices back to the
 * interface under its lock, saves them and may trigger a whole-database export; closing with auto
 * export off clears the stored list. Format-specific options live in the config file under an
 * Export element, one child per format ID.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Valmebex.Utilities;
using System.Xml;

namespace DalleRex.Export
{
	public class AutoExportForm : System.Windows.Forms.Form, IPlugInForm
	{
		#region Attributes
		private System.Windows.Forms.CheckBox chkEnabled;
		private System.Windows.Forms.Button btnOk;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Looks up localised strings from the Export.Language resources of this assembly; one
		/// static instance serves every form.
		/// </summary>
		static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Export.Language", System.Reflection.Assembly.GetExecutingAssembly());
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Rebuilt on every read of StatusBarPanels, so it holds the last panel handed to the host.
		/// </summary>
		private PWStatusBarPanel m_objProgressStatusBarPanel;
		/// <summary>
		/// Grid of objects chosen for auto export; its Items are what OK stores, in grid order.
		/// </summary>
		private SamRange.SampleGridControl samRange;
		private System.Windows.Forms.ComboBox cmbNative;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Button btnFilename;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnAdvanced;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Shown only while the selected format can export the whole database.
		/// </summary>
		private System.Windows.Forms.Label m_lblAlldatabase;
		/// <summary>
		/// The source plug-in viewed as AutoExportInterface; it holds the stored object list, path,
		/// format, encoding and enabled flag this form edits, and is the object locked before
		/// AutoExportObjects is touched.
		/// </summary>
		private AutoExportInterface m_objAutoExportInterface;
		/// <summary>
		/// Host database, used to resolve stored objects by name and as the root of a
		/// whole-database export.
		/// </summary>
		private DataBase m_objDataBase;
		private System.Windows.Forms.Label lblEncoding;
		private System.Windows.Forms.ComboBox cmbEncoding;
		/// <summary>
		/// Set when the OK handler has already settled how the form closes; the Closing handler
		/// resets it to false after a close that used it.
		/// </summary>
		private bool m_blnCloseAlreadyDisplayed = false;
		private IPlugBI m_objSourcePlugIn;
		#endregion

		#region Constructors
		public AutoExportForm(IPlugBI objSourcePlugIn) : this(objSourcePlugIn, null)
		{
		}

		/// <summary>
		/// Order matters: InitControls sets the interface and database fields that
		/// LoadAutoExportItems reads, so an object passed in here lands in the grid before the
		/// stored ones.
		/// </summary>
		public AutoExportForm(IPlugBI objSourcePlugIn, PWObject objPWObject)
		{
			InitializeComponent();

			InitControls(objSourcePlugIn, objPWObject);

			LoadAutoExportItems();
		}
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#endregion
        #region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoExportForm));
			this.chkEnabled = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_lblAlldatabase = new System.Windows.Forms.Label();
			this.samRange = new SamRange.SampleGridControl();
			this.cmbNative = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnFilename = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.btnAdvanced = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblEncoding = new System.Windows.Forms.Label();
			this.cmbEncoding = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkEnabled
			// 
			resources.ApplyResources(this.chkEnabled, "chkEnabled");
			this.chkEnabled.Name = "chkEnabled";
			this.chkEnabled.CheckedChanged += new System.EventHandler(this.chkEnabled_CheckedChanged);
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Name = "btnOk";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.m_lblAlldatabase);
			this.groupBox1.Controls.Add(this.samRange);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_lblAlldatabase
			// 
			resources.ApplyResources(this.m_lblAlldatabase, "m_lblAlldatabase");
			this.m_lblAlldatabase.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.m_lblAlldatabase.ForeColor = System.Drawing.SystemColors.ControlLightLight;
			this.m_lblAlldatabase.Name = "m_lblAlldatabase";
			// 
			// samRange
			// 
			this.samRange.AllowDrop = true;
			resources.ApplyResources(this.samRange, "samRange");
			this.samRange.CaptionText = "";
			this.samRange.DateColumns = false;
			this.samRange.Name = "samRange";
			this.samRange.Repaint = true;
			// 
			// cmbNative
			// 
			resources.ApplyResources(this.cmbNative, "cmbNative");
			this.cmbNative.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbNative.Name = "cmbNative";
			this.cmbNative.SelectedIndexChanged += new System.EventHandler(this.cmbNative_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label1.Name = "label1";
			// 
			// txtPath
			// 
			resources.ApplyResources(this.txtPath, "txtPath");
			this.txtPath.Name = "txtPath";
			this.txtPath.ReadOnly = true;
			// 
			// btnFilename
			// 
			resources.ApplyResources(this.btnFilename, "btnFilename");
			this.btnFilename.Name = "btnFilename";
			this.btnFilename.Click += new System.EventHandler(this.btnFilename_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.ForeColor = System.Drawing.SystemColors.WindowText;
			this.label2.Name = "label2";
			// 
			// btnAdvanced
			// 
			resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
			this.btnAdvanced.Name = "btnAdvanced";
			this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblEncoding
			// 
			resources.ApplyResources(this.lblEncoding, "lblEncoding");
			this.lblEncoding.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblEncoding.Name = "lblEncoding";
			// 
			// cmbEncoding
			// 
			resources.ApplyResources(this.cmbEncoding, "cmbEncoding");
			this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEncoding.Name = "cmbEncoding";
			// 
			// AutoExportForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cmbEncoding);
			this.Controls.Add(this.lblEncoding);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.cmbNative);
			this.Controls.Add(this.btnAdvanced);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtPath);
			this.Controls.Add(this.btnFilename);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.chkEnabled);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "AutoExportForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AutoExportForm_Closing);
			this.Closed += new System.EventHandler(this.AutoExportForm_Closed);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
#endregion
		#region IPlugInForm Interface Members

		IPlugBI IPlugInForm.SourcePlugIn
		{
			get {return m_objSourcePlugIn;}
		}

		bool IPlugInForm.CloseAfterCreate
		{
			get
			{
				return false;
			}
		}

        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
        {
            get
            {
                // A new panel replaces the stored one on each read of this property.
                m_objProgressStatusBarPanel = new PWStatusBarPanel();

                m_objProgressStatusBarPanel.Text = resourceManager.GetString("srDragDropAutoExport");
                // Width is the measured localised text plus 4 pixels, e.g. 120 px of text gives
                // 124. The status bar and its Graphics serve only to measure, and are released.
                using (StatusBar objStatusBar = new StatusBar())
                using (Graphics objGraphics = objStatusBar.CreateGraphics())
                {
                    m_objProgressStatusBarPanel.Width = (int)objGraphics.MeasureString(m_objProgressStatusBarPanel.Text,
                        objStatusBar.Font).Width + 4;
                }

                return new PWStatusBarPanel[] { m_objProgressStatusBarPanel};
            }
        }

		PWToolBar[] IPlugInForm.ToolBars
		{
			get
			{
				return null;
			}
		}

		PlugIn.PWTabPage[] IPlugInForm.PropertyPages
		{
			get
			{
				return null;
			}
		}
		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
			//no implementation required
		}

		#endregion

		#region Events
		/// <summary>
		/// Validates the choices, stores them in the interface and settings, then decides whether
		/// to run a whole-database export and how to close. Example: the grid is empty and the
		/// plug-in cannot export all, so blnContinue is false; with the box ticked the user is
		/// asked, and Yes unticks it, sets the close flag and closes, after which Closing empties
		/// the list and saves Enabled as false.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			bool blnContinue = true;

			Cursor objSavedCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			// Check format
            IPlugInFileFormat NativeFiletypePluginItem = cmbNative.SelectedItem as IPlugInFileFormat;
			// Format and encoding are pushed to the interface before validation, so they stay set
			// in memory even if the checks below stop the save.
			m_objAutoExportInterface.Format = NativeFiletypePluginItem.FormatID;
			m_objAutoExportInterface.TextEncoding = (Encoding)cmbEncoding.SelectedItem;

			try
			{
				// check if  we can allow unfiltered to be exported with this format
				if (this.txtPath.Text != "" && this.cmbNative.Text != "")
				{
					// An empty grid is acceptable only when the interface's file-format plug-in
					// can export everything.
					if (this.samRange.Items.Count == 0)
					{
						blnContinue = m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll;
					}

					// Every grid object must pass CanExport; the first that fails shows an error
					// and leaves the handler before the list or settings are saved.
					foreach (PWObject objPWObject in this.samRange.Items)
					{
						if (!m_objAutoExportInterface.m_objFileFormatPlugIn.CanExport(objPWObject))
						{
							MessageBox.Show(resourceManager.GetString("srSerckError"));
							return;
						}	
					}
					if (blnContinue)
					{
						// The list is replaced, not merged, and keeps the grid's order, under the
						// lock that the export worker takes while it reads the list.
						lock (m_objAutoExportInterface)
						{
							m_objAutoExportInterface.AutoExportObjects.Clear();
							foreach (PWObject objPWObject in this.samRange.Items)
							{
								m_objAutoExportInterface.AddItem(objPWObject);
							}
						}

						// Path, format and enabled state are written after the list, and
						// SaveSettings then persists all of them.
						m_objAutoExportInterface.Path	  = this.txtPath.Text;
						m_objAutoExportInterface.Format	  = (this.cmbNative.SelectedItem as IPlugInFileFormat).FormatID;
						m_objAutoExportInterface.Enabled  = this.chkEnabled.Checked;

						m_objAutoExportInterface.SaveSettings();
					}

					//Don't ask to export everything when this.chkEnabled.Checked is false or when blnContinue is false
					DialogResult result = DialogResult.OK;
					
					
					// With a valid selection, a plug-in that can export all offers, while auto
					// export is on, an immediate export of the whole database; a plug-in that
					// cannot just tells the user whether auto export is now on or off.
					if (blnContinue)
					{
						if (m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll)
						{	
							if (this.chkEnabled.Checked)
							{
								result = MessageBox.Show(resourceManager.GetString("srOkToContinue"), resourceManager.GetString("srAutoExport"),
									MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
								if (result == DialogResult.Yes)
								{
									//ask the plugin to auto export
									m_objAutoExportInterface.m_objFileFormatPlugIn.FileActionProperty = FileAction.AutoExportAddRemValue;
									m_objAutoExportInterface.m_objFileFormatPlugIn.OutputPath = m_objAutoExportInterface.Path;
									m_objAutoExportInterface.m_objFileFormatPlugIn.TextEncoding = m_objAutoExportInterface.TextEncoding;
									// Runs after the plug-in was given the auto-export action, the
									// saved path and the chosen encoding; it starts from the
									// database root and receives the interface.
									m_objAutoExportInterface.m_objFileFormatPlugIn.ExportAll(m_objDataBase.RootPWObject, m_objAutoExportInterface);
								}

								// The form closes whether or not the user agreed to export now.
								this.Close();
							}
							else
							{
								this.Close();
							}
						}
						else
						{
							string strMessage = (this.chkEnabled.Checked)?"srAutoExportOn":"srAutoExportOff";
							MessageBox.Show(resourceManager.GetString(strMessage), resourceManager.GetString("srAutoExport"));
							this.Close();
						}
					
					}
					else if (this.chkEnabled.Checked)
					{
						// Auto export is on but has nothing it may export: Yes turns it off and
						// closes, No returns focus to the checkbox and keeps the form open.
						if (MessageBox.Show(resourceManager.GetString("srAutoExportDisabled"), resourceManager.GetString("srAutoExport"),MessageBoxButtons.YesNo) == DialogResult.Yes)
						{
							// Unticking raises CheckedChanged, which disables the path, format and
							// encoding controls; the flag tells Closing this choice was already
							// made.
							this.chkEnabled.Checked = false;
							this.m_blnCloseAlreadyDisplayed = true;
							this.Close();
						}
						else
						{
							chkEnabled.Focus();
						}
					}
					else
					{
						this.m_blnCloseAlreadyDisplayed = true;
						this.Close();
					}

				}
				else
				{
					// Reached when either the path or the format text is empty.
					MessageBox.Show(resourceManager.GetString("srNoPathSpecified"));
					this.txtPath.Focus();
				}
			}
			catch (Exception objException)
			{
				this.ShowError(objException);
			}

			Cursor.Current = objSavedCursor;
		}

		/// <summary>
		/// Runs for every close, including those started from OK and Cancel. While auto export is
		/// unticked, the stored object list is emptied and Enabled saved as false unless the close
		/// is cancelled below; while it is ticked, nothing is saved here.
		/// </summary>
		private void AutoExportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Cursor objSavedCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			if (!this.chkEnabled.Checked)
			{
				DialogResult result = DialogResult.Yes;
				if (!this.m_blnCloseAlreadyDisplayed)
				{
					if (this.chkEnabled.Checked)
					{
						result = MessageBox.Show(resourceManager.GetString("srAutoExportDisabled"), resourceManager.GetString("srAutoExport"),MessageBoxButtons.YesNo);
					}
				}
				else 
				{
					// Consumes the flag set by the OK handler so the next close starts fresh.
					this.m_blnCloseAlreadyDisplayed = false;
				}
				if (result == DialogResult.Yes) 
				{
					lock (m_objAutoExportInterface)
					{
						m_objAutoExportInterface.AutoExportObjects.Clear();
					}
					m_objAutoExportInterface.Enabled = this.chkEnabled.Checked;
					m_objAutoExportInterface.SaveSettings();
				}
				else 
				{
					// A No answer keeps the form open.
					e.Cancel = true;
				}
			}

			Cursor.Current = objSavedCursor;
		}		
		#endregion

		#region Private Methods
	    private void chkEnabled_CheckedChanged(object sender, System.EventArgs e)
		{
			this.CheckAutoExportOn(this.chkEnabled.Checked);
		}

		/// <summary>
		/// The folder dialog starts at the folder kept in the config file under AutoExport/path,
		/// falling back to its own default; a chosen folder goes to the text box and back to the
		/// config file, but reaches the interface only when OK is pressed.
		/// </summary>
		private void btnFilename_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
				string	strDirectory;

				ConfigFile objConfigFile = new ConfigFile();
				folderBrowserDialog.SelectedPath = objConfigFile.GetString("AutoExport", "path", folderBrowserDialog.SelectedPath);

				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					strDirectory = folderBrowserDialog.SelectedPath;
					this.txtPath.Text = strDirectory;
					objConfigFile.SetString("AutoExport", "path", strDirectory);
				}
			}
			catch (Exception objException)
			{
				this.ShowError(objException);
			}
		}

		private void cmbNative_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Ignored when nothing is selected; otherwise the advanced button and the
			// whole-database label follow the capabilities of the newly selected format.
			if (this.cmbNative.SelectedItem != null)
			{
                IPlugInFileFormat objPlugInFileFormat = this.cmbNative.SelectedItem as IPlugInFileFormat;
				btnAdvanced.Enabled = objPlugInFileFormat.EnableAdvancedExportOptions;

				this.m_lblAlldatabase.Visible = objPlugInFileFormat.CanExportAll;
			}
		}

		private void AutoExportForm_Closed(object sender, System.EventArgs e)
		{
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnAdvanced_Click(object sender, System.EventArgs e)
		{
            IPlugInFileFormat NativeFiletypePluginItem = this.cmbNative.SelectedItem as IPlugInFileFormat;
			// The format's own options dialog opens with this form as owner; only an OK result is
			// written to the config file.
			if (NativeFiletypePluginItem.ShowAdvancedExportOptions(this, true) == DialogResult.OK)
			{
				this.SaveSelectedExportSettings();
			}
		}

		/// <summary>
		/// Only formats that cannot export everything keep an explicit list, so for others the grid
		/// stays as InitControls left it. Each stored entry is looked up by name and type, under
		/// its parent when it has one; entries the database no longer holds produce a warning
		/// naming them and are not added, while the stored list changes only when OK replaces it.
		/// </summary>
		private void LoadAutoExportItems()
		{
			if (m_objAutoExportInterface.m_objFileFormatPlugIn != null)
			{
				if (!m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll)
				{
					foreach(AutoExportObject objAutoExportObject in m_objAutoExportInterface.AutoExportObjects)
					{
						PWObject objParentPWObject = null;
						if (objAutoExportObject.Parent != null)
						{
							// The parent is searched without a parent of its own, then the object
							// beneath it; a parent that is not found leaves the object searched
							// with a null parent.
							objParentPWObject = m_objDataBase.FindObject(objAutoExportObject.Parent.Name, objAutoExportObject.Parent.ObjectType,
								null, false);
						}

						PWObject objPWObject = m_objDataBase.FindObject(objAutoExportObject.Name, objAutoExportObject.ObjectType, 
							objParentPWObject, false);
						if (objPWObject != null)
						{
							// The second argument is always false here, since this branch runs
							// only when CanExportAll is false.
							samRange.AddItem(objPWObject, m_objAutoExportInterface.m_objFileFormatPlugIn.CanExportAll);
						}
						else
						{
							MessageBox.Show(this, string.Format("{0}\n{1}", objAutoExportObject.Name, resourceManager.GetString("srObjectNotFound")), 
								"AutoExport - " + resourceManager.GetString("srWarning"),MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
				}
			}
		}


		/// <summary>
		/// Wires the form to the plug-in and its host, then fills the controls from the interface's
		/// stored state and the config file.
		/// </summary>
		private void InitControls(IPlugBI objSourcePlugIn, PWObject objPWObject)
		{
			m_objSourcePlugIn = objSourcePlugIn;
			m_objAutoExportInterface = m_objSourcePlugIn as AutoExportInterface;

			samRange.DateColumns	= false;
			samRange.m_objHost		= m_objSourcePlugIn.Host;

			m_objDataBase	= m_objSourcePlugIn.Host.GetAppInfo().Database as DataBase;

			// Add the data object if supplied
			if (objPWObject != null)
			{
				this.AddItem(objPWObject);
			}			
	
			// Enabled first follows the stored setting; GetAvailableFileFormats below also syncs
			// the checkbox to it.
			this.cmbNative.Enabled = 
				this.txtPath.Enabled =
				this.btnFilename.Enabled = 
				(m_objAutoExportInterface.Enabled);

			this.txtPath.Text = m_objAutoExportInterface.Path;

	
			// Build a list of available export formats.
            IPlugInFileFormat[] arrayIPlugInFileFormats = this.GetAvailableFileFormats();
			// With FormatID as value member, setting SelectedValue below selects the entry whose
			// FormatID matches the interface's plug-in.
			this.cmbNative.ValueMember = "FormatID";
			this.cmbNative.DisplayMember = "DisplayName";
			this.cmbNative.DataSource = arrayIPlugInFileFormats;

			// If there's an associated exporter, we can select it as default...
			if (m_objAutoExportInterface.m_objFileFormatPlugIn != null)
			{
				this.cmbNative.SelectedValue = m_objAutoExportInterface.m_objFileFormatPlugIn.FormatID;
			}
			else
			{
				// Without a current plug-in the first format is preselected.
				this.cmbNative.SelectedIndex = 0;
			}
			// Applied after the checkbox has been synced, so format and encoding follow it.
			this.cmbNative.Enabled = this.chkEnabled.Checked;
			this.cmbEncoding.Enabled = this.chkEnabled.Checked;

			// Fixed list of six encodings offered to the user; the interface's stored encoding is
			// selected from it.
			Encoding[] arrayEncodings = new Encoding[] {
														   System.Text.Encoding.Default,
														   System.Text.Encoding.ASCII,
														   System.Text.Encoding.UTF7,
														   System.Text.Encoding.UTF8,
														   System.Text.Encoding.Unicode,
														   System.Text.Encoding.UTF32
													   };
			
			this.cmbEncoding.DisplayMember = "EncodingName";
			this.cmbEncoding.DataSource = arrayEncodings;
			this.cmbEncoding.SelectedItem = m_objAutoExportInterface.TextEncoding;
		}


		/// <summary>
		/// Writes the selected format's options under Export, in a child element named after its
		/// FormatID, creating either element when absent; a format with FormatID X ends up as
		/// Export/X. The Export element is written back only if the plug-in put attributes or
		/// content into its node, so an empty result leaves the config file unchanged.
		/// </summary>
		private void SaveSelectedExportSettings()
		{
            IPlugInFileFormat objFileFormatPlugIn = this.cmbNative.SelectedItem as IPlugInFileFormat;
			ConfigFile objConfigFile = new ConfigFile();

			XmlElement objExportNode = objConfigFile.GetXMLElement("Export");
			if (objExportNode == null)
			{
				objExportNode = objConfigFile.CreateElement("Export");
			}

			// GetElementsByTagName searches all descendants, and the first match is used.
			XmlNodeList objNodeList	= objExportNode.GetElementsByTagName(objFileFormatPlugIn.FormatID);

			XmlElement objSelectedPlugInNode = objNodeList.Count > 0 ? objNodeList[0] as XmlElement : null;
			if (objSelectedPlugInNode == null)
			{
				// Create new element and append.
				objSelectedPlugInNode = objExportNode.AppendChild(objConfigFile.CreateElement(objFileFormatPlugIn.FormatID)) as XmlElement;
			}
			
			// Save selected Export settings...
			objFileFormatPlugIn.SaveSettings(objSelectedPlugInNode);

			// Save settings if appropriate
			if (objSelectedPlugInNode.HasAttributes || !objSelectedPlugInNode.IsEmpty)
			{
				objConfigFile.SetXMLElement(objExportNode);
			}
		}

		/// <summary>
		/// Toggles only the format list, folder button, path and encoding; the advanced button and
		/// object grid are left as they are.
		/// </summary>
		private void CheckAutoExportOn(bool a_blnEnabled)
		{
			this.cmbNative.Enabled = a_blnEnabled;
			btnFilename.Enabled = a_blnEnabled;
			this.txtPath.Enabled = a_blnEnabled;
			this.cmbEncoding.Enabled = a_blnEnabled;
		}

		/// <summary>
		/// Returns the object when its type is one of the requested type flags, otherwise null.
		/// </summary>
		private PWObject HasData(PWObject a_objPWObject, object a_eObjectType)
		{
			ObjectType objObjectType = (ObjectType)a_eObjectType;
			// The type is tested as a bit mask, so any shared flag is enough; a zero mask returns
			// null for every object.
			if ((a_objPWObject.DataObjectType & objObjectType) == 0)
			{
				return null;
			}
			return a_objPWObject;
		}

        /// <summary>
        /// Copies the interface's export plug-ins into an array in list order and gives each its
        /// saved config settings, or the interface's path when it has none. It also syncs the
        /// checkbox and dependent controls to the stored enabled state, which raises CheckedChanged
        /// when the value changes.
        /// </summary>
        public IPlugInFileFormat[] GetAvailableFileFormats()
        {
            ArrayList arlExportPlugIns = m_objAutoExportInterface.m_arlExportPlugIns;
            int iIndex = 0;
            IPlugInFileFormat[] arrayPlugInFileFormats = new IPlugInFileFormat[arlExportPlugIns.Count];

            // Build an array of the available IPlugInFileFormats
            foreach (IPlugInFileFormat objExportPlugIn in arlExportPlugIns)
            {
                arrayPlugInFileFormats[iIndex++] = objExportPlugIn;
            }

            // update format list with settings from config file
            ConfigFile objConfigFile = new ConfigFile();
            XmlElement objExportNode = objConfigFile.GetXMLElement("Export");
            if (objExportNode == null)
            {
                // A fresh element has no children, so every plug-in then takes the interface path.
                objExportNode = objConfigFile.CreateElement("Export");
            }

            foreach (IPlugInFileFormat objExportPlugIn in arrayPlugInFileFormats)
            {
                XmlNodeList objNodeList = objExportNode.GetElementsByTagName(objExportPlugIn.FormatID);
                if (objNodeList.Count > 0)
                {
                    // Restore previous export settings...
                    objExportPlugIn.GetSettings(objNodeList[0] as XmlElement);
                }
                else 
                    objExportPlugIn.OutputPath = m_objAutoExportInterface.Path;
            }
            CheckAutoExportOn(m_objAutoExportInterface.Enabled);
            chkEnabled.Checked = m_objAutoExportInterface.Enabled;
            return arrayPlugInFileFormats;
        }

		/// <summary>
		/// Checks only while the selected format has FormatID SERCK. The site is the object itself
		/// or, for types ordered after Site, its associated site; other types pass unchecked. The
		/// site name's first two characters must parse to 1 to 99 and the next three to 1 to 255:
		/// 42200North passes, 42300x fails on 300, and AB123 fails because parsing throws. A
		/// failing object is returned after a message naming its site; otherwise null is returned.
		/// </summary>
		private PWObject CheckExportObject(PWObject a_objPWObject, object a_objDummy, bool bPWObjectStart)
		{
			PWObject PWObjectNoComply = null;

			if (this.cmbNative.SelectedItem != null && (this.cmbNative.SelectedItem as IPlugInFileFormat).FormatID == "SERCK")
			{
				PWObject objObjectGroup = null;	
				if (a_objPWObject.DataObjectType == ObjectType.Site)
				{
					objObjectGroup = a_objPWObject;
				}
				else if (a_objPWObject.DataObjectType > ObjectType.Site)
				{
					objObjectGroup = DataBaseLibrary.DataBase.GetAssociatedSite(a_objPWObject);
				}

				if (objObjectGroup != null)
				{
					bool isSERCK = false;
					// Names shorter than five characters leave isSERCK false.
					if (objObjectGroup.Name.Length >= 5)
					{
						try
						{
							int first = int.Parse(objObjectGroup.Name.Substring(0,2));
							int second = int.Parse(objObjectGroup.Name.Substring(2,3));
							isSERCK = (first >= 1 && first <= 99 && second >= 1 && second <=255);
						}
						catch
						{
						}
					}
					if (!isSERCK)
					{
						PWObjectNoComply = a_objPWObject;
						MessageBox.Show(objObjectGroup.Name + " " + resourceManager.GetString("srSerckError"));
					}
				}
			}
			return PWObjectNoComply;
		}

		/// <summary>
		/// Null objects are ignored.
		/// </summary>
		public void AddItem(PWObject objPWObject)
		{
			if (objPWObject != null)
			{
				this.samRange.AddItem(objPWObject);
			}
		}

		/// <summary>
		/// Shows the localised error word as caption and as prefix to the exception message.
		/// </summary>
		private	void ShowError(Exception e)
		{
			MessageBox.Show(string.Format("{0}: {1}", resourceManager.GetString("srError"), e.Message), 
				resourceManager.GetString("srError"), MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
		}
		#endregion
	}
}
