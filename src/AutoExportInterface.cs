/*
 * Automatically exports logger data through a chosen file-format export plug-in whenever the
 * database reports new, renamed or removed objects. Init fetches the export plug-ins from the host
 * and subscribes to database events. Each finished database build calls LoadSettings, which
 * restores the path, format, encoding, tracked objects and the enabled flag, then starts or stops
 * a worker thread. The new-data handler queues each event with a FileAction, and the worker runs
 * StartExport for every item it takes off the queue. If the format can export everything, objects
 * go straight to the plug-in; otherwise only objects under a tracked AutoExportObject are
 * exported, and their last exported end time is kept in an AutoExportConfig stored in the
 * database.
 */
using System;
using DalleRex.CommonData;
using System.Collections;
using System.Windows.Forms;
using DalleRex.PlugIn;
using System.Reflection;
using DalleRex.DataBaseLibrary;
using System.IO;
using System.Threading;
using Valmebex.Utilities;
using System.Xml;
using System.Resources;
using System.Text;
using DalleRex.CommonLib;

namespace DalleRex.Export
{
	/// <summary>
	/// Host-facing plug-in. The host must assign Host before calling Init, because Init uses it to
	/// fetch plug-ins and the database.
	/// </summary>
	public class AutoExportInterface : IPlugBI
	{
        /// <summary>
        /// Holds two-element arrays of {UpdatePWObjectEventArgs, FileAction}. The database new-data
        /// handler puts items here, ExportDataArrived takes them off on the worker thread, and Term
        /// disposes the queue.
        /// </summary>
        ThreadMessageQueue<object> queueExport = new ThreadMessageQueue<object>();

		/// <summary>
		/// Supplies the localized menu texts, context-menu text and messages, read from the
		/// "Export.Language" resources of this assembly.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("Export.Language", Assembly.GetExecutingAssembly());
	    private DataBase m_objDatabase;
	    /// <summary>
	    /// Set by ExportObject only after a successful tracked export, and cleared at the start of
	    /// each StartExport call. A non-null value at the end of StartExport means the config is
	    /// written back to the database.
	    /// </summary>
	    private AutoExportConfig m_autoExportConfig;
        private bool m_blnEnabled;
		/// <summary>
		/// Filled by GetExportPlugIns during Init. The Format setter enumerates this list, so
		/// setting Format before Init, or when the host returned no list, throws
		/// NullReferenceException.
		/// </summary>
		public ArrayList m_arlExportPlugIns;

		private enum FormID { AutoExportData };

		/// <summary>
		/// Holds the AutoExportObject entries that decide what is exported when the format cannot
		/// export everything. LoadSettings rebuilds it, SaveSettings writes it out, AddItem appends
		/// to it, and the rename and remove handlers edit it.
		/// </summary>
		public ArrayList AutoExportObjects = new ArrayList();
		public IPlugInFileFormat m_objFileFormatPlugIn;
		public string Format
		{
			set
			{
                // Locked so a change of format cannot happen while the worker or an event handler
                // is using the selected plug-in.
                lock (this)
                {
                    // The selection is cleared first, so a value that matches no plug-in leaves no
                    // format selected.
                    m_objFileFormatPlugIn = null;
                    foreach (IPlugInFileFormat objPlugIn in m_arlExportPlugIns)
                    {
                        // Spaces are removed only from the given value, and case is ignored on
                        // both sides. For example, "csv file" matches FormatID "CSVFile".
                        if (objPlugIn.FormatID.ToUpper() == value.Replace(" ", "").ToUpper())
                        {
                            m_objFileFormatPlugIn = objPlugIn;
                            break;
                        }
                    }
                }
			}
			get 
			{ 
                // With no plug-in selected the getter returns "", and SaveSettings stores that
                // empty value as the format.
                if (m_objFileFormatPlugIn == null)
                {
                    return "";
                }

                return m_objFileFormatPlugIn.FormatID; 
			
			}
		}

		/// <summary>
		/// Folder the exports are written to. It is copied into the plug-in's OutputPath at the
		/// start of each StartExport, and temporarily in the removing handler.
		/// </summary>
		public string Path = "";

		private bool m_blnRenameUpdate;
		int m_intNumberOfExports = 0;
		/// <summary>
		/// ExportObjects advances this form once per exported object, but only while
		/// m_blnShowProgress is true.
		/// </summary>
		private ProgressForm m_objProgressForm;
		bool m_blnShowProgress;

		/// <summary>
		/// Read by the event handlers and by CheckAutoExportThread. Setting it does not start or
		/// stop the worker by itself; that happens only when LoadSettings or SaveSettings calls
		/// CheckAutoExportThread.
		/// </summary>
		public bool Enabled
		{
			get{return m_blnEnabled;}
            set { m_blnEnabled = value; }
		}

		/// <summary>
		/// Passed to the plug-in before each StartExport. SaveSettings reads its HeaderName, so it
		/// must be set, normally by LoadSettings, before settings are saved.
		/// </summary>
		public Encoding TextEncoding { get; set; }



		//-----------------------------------------------------------------------------

		#region IPlugBI interface properties

		string IPlugBI.PlugID
		{
			get {return "AutoExport";}
		}

		string IPlugBI.Name
		{
			get {return "Exporter (Automatic)";}
		}

		string IPlugBI.Version
		{
			// Reports the version number of the assembly this plug-in is built into.
			get {return Assembly.GetExecutingAssembly().GetName().Version.ToString();}
		}

		IHostBI m_objHost;
		IHostBI IPlugBI.Host
		{
			get{return m_objHost;}
			set{m_objHost = value;}
		}

		#endregion

		#region IPlugBI interface methods

		/// <summary>
		/// This plug-in claims support for no action.
		/// </summary>
		bool IPlugBI.Support(string strAction) 
		{
			return false; 
		}

		/// <summary>
		/// Worker thread that runs ExportDataArrived. It stays null until CheckAutoExportThread
		/// first runs while the plug-in is enabled.
		/// </summary>
		Thread threadAutoExport = null;

		/// <summary>
		/// GetExportPlugIns runs first so the plug-in list exists before any build-finish event
		/// calls LoadSettings and sets Format.
		/// </summary>
		void IPlugBI.Init()
		{
			GetExportPlugIns();

			// The host's database must be a DataBase. Otherwise the cast gives null and the first
			// event subscription below throws.
			m_objDatabase = m_objHost.GetAppInfo().Database as DataBase;

			m_objDatabase.OnBuildDatabaseStartEventHandler +=
				new BuildDatabaseStartEventHandler(objDatabase_OnBuildDatabaseStartEventHandler);
			m_objDatabase.OnBuildDatabaseFinishEventHandler += 
				new BuildDatabaseFinishEventHandler(AutoExportInterface_OnBuildDatabaseFinishEventHandler);

			m_objDatabase.OnRenamePWObjectEventHandler +=
				new RenamePWObjectEventHandler(objDatabase_OnRenamePWObjectEventHandler);
			m_objDatabase.OnRemovePWObjectEventHandler +=
				new RemovePWObjectEventHandler(objDatabase_OnRemovePWObjectEventHandler);
			m_objDatabase.OnExportDataPostPWObjectCreationEventHandler +=
				new ExportDataPostPWObjectCreationEventHandler(m_objDatabase_OnExportDataPostPWObjectCreationEventHandler);
			m_objDatabase.OnRemovingPWObjectEventHandler +=
				new RemovingPWObjectEventHandler(objDatabase_OnRemovingPWObjectEventHandler);


		}

		bool m_Exit = false;
		/// <summary>
		/// Setting m_Exit makes the worker loop end after its current Get returns. The same
		/// handlers are unsubscribed with new delegate instances, which works because delegates
		/// compare equal by target and method.
		/// </summary>
		void IPlugBI.Term()
		{
            m_Exit = true;
            queueExport.Dispose();

            if (m_objDatabase != null)
            {
                m_objDatabase.OnBuildDatabaseStartEventHandler -=
                    new BuildDatabaseStartEventHandler(objDatabase_OnBuildDatabaseStartEventHandler);
                m_objDatabase.OnBuildDatabaseFinishEventHandler -=
                    new BuildDatabaseFinishEventHandler(AutoExportInterface_OnBuildDatabaseFinishEventHandler);

				m_objDatabase.OnRenamePWObjectEventHandler -=
					new RenamePWObjectEventHandler(objDatabase_OnRenamePWObjectEventHandler);
				m_objDatabase.OnRemovePWObjectEventHandler -=
					new RemovePWObjectEventHandler(objDatabase_OnRemovePWObjectEventHandler);
                m_objDatabase.OnExportDataPostPWObjectCreationEventHandler -=
                    new ExportDataPostPWObjectCreationEventHandler(m_objDatabase_OnExportDataPostPWObjectCreationEventHandler);
				m_objDatabase.OnRemovingPWObjectEventHandler -=
					new RemovingPWObjectEventHandler(objDatabase_OnRemovingPWObjectEventHandler);
			}
        }

		/// <summary>
		/// Only FormID.AutoExportData yields a form; any other ID returns null. objData is cast to
		/// PWObject, and the menu path passes null.
		/// </summary>
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData) 
		{ 
			IPlugInForm objForm = null;

			switch((FormID) iPlugInFormID)
			{
				case FormID.AutoExportData:
					objForm = new AutoExportForm(this, (PWObject)objData);
					break;
			}

			return objForm; 
		}

		/// <summary>
		/// Only the "sentpwobject" command is handled. It creates the export form through the host
		/// for ArgIn and adds ArgIn to it; every other command returns false.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand) 
		{
			bool blnRetVal = false;
			switch(a_objPlugCommand.Cmd)
			{
				case "sentpwobject":
					AutoExportForm objAutoExportForm = 
						m_objHost.CreatePlugInForm(this, (int) FormID.AutoExportData, 
							(PWObject)a_objPlugCommand.ArgIn, PlugInFormFlags.Modal) as AutoExportForm;
					objAutoExportForm.AddItem((PWObject)a_objPlugCommand.ArgIn);
					blnRetVal = true;

					break;
			}
			return blnRetVal;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e) {}
		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get {return null;}
		}
		PWToolBar[] IPlugBI.ToolBars
		{
			get {return null;}
		}

		PWMenuItem[] IPlugBI.MenuItems
		{
			get 
			{
				// The host places this item using the two resource strings as its text and menu
				// group.
				PWMenuItem mnuAutoExportMenu = new PWMenuItem(resourceManager.GetString("srAutoImportMenu"), 
					resourceManager.GetString("srImportExport"),
					this);
							
				// Hook up the event handler to the menu you just created
				// This is how your code knows the menu item is clicked
				mnuAutoExportMenu.Click += new EventHandler(mnuAutoExportClick);
								 
				PWMenuItem[] mnuItems = new PWMenuItem[] { mnuAutoExportMenu };
				return mnuItems;
			}
		}

		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
		{
            // Offered only in tracked mode, where a format is selected that cannot export
            // everything and the user chooses objects. Otherwise no context item is returned.
            if ((m_objFileFormatPlugIn != null) && (!m_objFileFormatPlugIn.CanExportAll))
            {
                PWContextMenuItem[] objPWContextMenuItems = 
					new PWContextMenuItem[] 
					{
						new PWContextMenuItem(resourceManager.GetString("srAutoExportContext"), ObjectType.AutoExportPoints, this) };
				return objPWContextMenuItems;
			}

            return null;
		}

		PWTabPage[] IPlugBI.PropertyPages
		{
			get {return null;}
		}
		#endregion

		#region Private functions

		/// <summary>
		/// Opens the export form with no object. Any failure is rethrown as an ExportException
		/// carrying a localized message and the original exception.
		/// </summary>
		void mnuAutoExportClick(object sender, System.EventArgs ea)
		{
			try
			{
				if (sender != null)
				{
					m_objHost.CreatePlugInForm(this, (int) FormID.AutoExportData, null); 
				}
			}
			catch(Exception exc)
			{
				throw new ExportException(resourceManager.GetString("srErrorInitialisingAutoDialog"), exc);
			}
		}

        /// <summary>
        /// Tracked-mode export of a single ChannelFile or EventDataCollection; other types do
        /// nothing. It loads the object's AutoExportConfig, creating one named after the parent if
        /// none exists. It finds or adds the logging-function entry named after the object, which
        /// holds the last exported end time. It exports only data that reaches that time, then
        /// advances the entry.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, LoggingFunction lfexistingdata, LoggingFunction lfnewdata,
            object a_objFileFormatPlugIn)
        {

            bool retVal = true;
            if ((a_objPWObject.DataObjectType == ObjectType.ChannelFile) ||
                (a_objPWObject.DataObjectType == ObjectType.EventDataCollection))
            {
                IPlugInFileFormat objFileFormatPlugIn = a_objFileFormatPlugIn as IPlugInFileFormat;
                PWObject objSiteLogger = a_objPWObject.Parent as PWObject;
                ExportInfo exportInfo = null;
                AutoExportConfig objAutoExportConfig = m_objDatabase.GetConfigData(a_objPWObject, typeof(AutoExportConfig)) as
                    AutoExportConfig;

                if (objAutoExportConfig == null)
                {
                    objAutoExportConfig = new AutoExportConfig(objSiteLogger.Name);
                }

                // Fills an empty SiteName from the parent when that parent is a Site. Otherwise
                // the name stays empty.
                if (objAutoExportConfig.SiteName == "")
                {

                    if (a_objPWObject.DataObjectType == ObjectType.Site)
                    {
                        objAutoExportConfig.SiteName = a_objPWObject.Name;
                    }
                    else if (a_objPWObject.Parent.DataObjectType == ObjectType.Site)
                    {
                        objAutoExportConfig.SiteName = a_objPWObject.Parent.Name;
                    }
                }
                AutoExportLoggingFunction objExportLoggingFunction = objAutoExportConfig.GetLoggingFunction(a_objPWObject.Name);
                if (objExportLoggingFunction == null)
                {
                    // ArrayList.Add returns the index of the new element, so indexing with it
                    // gives back the entry just added.
                    objExportLoggingFunction = objAutoExportConfig.ExportFunctions[objAutoExportConfig.ExportFunctions.Add
                        (new AutoExportLoggingFunction(a_objPWObject.Name))] as AutoExportLoggingFunction;
                }

                //if the data is already exported due to an export all run or due to multiple get alarm calls,skip the export
                retVal = (lfnewdata != null) && (lfnewdata.DataFinish >= objExportLoggingFunction.EndTime);

                // Without new data nothing is exported and the config is not handed on for saving.
                if (lfnewdata != null)
                {
                    if (retVal)
                    {
                        // Example: with a stored EndTime of 10:00 and new data from 09:00 to
                        // 10:30, the export covers 10:00 to 10:30. New data ending at 09:50 is
                        // skipped.
                        exportInfo = new ExportInfo();

                        // the new start of data will either be LastExportTime or the first data 
                        // point with a date later than the i_dtmLastExportTime - in other words 
                        // new data
                        exportInfo.StartTime = lfnewdata.DataStart < objExportLoggingFunction.EndTime ? objExportLoggingFunction.EndTime :
                            lfnewdata.DataStart;
                        exportInfo.FinishTime = lfnewdata.DataFinish;
                        exportInfo.currentPWObject = a_objPWObject;

                        // The format's settings come from the "Export" element of the
                        // parameterless ConfigFile, not the database-location file used by
                        // LoadSettings and SaveSettings. The first element named after the
                        // FormatID is applied before every export.
                        ConfigFile objConfigFile = new ConfigFile();
                        XmlElement objExportElm = (objConfigFile.GetXMLElement("Export"));
                        if (objExportElm != null)
                        {
                            XmlNodeList objNodeList = objExportElm.GetElementsByTagName(objFileFormatPlugIn.FormatID);
                            if (objNodeList.Count > 0)
                            {
                                objFileFormatPlugIn.GetSettings(objNodeList[0] as XmlElement);
                            }
                        }

                        // If this throws, the stored end time is not advanced and
                        // m_autoExportConfig stays null, so nothing is written back and the same
                        // range is tried again next time.
                        objFileFormatPlugIn.ExportObject(lfexistingdata, lfnewdata, exportInfo);

                        // If we got to here the export must have worked so we can update the time
                        //round the current date up to the nearest data interval, then subtract 
                        //one interval to get the export time. If we try to export the same data 
                        //it will be rounded up to the same point.
                        objExportLoggingFunction.UpdateDateTime(
                              lfnewdata.DataStart,
                              //Get the last exported data
                              DateTimeUtilities.RoundDateTimeDown(lfnewdata.DataFinish, lfnewdata.DataInterval).Add(
                                 lfnewdata.DataInterval));

                        // Handing the config on makes StartExport store it in the database after
                        // the export.
                        m_autoExportConfig = objAutoExportConfig;
                    }
                }
            }
            // Always returns null; StartExport ignores the result.
            return null;

        }

		#region objDatabase_OnBuildDatabaseStartEventHandler

		private void objDatabase_OnBuildDatabaseStartEventHandler(object sender, DataBaseBuildEventArgs e)
		{
		}

		/// <summary>
		/// Because LoadSettings ends by calling CheckAutoExportThread, each finished build also
		/// starts the worker when the settings say enabled.
		/// </summary>
		private void AutoExportInterface_OnBuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e)
		{
			//Load Setting agsin incase any plugins have loaded late.
			LoadSettings();
		}
		
		#endregion

		#region objDatabase_OnRenamePWObjectEventHandler

		/// <summary>
		/// In tracked mode, entries matching the old name (ignoring case) and the object's type are
		/// renamed and the settings saved; an empty OldName changes nothing. In export-all mode,
		/// allowed objects are exported at once on the calling thread. An empty OldName is sent as
		/// ExportRemoveObject, otherwise as RenameExportSingleObject.
		/// </summary>
		private void objDatabase_OnRenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e)
		{
            lock (this)
            {
                if (m_objFileFormatPlugIn != null)
                {
                    if (!m_objFileFormatPlugIn.CanExportAll)
                    {
                        if (e.OldName != "")
                        {
                            foreach (AutoExportObject aeo in AutoExportObjects)
                            {
                                if (aeo.Name.ToUpper() == e.OldName.ToUpper() &&
                                    aeo.ObjectType == e.PWObject.DataObjectType)
                                {
                                    aeo.Name = e.PWObject.Name;
                                }
                            }
                            SaveSettings();
                        }
                    }
                    else if (AllowedToProcessObject(e.PWObject, FileAction.ExportMultipleObjects))
                    {
                        if (e.OldName == "")
                        {
                            m_objFileFormatPlugIn.FileActionProperty = FileAction.ExportRemoveObject;
                        }
                        else
                        {
                            m_objFileFormatPlugIn.FileActionProperty = FileAction.RenameExportSingleObject;
                        }
                        m_objFileFormatPlugIn.ExportObject(e.PWObject, this);
                    }
                }
            }
		}


		#endregion

		#region objDatabase_OnRemovingPWObjectEventHandler

		/// <summary>
		/// Export-all mode only, and only while enabled. The object being removed is looked up by
		/// name, type and parent, then exported with ExportRemoveObject. If it is not found, a
		/// modeless warning names it.
		/// </summary>
		private void objDatabase_OnRemovingPWObjectEventHandler(object sender, PWObjectEventArgs e)
		{
            if (AllowedToProcessObject(e.PWObject, FileAction.ExportRemoveObject))
            {
                if (m_blnEnabled)
                {
                    if ((m_objFileFormatPlugIn != null) && m_objFileFormatPlugIn.CanExportAll)
                    {
                        lock (this)
                        {
                            m_objFileFormatPlugIn.FileActionProperty = FileAction.ExportRemoveObject;
                            // We need to find the actual object here cos the one we have been sent will have no children
                            PWObject objPWObject = m_objDatabase.FindObject(e.PWObject.Name,
                                e.PWObject.DataObjectType, e.PWObject.Parent as PWObject, false);

                            if (objPWObject != null)
                            {
                                string strOutputPathOld = m_objFileFormatPlugIn.OutputPath;
                                // Swap in the auto-export folder for this export only and put the
                                // previous OutputPath back afterwards, even when ExportObject throws.
                                m_objFileFormatPlugIn.OutputPath = Path;

                                try
                                {
                                    if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
                                    {
                                        Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);
                                    }

                                    m_objFileFormatPlugIn.ExportObject(objPWObject, this);
                                }
                                finally
                                {
                                    m_objFileFormatPlugIn.OutputPath = strOutputPathOld;
                                }
                            }
                            else
                            {
                                ModelessMessageBox.Show(string.Format("{0}\n{1}", e.PWObject.Name,
                                    resourceManager.GetString("srObjectNotFound")),
                                    "AutoExport - " + resourceManager.GetString("srWarning"), MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
                            }

                            // Saving also runs CheckAutoExportThread, so the worker is started or
                            // stopped to match Enabled.
                            SaveSettings();
                        }
                    }
                }
            }
		}

		#endregion

		#region objDatabase_OnRemovePWObjectEventHandler

		/// <summary>
		/// Tracked mode only. Every entry whose name matches ignoring case and whose type matches
		/// is dropped, and the settings are saved.
		/// </summary>
		private void objDatabase_OnRemovePWObjectEventHandler(object sender, PWObjectEventArgs e)
		{
			lock (this)
			{
				if ((m_objFileFormatPlugIn != null) && (!m_objFileFormatPlugIn.CanExportAll))
				{
					// Matches are collected first because removing from an ArrayList while
					// enumerating it throws InvalidOperationException.
					ArrayList arlRemoveItems = new ArrayList();
					foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
					{
						if (objAutoExportObject.Name.ToUpper() == e.PWObject.Name.ToUpper() &&
							objAutoExportObject.ObjectType == e.PWObject.DataObjectType)
						{
							arlRemoveItems.Add(objAutoExportObject);
						}
					}
					foreach (AutoExportObject objRemoveAutoExportObject in arlRemoveItems)
					{
                        AutoExportObjects.Remove(objRemoveAutoExportObject);
					}
					SaveSettings();
				}
			}			
		}

		#endregion

		#region m_objDatabase_OnExportDataPostPWObjectCreationEventHandler

		/// <summary>
		/// Runs for new data while enabled and not while DataBase.Initialising. For non-update
		/// events, AllowedToProcessObject gets ExportSingleObject, so only ChannelFile and
		/// EventDataCollection objects pass. Container objects pass only for updates that contain
		/// logging functions.
		/// </summary>
		private void m_objDatabase_OnExportDataPostPWObjectCreationEventHandler(object sender, UpdatePWObjectEventArgs e)
		{
			if (m_blnEnabled)
			{
                if (AllowedToProcessObject(e.PWObject, 
                    (e.Update == true) ? FileAction.ExportMultipleObjects : FileAction.ExportSingleObject) &&
                    !DataBase.Initialising)
				{
					FileAction enFileAction;
					if (e.Update)
					{
						// This relies on the numeric order of ObjectType: any type declared from
						// SpreadSheetFolder through LoggerFile counts as inside the range.
						if ((e.PWObject.Parent.DataObjectType >= ObjectType.SpreadSheetFolder) &&
							(e.PWObject.Parent.DataObjectType <= ObjectType.LoggerFile))
						{
							enFileAction = FileAction.RenameExportSingleObject;
						}
						else
						{
							enFileAction = FileAction.ExportNewData;
						}
					}
					else
					{
						enFileAction = FileAction.ExportNewData;
					}

					// The export itself runs on the worker thread. The FileAction is queued with
					// the item and set on the shared plug-in only when the item is processed.
					queueExport.Put(new object[] { e, enFileAction });
				}
			}
		}

		#endregion

		/// <summary>
		/// Exports each object in list order with the given plug-in, which StartExport uses for the
		/// remove and rename actions.
		/// </summary>
		private void ExportObjects(ArrayList a_arlExportItems, IPlugInFileFormat a_objFileFormatPlugIn)
		{
			foreach (PWObject objPWObject in a_arlExportItems)
			{
				a_objFileFormatPlugIn.ExportObject(objPWObject, this);
				if (m_blnShowProgress)
				{
					m_objProgressForm.Increment();
				}
			}
		}

		/// <summary>
		/// ChannelFile and EventDataCollection are always allowed. FileFolder, LoggerFile and Site
		/// are allowed only for ExportMultipleObjects or ExportNewData, and only when they contain
		/// logging functions; every other type is refused. Example: a Site with ExportRemoveObject
		/// gives false.
		/// </summary>
		private bool AllowedToProcessObject(PWObject a_objPWObject, FileAction  a_enFileAction)
		{
			bool blnRetVal = false;

			switch (a_objPWObject.DataObjectType)
			{
				case ObjectType.ChannelFile: case ObjectType.EventDataCollection:
					blnRetVal = true;
					break;
				case ObjectType.FileFolder: case ObjectType.LoggerFile: case ObjectType.Site:
					if ((a_enFileAction == FileAction.ExportMultipleObjects) ||
						(a_enFileAction == FileAction.ExportNewData))
					{
						if (DataBase.ContainsLoggingFunctions(a_objPWObject, m_objHost))
						{
							blnRetVal = true;
						}
					}
					break;
			}

			return blnRetVal;
		}

		/// <summary>
		/// Collects sites recursively. LoggerFile and FileFolder objects contribute their Site
		/// children and recurse into other children. A Site adds itself, and a ChannelFile adds its
		/// associated site.
		/// </summary>
		private ArrayList GetSitesFromPWObject(PWObject a_pwObject)
		{
			ArrayList arlSites = new ArrayList();
			if ((a_pwObject.DataObjectType == ObjectType.LoggerFile) || 
				(a_pwObject.DataObjectType == ObjectType.FileFolder))
			{
				foreach(PWObject pwChild in a_pwObject.Children)
				{
					if (pwChild.DataObjectType == ObjectType.Site)
					{
						arlSites.Add(pwChild);
					}
					else			
					{
						arlSites.AddRange(GetSitesFromPWObject(pwChild));
					}
				}
			}

			if (a_pwObject.DataObjectType == ObjectType.Site)
			{
				arlSites.Add(a_pwObject);
			}
            if (a_pwObject.DataObjectType == ObjectType.ChannelFile)
            {
                arlSites.Add(DataBase.GetAssociatedSite(a_pwObject));
            } 

			return arlSites;
		}

		public void StartExport(Object data)
		{
            // Items are the {args, action} arrays put on the queue by the new-data handler.
            object[] arrItem = (object[])data;
            var e = (UpdatePWObjectEventArgs)arrItem[0];

            // Under the lock that renames, removals and settings changes take, so none of them
            // changes the plug-in, its action or AutoExportObjects during the export.
            lock (this)
            {
                if (m_objFileFormatPlugIn != null)
                {
                    // The queued action is applied just before this item's export, so later events
                    // cannot overwrite it in the meantime.
                    m_objFileFormatPlugIn.FileActionProperty = (FileAction)arrItem[1];
                }
                StartExport(e.PWObject,e.m_ExistingLoggingFunction,e.m_NewData, false);
            }

		}


        /// <summary>
        /// Also called directly with explicit data. In export-all mode, the object goes to the
        /// plug-in as is. In tracked mode, it is exported only if it or an ancestor matches a
        /// tracked entry. A successful tracked export stores the updated AutoExportConfig in the
        /// database.
        /// </summary>
        public void StartExport(PWObject a_objPWObject, LoggingFunction existingloggingFunction,
            LoggingFunction newloggingfunction, bool a_blnRenameUpdate)
		{
			m_blnRenameUpdate = a_blnRenameUpdate;

			if (m_objFileFormatPlugIn != null)
			{
				m_objFileFormatPlugIn.OutputPath = Path;
                m_objFileFormatPlugIn.TextEncoding = TextEncoding;
				// Cleared so only an export made during this call can cause a config save at the
				// end.
				m_autoExportConfig = null;

				if (m_objFileFormatPlugIn.CanExportAll)
				{
                    if (a_objPWObject.DataObjectType == ObjectType.EventDataCollection)
                    {
                        EventData objEventData = m_objDatabase.GetEventData(a_objPWObject);
                        // An event collection with no custom values gets defaults: type None and
                        // an empty channel.
                        if (a_objPWObject.CustomValues.Keys.Count==0)
                        {
                            a_objPWObject.CustomValues["EventDataType"] = EventDataBlockTypes.None;
                            a_objPWObject.CustomValues["Channel"] = ""; 
                        }
                        newloggingfunction = objEventData.CreateNonDerivedLoggingFunction(
                            (EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"],
                            DataBase.GetChannelNumberFromDescription(a_objPWObject.Name) );
                    }
                    
                    // This mode needs a non-null new logging function unless the object is an
                    // EventDataCollection, which builds its own above.
                    a_objPWObject.SelectedDataStart = newloggingfunction.DataStart;
                    a_objPWObject.SelectedDataEnd = newloggingfunction.DataFinish;

                    ArrayList arlExportObjects = new ArrayList();
					arlExportObjects.Add(a_objPWObject);
					try
					{
						if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
						{
							Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);
						}

                        // Remove and rename actions go through ExportObjects, which can advance
                        // the progress form; every other action exports the single object
                        // directly.
                        if ((m_objFileFormatPlugIn.FileActionProperty == FileAction.ExportRemoveObject) ||
                            (m_objFileFormatPlugIn.FileActionProperty == FileAction.RenameExportSingleObject))
						{
							ExportObjects(arlExportObjects, m_objFileFormatPlugIn);
						}
						else
						{
							m_objFileFormatPlugIn.ExportObject(a_objPWObject, this);
						}
					}
					catch( System.IO.IOException )
					{
						// Only IOException is reported, as a host error message; other exceptions
						// propagate to the caller.
						m_objHost.ErrorMessage(resourceManager.GetString("srCanNotOpenAutoExportFolder"));
					}

				}
				else
				{
					foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
					{
						bool blnFound = false;
						PWObject objPWObject = a_objPWObject;
                        // Walks from the object up through its parents, stopping at a
                        // SpreadSheetFolder or a missing parent. Example: a channel under site
                        // "North" matches a tracked ("North", Site) entry on the second step.
                        // Names are compared case-sensitively here, unlike in the rename and
                        // remove handlers.
                        while (objPWObject.DataObjectType != ObjectType.SpreadSheetFolder)
						{                  
							if ((objPWObject.Name == objAutoExportObject.Name) &&
                                (objPWObject.DataObjectType == objAutoExportObject.ObjectType))
                            {
                                blnFound = true;
                                break;
                            }
                            objPWObject = objPWObject.Parent  as PWObject;
                            if (objPWObject == null)
                            {
                                break;
                            }
						}

						if (blnFound)
						{
                            if (a_objPWObject.DataObjectType == ObjectType.EventDataCollection)
                            {
                                EventData objEventData = m_objDatabase.GetEventData(a_objPWObject);
                                if (a_objPWObject.CustomValues.Keys.Count==0)
                                {
                                    a_objPWObject.CustomValues["EventDataType"] = EventDataBlockTypes.None;
                                    a_objPWObject.CustomValues["Channel"] = ""; 
                                }
                                newloggingfunction = objEventData.CreateNonDerivedLoggingFunction(
                                    (EventDataBlockTypes)a_objPWObject.CustomValues["EventDataType"],
                                    DataBase.GetChannelNumberFromDescription(a_objPWObject.Name) );
                            }
                            
							try
							{
								if (!Directory.Exists(m_objFileFormatPlugIn.OutputPath))
								{
									Directory.CreateDirectory(m_objFileFormatPlugIn.OutputPath);
								}
							    ExportObject(a_objPWObject, existingloggingFunction, newloggingfunction, m_objFileFormatPlugIn );
								// Only the first matching entry triggers an export, so an object
								// covered by several entries is exported once; an IOException also
								// ends the search.
								break;
							}
							catch( System.IO.IOException )
							{
								m_objHost.ErrorMessage(resourceManager.GetString("srCanNotOpenAutoExportFolder"));
								break;
							}
						}
					}
				}
                // Only set by a successful tracked export, so export-all mode never writes a
                // config. Configs whose file name ends with ".virtual.setup.xml" are stored with
                // the extra true argument.
                if (m_autoExportConfig != null)
                {
                    if (m_autoExportConfig.FileName.EndsWith(".virtual.setup.xml"))
					{
                        m_objDatabase.SetConfigData(m_autoExportConfig, true);
					}
					else
					{
						m_objDatabase.SetConfigData(m_autoExportConfig);
					}
                }
			}
			if ((m_objFileFormatPlugIn != null) && (!m_objFileFormatPlugIn.CanExportAll))
			{
				// Tracked mode saves the settings after every call, which also runs
				// CheckAutoExportThread.
				SaveSettings();
			}
		}

		/// <summary>
		/// Counts ChannelFile and EventDataCollection objects in m_intNumberOfExports and always
		/// returns null.
		/// </summary>
		private PWObject CalculateNumberToExport(PWObject a_objPWObject, object a_objObject)
		{
			PWObject objRetVal = null;
			if ((a_objPWObject.DataObjectType == ObjectType.ChannelFile) || 
				(a_objPWObject.DataObjectType == ObjectType.EventDataCollection))
			{
				m_intNumberOfExports++;
			}
			return objRetVal;
		}

		/// <summary>
		/// Asks the host to run "getimportexportplugins" and keeps the ArgOut list from the first
		/// reply that has one. If no reply has one, m_arlExportPlugIns stays null.
		/// </summary>
		private void GetExportPlugIns()
		{
            ArrayList arlPlugCmds;
            m_objHost.ExecuteReturn(new PlugCmd(this, "", "getimportexportplugins", null), out arlPlugCmds);
            foreach (PlugCmd objPlugCommand in arlPlugCmds)
            {
                if (objPlugCommand.ArgOut != null)
                {
                    m_arlExportPlugIns = objPlugCommand.ArgOut as ArrayList;
                    break;
                }
            }
		}

		public void LoadSettings()
		{
		    System.Console.WriteLine("auto export LoadSettings");
		    // Settings are read from the config file at the database location. Each current value
		    // is passed as the default, so a missing key keeps what is already set.
		    ConfigFile objConfigFile = new ConfigFile(m_objDatabase.DataBaseLocation);
			Path = objConfigFile.GetString("AutoExport", "path", Path);
			// Goes through the Format setter, so the stored name is resolved against the plug-in
			// list; an unknown name leaves no format selected.
			Format = objConfigFile.GetString("AutoExport", "format", Format);
		    // Defaults to the system default encoding. A stored name that Encoding.GetEncoding
		    // does not know throws ArgumentException.
		    TextEncoding = Encoding.GetEncoding(objConfigFile.GetString("AutoExport", "encoding", Encoding.Default.HeaderName));
			// Tracked objects are rebuilt from the file, not merged with the ones already held.
			// Under the lock that the export worker takes while it reads the tracked objects.
			lock (this)
			{
				AutoExportObjects.Clear();
				XmlNodeList objNodeList = objConfigFile.GetXMLChildNodes("AutoExport");
				if (objNodeList != null)
				{
					foreach (XmlElement objElement in objNodeList)
					{
						XmlAttribute objAttribute = objElement.Attributes["type"];
						if (objAttribute != null)
						{
							// Enum.Parse throws for a type name that is not an ObjectType member,
							// which aborts loading the remaining entries.
							ObjectType enObjectType = (ObjectType) Enum.Parse(typeof(ObjectType), objAttribute.Value);
                            AutoExportObject objParentAutoExportObject = null;
							objAttribute = objElement.Attributes["parentName"];
							if (objAttribute != null)
							{
								// The parent's type is not stored. A LoggerFile entry is given a
								// FileFolder parent and every other entry a Site parent.
								objParentAutoExportObject = new AutoExportObject(
									objAttribute.Value,
                                    (enObjectType == ObjectType.LoggerFile) ? ObjectType.FileFolder : ObjectType.Site);
							}
							// A missing description gives an entry with an empty name.
							objAttribute = objElement.Attributes["description"];
							AutoExportObjects.Add(
								new AutoExportObject(
								(objAttribute != null) ? objAttribute.Value : "",
								enObjectType,
								objParentAutoExportObject));
						}
					}
				}
			}

		    // Enabled is read last so the following CheckAutoExportThread acts on the loaded
		    // value.
		    Enabled = objConfigFile.GetBoolean("AutoExport","enabled",
            Enabled);

			// restart thread after point changes
			CheckAutoExportThread();

		}

		/// <summary>
		/// Writes the path, format, enabled flag and encoding, then replaces the children of the
		/// AutoExport element with one ExportObject per tracked entry. Each has the description,
		/// type and optional parentName attributes that LoadSettings reads back.
		/// </summary>
		public void SaveSettings()
		{
		    ConfigFile objConfigFile = new ConfigFile(m_objDatabase.DataBaseLocation);
			objConfigFile.SetString("AutoExport", "path", Path);
			objConfigFile.SetString("AutoExport", "format", Format);
			objConfigFile.SetBoolean("AutoExport", "enabled", Enabled);
            // TextEncoding must be set here, or reading HeaderName throws.
            objConfigFile.SetString("AutoExport", "encoding", TextEncoding.HeaderName);
			XmlElement objElement = objConfigFile.GetXMLElement("AutoExport");
			// Removing the first child until none remain empties the element without enumerating a
			// node list that shrinks.
			while (objElement.FirstChild != null)
			{
				objElement.RemoveChild(objElement.FirstChild);
			}
			foreach (AutoExportObject objAutoExportObject in AutoExportObjects)
			{
				XmlNode objNode = objElement.AppendChild(objConfigFile.CreateElement("ExportObject"));
				XmlAttribute objAttribute = objNode.Attributes.Append(objConfigFile.CreateAttribute("description"));
				objAttribute.Value = objAutoExportObject.Name;
				objAttribute = objNode.Attributes.Append(objConfigFile.CreateAttribute("type"));
				objAttribute.Value = objAutoExportObject.ObjectType.ToString();
				if (objAutoExportObject.Parent != null)
				{
					objAttribute = objNode.Attributes.Append(objConfigFile.CreateAttribute("parentName"));
					objAttribute.Value = objAutoExportObject.Parent.Name;
				}
			}
			objConfigFile.SetXMLElement(objElement);

			// restart thread after point changes
			CheckAutoExportThread();

		}

	    /// <summary>
	    /// When enabled, keeps a live worker running or starts a new one named "Auto Export". When
	    /// disabled, sets m_Exit so the worker stops after the next item it takes.
	    /// </summary>
	    private void CheckAutoExportThread()
	    {
	        if (m_blnEnabled)
	        {
	            if (threadAutoExport != null)
	            {
	                if (threadAutoExport.IsAlive)
	                {
	                    // Clearing m_Exit keeps a worker that was told to stop alive, instead of
	                    // starting a second one next to it.
	                    m_Exit = false;
	                    return;
	                }
	            } 
	            m_Exit = false;
	            threadAutoExport = new Thread(ExportDataArrived);
	            threadAutoExport.Name = "Auto Export";
	            threadAutoExport.Start();
	        }
	        else
	        {
	            m_Exit = true;
	        }
	    }

	    /// <summary>
	    /// Adds a tracked entry without saving, locking or checking for duplicates. A ChannelFile,
	    /// or a LoggerFile not directly under a SpreadSheetFolder, records its actual parent's name
	    /// and type. LoadSettings later infers that parent type instead.
	    /// </summary>
	    public void AddItem(PWObject objPWObject)
		{
			AutoExportObject objParentAutoExportObject = null;
            if (((objPWObject.DataObjectType == ObjectType.LoggerFile) &&
                 (objPWObject.Parent.DataObjectType != ObjectType.SpreadSheetFolder)) ||
                 (objPWObject.DataObjectType == ObjectType.ChannelFile))
			{
				objParentAutoExportObject = new AutoExportObject(objPWObject.Parent.Name, objPWObject.Parent.DataObjectType);
			}
			AutoExportObjects.Add(
				new AutoExportObject(
				objPWObject.Name,
				objPWObject.DataObjectType,
				objParentAutoExportObject));
		}

		/// <summary>
		/// Worker loop: takes queued event args, each with its action, and exports them one at a
		/// time on this thread. A null result is ignored, and the loop ends once m_Exit becomes
		/// true.
		/// </summary>
		void ExportDataArrived()
		{
			object result=null;
			do
			{
				result=queueExport.Get(true);
				if(result!=null)
					StartExport(result);
			}
			while(m_Exit==false);
		}

        #endregion

    }
  
}
