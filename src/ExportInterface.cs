/*
 * Generic export plug-in for the host: it offers an export menu item and a context menu item. It
 * opens the export-data form either from the menu or when the host sends it an object. Form
 * creation goes through the host's CreatePlugInForm, which calls back into CreateForm with the
 * form ID. Init, Term and ApplyProperties do nothing, and Support rejects every action.
 */
using System;
using System.Resources;
using DalleRex.PlugIn;
using System.Windows.Forms;

namespace DalleRex.Export
{
    public class ExportInterface : IPlugBI
	{
		#region Constructors
		public ExportInterface()
		{
		}
		#endregion
		#region Attributes
		/// <summary>
		/// Form IDs passed to the host as integers; ExportData is 0.
		/// </summary>
		private enum FormID
		{
			ExportData,
		}
		static ResourceManager resourceManager = new ResourceManager("Export.Language", System.Reflection.Assembly.GetExecutingAssembly());
		IHostBI m_objHost;
		#endregion

		#region IPlugBI Members

		string IPlugBI.PlugID
		{
			get{return "Export";}
		}

		string IPlugBI.Name
		{
			get{return "Exporter (Generic)";}
		}

		string IPlugBI.Version
		{
			get{return "1.0.0.0";}
		}

		IHostBI IPlugBI.Host
		{
			get{return m_objHost;}
			set{m_objHost = value;}
		}

		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
			//no action required
		}

		void IPlugBI.Term()
		{
			//no action required
		}

		/// <summary>
		/// Only ExportData is mapped, with the data argument cast to PWObject; any other ID yields
		/// null.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm	objFormResult = null;

			FormID lPlugInFormID = (FormID)iPlugInFormID;

			if (lPlugInFormID == FormID.ExportData)
			{
				objFormResult = new ExportDataForm(this, (CommonData.PWObject)objData);
			}

			return objFormResult;
		}

		/// <summary>
		/// Handles only the sentpwobject command: the host creates the export form with the object
		/// as data, the object is added to it, and true is returned; any other command returns
		/// false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
            bool blnResult = false;  // Assume the worst

            switch (a_objPlugCommand.Cmd)
            {
                case "sentpwobject":

                    ExportDataForm objExportDataForm = m_objHost.CreatePlugInForm(this, (int)FormID.ExportData, (CommonData.PWObject)a_objPlugCommand.ArgIn,
                        PlugInFormFlags.None) as ExportDataForm;
                    objExportDataForm.AddItem((CommonData.PWObject)a_objPlugCommand.ArgIn);
                    blnResult = true;
                    break;

            }


			return blnResult;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
			//no action required
		}



		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get
			{
				return null;
			}
		}

		PWToolBar[] IPlugBI.ToolBars
		{
			get
			{
				return null;
			}
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get
			{
				// A new menu item with its click handler is built on every read.
				PWMenuItem	objMenuRoot = new PWMenuItem(resourceManager.GetString("srExportData"), resourceManager.GetString("srImportExport"), this);
				objMenuRoot.Click += new System.EventHandler(mnuExport_Click);

				return new PWMenuItem[]{ objMenuRoot };
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerFamily, CommonData.PWObject objPWObject)
		{
			// Both arguments are ignored; one export entry is always offered.
			return new PWContextMenuItem[] { new PWContextMenuItem(resourceManager.GetString("srExportData"), CommonData.ObjectType.ePlugInData, this)};
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region Private Methods
		/// <summary>
		/// A null sender does nothing. Failures while the host opens the form are rethrown as
		/// ExportException with a localised message, keeping the original as inner exception.
		/// </summary>
		private void mnuExport_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (sender != null)
				{
					m_objHost.CreatePlugInForm(this, (int)FormID.ExportData, null, PlugInFormFlags.None);
				}
			}
			catch (Exception exc)
			{
				throw new ExportException(resourceManager.GetString("srErrorInitialisingDialog"), exc);
			}
		}
		#endregion
	}
}
