/*
 * Lets the user drop data objects into a sample grid, pick an export format plug-in, output folder
 * and text encoding, and export every item. Format plug-ins are fetched once from the host when
 * the form is built. Each change in the grid's item count rebuilds the format list, keeping only
 * plug-ins that support a type present in the grid and restoring their paths and settings from the
 * config file's Export section. Exporting counts Trend objects to size the progress bar, then
 * hands each top-level item to the chosen plug-in and saves the choices back to the config file.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Text;

using System.IO;
using SamRange;
using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using Valmebex.Utilities;
using System.Xml;


namespace DalleRex.Export
{
	/// <summary>
	/// Thrown when the chosen format has no output path; its message reaches the user through
	/// ShowError.
	/// </summary>
	public class ExportException : System.ApplicationException
	{
		public ExportException(string astrMessage) : base(astrMessage)
		{
		}

		public ExportException(string astrMessage, Exception ainnerException) : base(astrMessage, ainnerException)
		{
		}
	}

	public class ExportDataForm : Form, IPlugInForm
	{
		/// <summary>
		/// Filled by GetExportPlugIns and read by InitControls to build the format list.
		/// </summary>
		private ArrayList m_arExportPlugIns;
		private Button btnExport;
		private GroupBox groupBox1;
		/// <summary>
		/// Wraps prgBar; btnAbort_Click sets its Abort flag.
		/// </summary>
		private PWProgressBar mobjProg;
		private System.Windows.Forms.ProgressBar prgBar;
		private Button btnAbort;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private SampleGridControl samRange;
		private Label label2;
		internal ComboBox cmbNative;
		private Label label1;
		private TextBox txtPath;
		private Button btnFilename;
		private Button btnAdvanced;
		private ComboBox cmbEncoding;
		private Label lblEncoding;
		/// <summary>
		/// Replaced at construction by the config value Export/path, and given to any format that
		/// has no saved element of its own.
		/// </summary>
		private string m_strDefaultExportPath="C:\\DalleRex\\Export";

		private PWStatusBarPanel m_objProgressStatusBarPanel;
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Export.Language", System.Reflection.Assembly.GetExecutingAssembly());
		private IPlugBI m_objSourcePlugIn;

		public ExportDataForm(IPlugBI objSourcePlugIn) : this(objSourcePlugIn, null)
		{
		}

		/// <summary>
		/// Controls must exist before they are touched, so InitializeComponent runs first.
		/// </summary>
		public ExportDataForm(IPlugBI objSourcePlugIn, PWObject objPWObject)
		{
			m_objSourcePlugIn=objSourcePlugIn;
			InitializeComponent();

			//Button Views are automatically disabled until valid objects are dragged.
			this.btnExport.Enabled=false;

			mobjProg = new PWProgressBar(prgBar);

			ConfigFile objConfigFile=new Valmebex.Utilities.ConfigFile();
			m_strDefaultExportPath=objConfigFile.GetString("Export", "path", m_strDefaultExportPath);
			string name=objConfigFile.GetString("Export", "format", "");
			samRange.m_objHost=objSourcePlugIn.Host;
			
			// InitControls reads the plug-in list whenever the grid's item count changes, so the
			// list is fetched before AddItem puts the first object into the grid.
			GetExportPlugIns();


			AddItem(objPWObject);

			// The saved format is applied after AddItem, once the combo may have been bound to the
			// matching formats.
			if (name!="")
				cmbNative.SelectedValue=name;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDataForm));
			this.btnExport = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.samRange = new SamRange.SampleGridControl();
			this.prgBar = new System.Windows.Forms.ProgressBar();
			this.btnAbort = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbNative = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnFilename = new System.Windows.Forms.Button();
			this.btnAdvanced = new System.Windows.Forms.Button();
			this.cmbEncoding = new System.Windows.Forms.ComboBox();
			this.lblEncoding = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnExport
			// 
			resources.ApplyResources(this.btnExport, "btnExport");
			this.btnExport.Name = "btnExport";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.samRange);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// samRange
			// 
			this.samRange.AllowDrop = true;
			resources.ApplyResources(this.samRange, "samRange");
			this.samRange.CaptionText = "";
			this.samRange.DateColumns = true;
			this.samRange.Name = "samRange";
			this.samRange.Repaint = true;
			this.samRange.ListCountChanged += new SamRange.SampleGridControlListCountChangeEventHandler(this.samRange_ListCountChanged);
			// 
			// prgBar
			// 
			resources.ApplyResources(this.prgBar, "prgBar");
			this.prgBar.Name = "prgBar";
			// 
			// btnAbort
			// 
			resources.ApplyResources(this.btnAbort, "btnAbort");
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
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
			this.label1.ForeColor = System.Drawing.SystemColors.ControlDark;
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
			// btnAdvanced
			// 
			resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
			this.btnAdvanced.Name = "btnAdvanced";
			this.btnAdvanced.Click += new System.EventHandler(this.btnAdvanced_Click);
			// 
			// cmbEncoding
			// 
			resources.ApplyResources(this.cmbEncoding, "cmbEncoding");
			this.cmbEncoding.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEncoding.Name = "cmbEncoding";
			// 
			// lblEncoding
			// 
			resources.ApplyResources(this.lblEncoding, "lblEncoding");
			this.lblEncoding.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lblEncoding.Name = "lblEncoding";
			// 
			// ExportDataForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cmbEncoding);
			this.Controls.Add(this.lblEncoding);
			this.Controls.Add(this.btnAdvanced);
			this.Controls.Add(this.txtPath);
			this.Controls.Add(this.btnFilename);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cmbNative);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnAbort);
			this.Controls.Add(this.prgBar);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnExport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.Name = "ExportDataForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmExportData_Closing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#region "IPlugInForm.Members"

		#region "Properties"

		IPlugBI IPlugInForm.SourcePlugIn {get{return m_objSourcePlugIn;}}

		bool IPlugInForm.CloseAfterCreate {get{return false;}}

		/// <summary>
		/// Each read builds a new panel whose width is the measured text width plus 4 pixels; the
		/// temporary status bar and graphics exist only for measuring.
		/// </summary>
		PWStatusBarPanel[] IPlugInForm.StatusBarPanels {
			get
			{
				m_objProgressStatusBarPanel=new PWStatusBarPanel();
				using (StatusBar objStatusBar=new StatusBar())
				using (Graphics objGraphics=objStatusBar.CreateGraphics())
				{
					m_objProgressStatusBarPanel.Text=resourceManager.GetString("srDragDropExport");
					m_objProgressStatusBarPanel.Width=(int)objGraphics.MeasureString(
						m_objProgressStatusBarPanel.Text, 
						objStatusBar.Font).Width+4;
				}

				return new PWStatusBarPanel[]{m_objProgressStatusBarPanel};
			}
		}

		PWToolBar[] IPlugInForm.ToolBars {get{return null;}}

		PWTabPage[] IPlugInForm.PropertyPages {get{return null;}}

		#endregion

		#region "Methods"

		void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}
		#endregion

		#endregion

		#region "Private Event Handlers"

		/// <summary>
		/// The chosen folder is stored on the selected format plug-in, so each format keeps its own
		/// output path.
		/// </summary>
		private void btnFilename_Click(object sender, System.EventArgs e)
		{
			try 
			{
				FolderBrowserDialog objDialog=new FolderBrowserDialog();

				IPlugInFileFormat objPlugIn=cmbNative.SelectedItem as IPlugInFileFormat;
				if (objDialog.ShowDialog()==DialogResult.OK)
				{
					objPlugIn.OutputPath=objDialog.SelectedPath;
					txtPath.Text=objPlugIn.OutputPath;
				}
			} 
			catch (Exception ex) 
			{
				ShowError(ex);
			}
		}

		/// <summary>
		/// Counter of Trend objects, reset and filled at the start of each export, and used as the
		/// progress bar maximum.
		/// </summary>
		private int m_intNumberOfFiles=0;

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			m_intNumberOfFiles=0;
			prgBar.Value=0;
			Cursor savedCursor = Cursor.Current;

			try
			{
				if (samRange.Items.Count > 0)
				{
					//Find out how many files we are going to export.
					foreach(PWObject objPWO in samRange.Items)
						objPWO.RecurseObjects(new PWObject.RecurseObjectsHandler(this.NumberOfFilesToExport), null);

					// For example, two dropped items holding three Trend objects in all give a
					// maximum of 3.
					prgBar.Maximum = m_intNumberOfFiles;

					Cursor.Current = Cursors.WaitCursor;
					btnExport.Enabled = false;
					samRange.StartEndSort();

					IPlugInFileFormat objExportPlugIn = cmbNative.SelectedItem as IPlugInFileFormat;

					// An empty path raises ExportException, which the catch below shows to the
					// user.
					if (objExportPlugIn.OutputPath.Length > 0)
					{
						if (!System.IO.Directory.Exists(objExportPlugIn.OutputPath))
							System.IO.Directory.CreateDirectory(objExportPlugIn.OutputPath);

						objExportPlugIn.TextEncoding=cmbEncoding.SelectedItem as Encoding;

						// Settings are saved before any file is written, so they persist even if
						// an export later throws.
						SaveSelectedExportSettings();

						int intNumberOfFilesCreated=0;

						foreach(PWObject objI in samRange.Items)
						{
							// ExportObject returns how many files it created for the item; the
							// total drives the progress bar and the final message.
							intNumberOfFilesCreated+=objExportPlugIn.ExportObject(objI, m_objSourcePlugIn);

							// The count of created files can exceed the Trend count; with maximum
							// 3 and a total of 4 the bar stays at 3 instead of receiving an
							// out-of-range value.
							if(intNumberOfFilesCreated<=prgBar.Maximum)
								prgBar.Value=intNumberOfFilesCreated;
						}

						MessageBox.Show((intNumberOfFilesCreated==1)?resourceManager.GetString("sr1FileExported"):string.Format(resourceManager.GetString("srFilesExported"), intNumberOfFilesCreated));
						prgBar.Value=0;
					}
					else
						throw new ExportException(resourceManager.GetString("srLocationsEmpty"));
				}
				else
					MessageBox.Show(resourceManager.GetString("srNoRangesSelected"));
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
			finally 
			{
				// Runs on every path, including errors and an empty grid, so the cursor and button
				// are always restored.
				Cursor.Current = savedCursor;
				btnExport.Enabled = true;
			}
		}

		/// <summary>
		/// RecurseObjects handler that counts Trend objects; it returns null for every object, so
		/// counting is its only effect.
		/// </summary>
		private PWObject NumberOfFilesToExport(PWObject a_objPWObject, object a_objdata)
		{
			if (a_objPWObject.DataObjectType == ObjectType.Trend)
			{
				m_intNumberOfFiles++;
			}
			return null;
		}

		private void frmExportData_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			samRange.Clear();
			txtPath.Text = "";
		}

		/// <summary>
		/// Settings are stored only when the plug-in's advanced dialog returns OK.
		/// </summary>
		private void btnAdvanced_Click(object sender, System.EventArgs e)
		{
			IPlugInFileFormat objExportPlugIn=cmbNative.SelectedItem as IPlugInFileFormat;
			if (objExportPlugIn.ShowAdvancedExportOptions(this, false)==DialogResult.OK)
				SaveSelectedExportSettings();
		}

		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			mobjProg.Abort = true;
			btnAbort.Enabled = false;
		}

		/// <summary>
		/// SelectedItem can be null while the combo is rebound, so it is checked before use.
		/// </summary>
		private void cmbNative_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (cmbNative.SelectedItem != null)
			{
				btnAdvanced.Enabled=(cmbNative.SelectedItem as IPlugInFileFormat).EnableAdvancedExportOptions;
				txtPath.Text = (cmbNative.SelectedItem as IPlugInFileFormat).OutputPath;
			}
		}
		#endregion


		/// <summary>
		/// Every change in item count rebuilds the format list; Export stays enabled only while the
		/// grid holds items.
		/// </summary>
		private void samRange_ListCountChanged(object sender, SampleGridControlListCountChangeEventArgs e)
		{
			this.InitControls();
			SampleGridControl objSender = (SampleGridControl)sender;
			this.btnExport.Enabled = (objSender.Items.Count > 0);
		}

		/// <summary>
		/// Asks the host with the getimportexportplugins command and takes the ArgOut of the first
		/// returned command that has one.
		/// </summary>
		private void GetExportPlugIns()
		{
			ArrayList arCommands;
			m_objSourcePlugIn.Host.ExecuteReturn(new PlugCmd(m_objSourcePlugIn, "", "getimportexportplugins", null), out arCommands);

			foreach(PlugCmd objCmd in arCommands)
			{
				if (objCmd.ArgOut!= null)
				{
					m_arExportPlugIns=objCmd.ArgOut as ArrayList;          
					break;
				}
			}
		}

		/// <summary>
		/// InitControls passes each format's SupportedObjectTypes as the data argument; a non-null
		/// result marks that format as usable.
		/// </summary>
		private PWObject HasData(PWObject a_objPWObject, object a_eObjectType)
		{
			ObjectType objType =(ObjectType)a_eObjectType;
			// ObjectType is tested as flags, and the object's type must be one of the requested
			// flags. For example, a request of A|B against an object of type A gives the object.
			if ((a_objPWObject.DataObjectType & objType)==0)
				return null;
			return a_objPWObject;
		}

		/// <summary>
		/// Rebuilds both combos from the current grid contents and the config file.
		/// </summary>
		public void InitControls()
		{
			Cursor objSavedCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			// Sized for every plug-in, while intCount counts how many match; with 5 plug-ins and 2
			// matches, arFiles below gets length 2.
			IPlugInFileFormat[] arFormats = new IPlugInFileFormat[m_arExportPlugIns.Count];

			int intCount = 0;
			for (int i=0;i<arFormats.Length;i++)
			{
				IPlugInFileFormat objFormat = m_arExportPlugIns[i] as IPlugInFileFormat;
				foreach (PWObject objPWO in samRange.Items)
				{
					PWObject objRes = objPWO.RecurseObjects(new PWObject.RecurseObjectsHandler(HasData), objFormat.SupportedObjectTypes);

					if (objRes != null)
					{
						arFormats[intCount++] = objFormat;
						// Stops at the first item with a matching object, so each format is added
						// at most once.
						break;
					}
				}
			}

			IPlugInFileFormat[] arFiles = new IPlugInFileFormat[intCount];

			System.Array.Copy(arFormats, 0, arFiles, 0, arFiles.Length);
			ConfigFile objFile = new ConfigFile();
			XmlElement element = objFile.GetXMLElement("Export");
			if (element == null)
				element = objFile.CreateElement("Export");

			foreach(IPlugInFileFormat objI in arFiles)
			{
				// The child named by FormatID holds the path attribute and the plug-in's own
				// settings, as written by SaveSelectedExportSettings.
				XmlNodeList xmlNodes = element.GetElementsByTagName(objI.FormatID);
				if (xmlNodes.Count > 0)
				{
					XmlAttribute objPath = (xmlNodes[0] as XmlElement).Attributes["path"];
					if (objPath != null)
						objI.OutputPath = objPath.Value;
					// GetSettings runs even when the path attribute is absent, and the path then
					// stays as it was.
					objI.GetSettings(xmlNodes[0] as XmlElement);
				}
				else
					objI.OutputPath = m_strDefaultExportPath;
			}

			// The selection is read before DataSource is rebound, because rebinding resets it. With
			// nothing selected yet, the saved format is selected.
			string strSavedExportName = (cmbNative.SelectedValue as string) ?? objFile.GetString("Export", "format", null);
			cmbNative.ValueMember = "FormatID";
			cmbNative.DisplayMember= "DisplayName";
			cmbNative.DataSource = arFiles;
			if (strSavedExportName != null)
				cmbNative.SelectedValue = strSavedExportName;


			Encoding[] encodings = {
									   Encoding.Default,
									   Encoding.ASCII,
									   Encoding.UTF7,
									   Encoding.UTF8,
									   Encoding.Unicode,
									   Encoding.UTF32


								   };
			this.cmbEncoding.DisplayMember="EncodingName";
			this.cmbEncoding.DataSource=encodings;
			// The HeaderName stored by SaveSelectedExportSettings is turned back into an Encoding,
			// with the system default as fallback.
			Encoding selectedEncoding=System.Text.Encoding.GetEncoding(objFile.GetString("Export", "TextEncoding", Encoding.Default.HeaderName));
			this.cmbEncoding.SelectedItem=selectedEncoding;

			Cursor.Current=objSavedCursor;

		}

		/// <summary>
		/// A null object is ignored, which is what the single-argument constructor relies on.
		/// </summary>
		public void AddItem(PWObject objPWObject)
		{
			if (objPWObject != null)
				samRange.AddItem(objPWObject);
		}

		private void ShowError(Exception e)
		{
			MessageBox.Show(String.Format("{0}: {1}", resourceManager.GetString("srError"), e.Message), resourceManager.GetString("srError"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Writes the selected format's path and plug-in settings under a child of Export named by
		/// its FormatID, then records that format and the chosen encoding as the defaults for the
		/// next session.
		/// </summary>
		private void SaveSelectedExportSettings()
		{
			IPlugInFileFormat objExportPlugIn = cmbNative.SelectedItem as IPlugInFileFormat;
			Valmebex.Utilities.ConfigFile objFile = new Valmebex.Utilities.ConfigFile();
			XmlElement element = objFile.GetXMLElement("Export");

			if (element == null)
				element = objFile.CreateElement("Export");

			XmlNodeList nodes = element.GetElementsByTagName(objExportPlugIn.FormatID);
			XmlElement exportFormatElement = nodes.Count > 0 ? nodes[0] as XmlElement : null;

			if (exportFormatElement == null)
				exportFormatElement = element.AppendChild(objFile.CreateElement(objExportPlugIn.FormatID)) as XmlElement;

			exportFormatElement.SetAttribute("path", objExportPlugIn.OutputPath);
			objExportPlugIn.SaveSettings(exportFormatElement);

			if (exportFormatElement.HasAttributes || !exportFormatElement.IsEmpty)
				objFile.SetXMLElement(element);

			objFile.SetString("Export", "format", objExportPlugIn.FormatID);
			// InitControls reads this HeaderName back with Encoding.GetEncoding.
			objFile.SetString("Export", "TextEncoding", (this.cmbEncoding.SelectedItem as Encoding).HeaderName);
		}
	}
}
