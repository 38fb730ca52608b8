using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Web;
using System.Reflection;
using System.Linq;

namespace AppFrameWork
{
	public class Host
	{
		public FrameworkStyle FrameworkStyle = AppFrameWork.FrameworkStyle.FormStyle;
		public UpdateStatus UpdateStatusDelegate = null;
		public DelegateOnRunButtonClick DelegateRunButtonClick;
		public DelegateStatusMessage DelegateStatus;
		public DelegateResultLogger DelegateTestResultLogger;
		public DelegateThumbNailViewer DelegateThumbNailLocation;
		public DelegateStatusLogger DelegateLogger = null;
		public DelegateHostEvents DelegateHostEvents = null;
		public DelegateForceStopEvents DelegateForceStopEvent = null;
		public DelegateExecuteRemoteCommand DetegateRemoteCommand;
		public System.Windows.Forms.Panel DockPanel;
		string m_strAppInd = "";
		private StreamWriter m_DebugLogWriter;
		private string m_DebugFileName;
		private string m_TempFilePath;
		private string m_StatusMessage = "";



		private string m_StatusLogger;
		private string m_Location;
		private string m_TestInformation;
		private string m_ThumbDescription;
		private string m_TestResultsLogger;
		private TestResult m_TestResult;
		private int m_ProgressValue;
		private SequenceState m_SequenceState;
		private bool m_StopRunSequence;
		private HostState m_HostState;
		private bool m_Host_APIState;
		private HostState m_HostStateGetCaps;
		private DebugModeType m_DebugMode;

		private BRIVATRALicenseManager m_LicenseManager;
		private GRLRTDataManager m_RTDataManager;

		private bool m_IsAppLoaded;
		private bool m_EnableRunWithoutAuq = false;

		private PropertyBag m_PropertyBag;
		private ConfigurationBag m_cfgBag;
		private ModuleManager m_ModuleManager;
		private SignalClassFactory m_SignalClassFactory;
		private ResultsKeeper m_ResultsKeeper;

		private LicenseValidator m_LicenseValidator;

		private bool m_ShowPointsInPlot = false;

		public int messageBoxIndex;

		private int m_RemoteAPITimeout = 5;
		private HostState m_RemoteAPIStatus = AppFrameWork.HostState.READY;
		private BRIVATRAAppState m_RemoteAPPState = BRIVATRAAppState.LOCAL;
		private string m_RemoteErrDesciption = "";

		public bool IsAppLoaded
		{
			get { return m_IsAppLoaded; }
			set { m_IsAppLoaded = value; }
		}

		public bool EnableRunWithoutAuq
		{
			get { return m_EnableRunWithoutAuq; }
			set { m_EnableRunWithoutAuq = value; }
		}

		public bool ShowPointDetailsInPlot
		{
			get { return m_ShowPointsInPlot; }
			set { m_ShowPointsInPlot = value; }
		}


		// Ethernet connection information
		private EthernetConnectionState ethConnectionStatus = EthernetConnectionState.DISCONNECTED;

		// Property to access ethernet connection state
		public EthernetConnectionState EthernetConnectionStatus
		{
			get { return ethConnectionStatus; }
			set { ethConnectionStatus = value; }
		}





		public string Appindex
		{
			get
			{
				return m_strAppInd;
			}
			set
			{
				m_strAppInd = value;
			}
        }

		/// <summary>
		/// Read/Write property to indicate the current verion of BRIVATRA AppManager sofrtware
		/// The Host has to be aware of this
		/// </summary>
		public BRIVATRALicenseManager LicenseManager
		{
			set { m_LicenseManager = value; }
			get { return m_LicenseManager; }
		}

		/// <summary>
		/// Read/Write property to indicate the current verion of BRIVATRA AppManager sofrtware
		/// The Host has to be aware of this
		/// </summary>
		public GRLRTDataManager RTDataManager
		{
			set { m_RTDataManager = value; }
			get { return m_RTDataManager; }
		}



        /// <summary>
        /// Read/Write property to indicate the current debug mode
        /// </summary>
        public DebugModeType DebugMode
		{
			set { m_DebugMode = value; }
			get { return m_DebugMode; }
		}

		/// <summary>
		/// Read/Write property to indicate the current state of the host
		/// </summary>
		public HostState HostState
		{
			set { m_HostState = value; }
			get { return m_HostState; }
		}

		/// <summary>
		/// Read/Write property to indicate the current state of the host
		/// </summary>
		public bool Host_APIState
		{
			set { m_Host_APIState = value; }
			get { return m_Host_APIState; }
		}

		/// <summary>
		/// Read/Write property to indicate the current state of the host
		/// GetCaps wants to run in parallel with the Sequence
		/// we need to save the state and restore it when the sequence goes back to READY state
		/// </summary>
		public HostState HostStateGetCaps
		{
			set { m_HostStateGetCaps = value; }
			get { return m_HostStateGetCaps; }
		}

		/// <summary>
		/// Read/Write property to stop the current running sequence
		/// This is used to raise a flag that run sequence has to cancel
		/// </summary>
		public bool StopRunSequence
		{
			set { m_StopRunSequence = value; }
			get { return m_StopRunSequence; }
		}

		/// <summary>
		/// Read/Write property to stop the current running sequence
		/// This is used to raise a flag that run sequence has to cancel
		/// </summary>
		public SequenceState SequenceState
		{
			set { m_SequenceState = value; }
			get { return m_SequenceState; }
		}

        /// <summary>
        /// Read/Write property that specifies the current status msg
        /// </summary>
        public string StatusMessage
		{
			get { return m_StatusMessage; }
			set { m_StatusMessage = value; }
		}
		/// <summary>
		/// Read/Write property thta specifies the TestResult msg
		/// </summary>
		public string TestResultsLogger
		{
			set
			{
				m_TestResultsLogger = value;
				// The setter calls DelegateTestResultLogger directly, so the delegate must be
				// assigned before this property is set.
				DelegateTestResultLogger(m_TestResultsLogger);
			}
			get
			{
				return m_TestResultsLogger;
			}
		}


		/// <summary>
		/// Read/Write property thta specifies the thumbnail viewer update
		/// </summary>
		public string ThumbNailLocation
		{
			set
			{
				m_Location = value;
			}
			get
			{
				return m_Location;
			}
		}


		/// <summary>
		/// Read/Write property thta specifies the thumbnail viewer update
		/// </summary>
		public TestResult ThumbNailTestResult
		{
			set
			{
				m_TestResult = value;
			}
			get
			{
				return m_TestResult;
			}
		}

		/// <summary>
		/// Read/Write property thta specifies the thumbnail viewer update
		/// </summary>
		public string ThumbNailTestInformation
		{
			set
			{
				m_TestInformation = value;
			}
			get
			{
				return m_TestInformation;
			}
		}

		/// <summary>
		/// Read/Write property thta specifies the thumbnail viewer update
		/// </summary>
		public string ThumbNailThumbDescription
		{
			set
			{
				m_ThumbDescription = value;
			}
			get
			{
				return m_ThumbDescription;
			}
		}

		public void UpdateThumbNail()
		{
			// DelegateThumbNailLocation must be assigned before this is called. It passes the four
			// thumbnail properties as they currently stand.
			DelegateThumbNailLocation(true, m_Location, m_TestResult, m_TestInformation, m_ThumbDescription);
		}

		/// <summary>
		/// Read/Write property to specify the current Status Logger message
		/// </summary>
		public string StatusLogger
		{
			set
			{
				m_StatusLogger = value;
				// Setting this property forwards the message through DelegateLogger, so that
				// delegate must be assigned first.
				DelegateLogger(true, m_StatusLogger);
			}
			get
			{
				return m_StatusLogger;
			}
		}


		/// <summary>
		/// Read/Write property that specifies progress bar value
		/// </summary>
		public int ProgressValue
		{
			set { m_ProgressValue = value; }
			get { return m_ProgressValue; }
		}

		/// <summary>
		/// Read/Write property to indicate the name of the debug file
		/// </summary>
		public string DebugFileName
		{
			set { m_DebugFileName = value; }
			get { return m_DebugFileName; }
		}

		/// <summary>
		/// Read/Write property that specifies the property Bag Object
		/// </summary>
		public PropertyBag PropertyBag
		{
			set { m_PropertyBag = value; }
			get { return m_PropertyBag; }
		}

		/// <summary>
		/// Read/Write property that specifies the configuration file Object
		/// </summary>
		public ConfigurationBag ConfigurationFile
		{
			set { m_cfgBag = value; }
			get { return m_cfgBag; }
		}

		/// <summary>
		/// Read/Write property that specifies the Module Manager
		/// </summary>
		public ModuleManager ModuleManager
		{
			set { m_ModuleManager = value; }
			get { return m_ModuleManager; }
		}

		/// <summary>
		/// Read/Write property that specifies the Signal Class factory
		/// </summary>
		public SignalClassFactory SignalClassFactory
		{
			set { m_SignalClassFactory = value; }
			get { return m_SignalClassFactory; }
		}
		/// <summary>
		/// Read/Write property that specifies the Results keeper
		/// </summary>
		public ResultsKeeper ResultsKeeper
		{
			set { m_ResultsKeeper = value; }
			get { return m_ResultsKeeper; }
		}


		/// <summary>
		/// Read/Write property that specifies the Temp File Path for AppFrameWork
		/// </summary>
		public string TempFilePath
		{
			set { m_TempFilePath = value; }
			get { return m_TempFilePath; }
		}



		public string ScreenCaptureBarName = "";
		
		public int ScreenCaptureCount = 0;
        public string ScreenCaptureLocation = "";
        public string AppDataFolder = "";
		public string AppDisplayName = "";
		public string AppVersion ="";
		public bool isPicoScopeFile = false;
		public bool isTekScopeFile = false;

        /// <summary>
        /// Read/Write property that specifies the application Is Active
        /// </summary>
        public bool IsApplicationActive = true;
		/// <summary>
		/// Read/Write property that specifies the  ActiveBroswer
		/// </summary>
		public string ActiveBroswer="";

        /// <summary>
        /// Read/Write property that specifies the Time(yyyy-MM-dd HH:mm:ss) for the close of the Toast NotificatioN
        /// </summary>
        public DateTime ToastNotificatioActivetime=DateTime.Now;

		private bool m_LogWritingInProgress = false;
		private object DebugFileLock = new object();
		public string m_TableScreen = "ScreenShot";

		public Host(string strAppindex = "")
		{
			try
			{
                UIMessage = new WebUIMessage();
                m_RemoteAPPState = BRIVATRAAppState.LOCAL;
				m_RemoteAPIStatus = HostState.READY;
				m_RemoteAPITimeout = 5;

				m_DebugLogs = new ConcurrentQueue<string>();
				m_IsAppLoaded = false;
				m_StatusMessage = "";
				m_ProgressValue = 0;
				m_SequenceState = SequenceState.SINGLE;
				m_StopRunSequence = false;
				m_HostState = HostState.READY;
				m_Host_APIState = false;
				m_DebugMode = DebugModeType.STATUS;
				m_EnableRunWithoutAuq = false;

				m_strAppInd = strAppindex;
				
				// HOMEDRIVE is normally of the form "C:". Any missing or differently sized value
				// falls back to "C:".
				string DeviceDrive = System.Environment.GetEnvironmentVariable("HOMEDRIVE");


				if (DeviceDrive == null || DeviceDrive.Length != 2)
					DeviceDrive = "C:";

				// With HOMEDRIVE "D:" and app index "2", this gives "D:\BRIVATRA2\". Different app
				// indexes therefore keep separate folder trees.
				m_TempFilePath = DeviceDrive + "\\BRIVATRA" + strAppindex + "\\";
				if (!Directory.Exists(m_TempFilePath))
				{
					Directory.CreateDirectory(m_TempFilePath);
				}

				if (!Directory.Exists(m_TempFilePath + "Temp\\"))
				{
					Directory.CreateDirectory(m_TempFilePath + "Temp\\");
				}
                // The log and AppData folders below sit under this subfolder, not under
                // m_TempFilePath itself.
                AppDataFolder = m_TempFilePath + @"BRIVATRA-WP-TPR-C3\";

                if (!Directory.Exists(AppDataFolder  + "LogFiles\\"))
                {
                    Directory.CreateDirectory(AppDataFolder  + "LogFiles\\");
                }

                // m_DebugFileName must be set before ClearDebugLogFile runs below, because that
                // method backs up and rewrites this path.
                m_DebugFileName = AppDataFolder  + "LogFiles\\DebugLogger.log";

				if (!Directory.Exists(AppDataFolder  + "AppData\\"))
				{
					Directory.CreateDirectory(AppDataFolder + "AppData\\");
				}

				// The property and configuration bags must be given the AppData folder only after
				// it has been created above.
				m_PropertyBag = new PropertyBag(AppDataFolder + "AppData\\");
				m_cfgBag = new ConfigurationBag(AppDataFolder + "AppData\\");
				m_ModuleManager = new ModuleManager(this);
				m_SignalClassFactory = new SignalClassFactory();
				m_ResultsKeeper = new ResultsKeeper(this);
				m_LicenseManager = new BRIVATRALicenseManager();
				m_RTDataManager = new GRLRTDataManager();
				// The previous log is backed up and truncated before the timer starts. Otherwise
				// queued writes could land in the old file before it is cleared.
				ClearDebugLogFile();
				UpdateStatusDelegate = new UpdateStatus(this.StatusUpdateMsg);
				// The interval is in milliseconds. AutoReset makes the timer keep firing every 100
				// ms for the lifetime of the Host.
				m_DebugLogTimer = new System.Timers.Timer(100);
				m_DebugLogTimer.Elapsed += new System.Timers.ElapsedEventHandler(WriteLogToFile);
				m_DebugLogTimer.Enabled = true;
				m_DebugLogTimer.AutoReset = true;

                AppDisplayName = "BRIVATRA-WP-TPR-C3 Compliance Test Solution";
                
				// The app index is added to the display name only when one was given.
				if (m_strAppInd != "")
					AppDisplayName += " - " + m_strAppInd;

                AppVersion = System.Windows.Forms.Application.ProductVersion;

                if (!Directory.Exists(AppDataFolder))
                {
                    Directory.CreateDirectory(AppDataFolder);
                }
            }
			catch (Exception ex)
			{
				// The exception is rethrown, so a failed folder or component setup stops the Host
				// from being constructed.
				throw ex;
			}


		}



		void StatusUpdateMsg(StatusObject statusObj)
		{
			StatusMessage = statusObj.StatusMsg;
		}

		

		private void BackupDebugLogFile()
		{
			try
			{
				// For DebugLogger.log, the backup is CopyOfDebugLogger.log in the same folder.
				string str = System.IO.Path.GetFileName(m_DebugFileName);
				string strPath = System.IO.Path.GetDirectoryName(m_DebugFileName);
				str = strPath + "\\CopyOf" + str;

				if (System.IO.File.Exists(str))
				{
					try
					{
						// If the old backup cannot be deleted, it is kept and no new copy is made,
						// because File.Copy would not overwrite it.
						System.IO.File.Delete(str);
					}
					catch (Exception)
					{
						return;
					}
				}
				// The copy fails silently when there is no log file yet, for example on first run.
				System.IO.File.Copy(m_DebugFileName, str);
			}
			catch (Exception)
			{
			}
		}

		public void WriteToDebugLogger_TestStatus(TimeStampDebugMode Mode, string logData = "")
		{


			try
			{
				// This file lives under m_TempFilePath\AppData, not under AppDataFolder\AppData
				// where the bags are kept.
				string TimestampFilePath = m_TempFilePath + "AppData\\" + "DebugLogger_TimeStamp.txt";
				Directory.CreateDirectory(m_TempFilePath + "AppData\\");

				if (Mode == TimeStampDebugMode.CreateFile)
				{
					if (File.Exists(TimestampFilePath))
					{
						// CreateFile empties an existing timestamp file. A status line is logged
						// only when the file did not exist before.
						System.IO.File.Create(TimestampFilePath).Close();
					}
					else
					{
						using (System.IO.File.Create(TimestampFilePath))
						{
							WriteToDebugLogger(DebugModeType.STATUS, "TimeStamp File is Created @ Location ::" + TimestampFilePath);
						}
					}

				}
				else if (Mode == TimeStampDebugMode.WriteDataInFile)
				{
					// AppendText creates the file if it is missing, so WriteDataInFile does not
					// depend on CreateFile being called first.
					using (System.IO.StreamWriter file = System.IO.File.AppendText(TimestampFilePath))
					{
						file.WriteLine(logData);
					}
				}

			}
			catch (Exception)
			{
				WriteToDebugLogger(DebugModeType.STATUS, "Exception :: TimeStamp File AppFrm -->> Host -- >>  WriteToDebugLogger_TestStatus");
			}

		}

		// This logging approach eliminates the need to lock the writing of log updates. 
		public void WriteToDebugLogger(DebugModeType objMode, string str)
		{
			try
			{
				// Enqueue only puts the message in the queue; the timer writes it to the file.
				// objMode is ignored here, so every message is logged whatever the debug mode.
				m_DebugLogs.Enqueue(str);

			}
			catch (Exception)
			{
			}
		}


        public DialogResult ShowMessage(string strMsg, string strMsgTitle = null, MessageBoxButtons msgBtn = MessageBoxButtons.OK, MessageBoxIcon msgIcon = MessageBoxIcon.Information, MessageBoxDefaultButton messageBoxDefaultButton = MessageBoxDefaultButton.Button1, MessageBoxOptions messageBoxOptions = MessageBoxOptions.DefaultDesktopOnly, bool waitForResponse = true, List<string> comboBoxEntries = null, bool Istextboxrequired = false)
        {
            if (strMsgTitle == null)
            {
                strMsgTitle = AppDisplayName;
            }
			DialogResult dr = DialogResult.OK;
            try
            {
                int t = 0;
                int val = RTDataManager.iCoilRemoveDetect;
                // val is captured once, before the prompt is published, so the coil checks below
                // compare against the count as it stood when the prompt opened.
                UIMessage = new WebUIMessage { IsValid = false, Buttons = msgBtn, DefaultButton = messageBoxDefaultButton, Icon = msgIcon, Message = strMsg, Title = strMsgTitle, Index = ++messageBoxIndex, ComboBoxEntries = comboBoxEntries, shouldTextBoxBeAdded= Istextboxrequired };
                // The reply is reset before the message is marked valid. This keeps the UI from
                // pairing the new prompt with a HasResponse left over from the previous one.
                UIMessageResponse = new WebUIMessageReply { HasResponse = false };
                UIMessage.IsValid = true;
                // When the caller does not wait, the prompt stays valid and visible and None is
                // returned at once. The reply then arrives later in UIMessageResponse, and nothing
                // here clears the prompt.
                if (!waitForResponse)
                {
                    return DialogResult.None;
                }

                // The poll runs every 500 ms with no timeout, so this call blocks its thread until
                // the web UI sets HasResponse. Do not call it on the UI thread that has to deliver
                // the reply.
                while (!UIMessageResponse.HasResponse)
                {
                    //wait for user response
                    System.Threading.Thread.Sleep(500);
                    // The prompt is marked valid again on each poll, so if IsValid is cleared
                    // before a reply arrives, the prompt is shown again.
                    if (!UIMessage.IsValid)
                        UIMessage.IsValid = true;

                    // Provide idle time to watch for coil removal.
                    if (strMsg.Contains("remove Coil from Base Station"))
                    {
                       
                        // t counts 500 ms polls, so t > 10 means about 5.5 s have passed since the
                        // prompt appeared or since the counter last changed. The UI gets that long
                        // to show the popup before any auto-close.
                        if (t > 10)  // wait for popup to be established.
                        {
                            // For a removal prompt the popup auto-closes once iCoilRemoveDetect
                            // stays unchanged for a full window. Any change saves the new value
                            // and restarts the count, so the window only ends after the counter
                            // settles.
                            if (val == RTDataManager.iCoilRemoveDetect)
                            {
                                UIMessage.IsAutoClosePopUp = true;
                            }
                            else
                            {
                                val = RTDataManager.iCoilRemoveDetect; // save the current value
                                t = 0;
                            }
                        }                        
                    }
					else if (strMsg.Contains("place the Coil"))
					{
						
						if (t > 10)  // wait for popup to be established.
						{
                            // For a placement prompt the popup auto-closes only when
                            // iCoilRemoveDetect has risen above the saved value. If it has not
                            // risen, the current value becomes the new baseline and the count
                            // restarts. For example, with a baseline of 3, a reading of 4 after
                            // the window closes the popup, while a reading of 3 resets t.
                            if (RTDataManager.iCoilRemoveDetect > val)
                            {
                                UIMessage.IsAutoClosePopUp = true;
                            }
                            else
                            {
                                val = RTDataManager.iCoilRemoveDetect; // save the current value
                                t = 0;
                            }
						}
                        
                    }
                    t++;
                }                
                // The prompt is cleared only after a reply, so the UI stops showing it.
                // ResponseButton is cast straight to DialogResult.
                UIMessage.IsValid = false;
                UIMessage.Message = "";
                dr = (DialogResult)UIMessageResponse.ResponseButton;
            }
            catch (Exception e)
            {
              // Do nothing.  
            }

           
            // If anything throws while waiting, the caller gets OK, the value dr was given at the
            // start.
            return dr;
        }
        
        //To Pass Image in WebUIMessage
        public WebUIMessageReply ShowMessage(string strMsg, string image, string strMsgTitle, MessageBoxButtons msgBtn = MessageBoxButtons.OK, MessageBoxIcon msgIcon = MessageBoxIcon.Information, MessageBoxDefaultButton messageBoxDefaultButton = MessageBoxDefaultButton.Button1)
        {
            if (strMsgTitle == null)
            {
                strMsgTitle = AppDisplayName;
            }
            try
            {
                // This overload and the combo-box overload below wait for a reply with no timeout
                // and no coil auto-close. They return null only if an exception is thrown.
                UIMessage = new WebUIMessage { IsValid = true, Buttons = msgBtn, DefaultButton = messageBoxDefaultButton, Icon = msgIcon, ImageName = image, Message = strMsg, Title = strMsgTitle, Index = ++messageBoxIndex };
                UIMessageResponse = new WebUIMessageReply { HasResponse = false };

                while (!UIMessageResponse.HasResponse)
                {
                    //wait for user response
                    System.Threading.Thread.Sleep(500);
                }
                UIMessage.IsValid = false;
                UIMessage.Message = "";
                return UIMessageResponse;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        public WebUIMessageReply ShowMessage(string strMsg, string image, string strMsgTitle, List<string> comboBoxEntries)
        {
            if (strMsgTitle == null)
            {
                strMsgTitle = AppDisplayName;
            }
            try
            {
                UIMessage = new WebUIMessage { IsValid = true, Buttons = MessageBoxButtons.OK, DefaultButton = MessageBoxDefaultButton.Button1, Icon = MessageBoxIcon.Information, ImageName = image, Message = strMsg, Title = strMsgTitle, Index = ++messageBoxIndex };
                UIMessage.ComboBoxEntries = comboBoxEntries;
                UIMessageResponse = new WebUIMessageReply { HasResponse = false };

                while (!UIMessageResponse.HasResponse)
                {
                    //wait for user response
                    System.Threading.Thread.Sleep(500);
                }
                UIMessage.IsValid = false;
                UIMessage.Message = "";
                return UIMessageResponse;
            }
            catch (Exception e)
            {
            }
            return null;
        }



        //Status Logger Queue
        ConcurrentQueue<string> m_DebugLogs;
		System.Timers.Timer m_DebugLogTimer;



		public void ClearDebugLogFile()
		{
			try
			{
				BackupDebugLogFile();
				// Opening without append truncates the log and leaves only the header line.
				m_DebugLogWriter = new StreamWriter(m_DebugFileName);
				m_DebugLogWriter.WriteLine("Run action initiated at " + System.DateTime.Now.ToString());
				m_DebugLogWriter.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The timer runs on thread-pool threads every 100 ms, and a tick can start while the
		/// previous one is still writing. The lock keeps ticks from opening the file twice at the
		/// same time.
		/// </summary>
		private void WriteLogToFile(object source, System.Timers.ElapsedEventArgs e)
		{
			lock (DebugFileLock)
			{
				try
				{
					string strData = "";
					// The file is reopened in append mode on each tick and closed after the queue
					// is drained. Between ticks the file is not held open, so it can be read or
					// copied.
					m_DebugLogWriter = new StreamWriter(m_DebugFileName, true);
					// Messages queued while the drain is running are written in the same tick.
					// Anything queued afterwards waits for the next tick, about 100 ms later.
					while (m_DebugLogs.TryDequeue(out strData))
					{
						m_DebugLogWriter.WriteLine(strData);
					}
				}
				catch (Exception)
				{
				}
				m_DebugLogWriter.Close();
			}
		}


		/// <summary>
		/// Function that refreshes the dock layout
		/// </summary>
		private void RefreshDockLayout()
		{
		}

		/// <summary>
		/// Public function that supports suspending the dock layout
		/// </summary>
		private void SuspendDockLayout()
		{
		}

		/// <summary>
		/// Public function that supports resuming the dock layout
		/// </summary>
		public void ResumeDockLayout()
		{
		}

		/// <summary>
		/// Call back function that supports Delegate Update dock 
		/// </summary>
		private void BringtoFrontDockLayout()
		{
		}

		/// <summary>
		/// Call back function that supports Delegate Update dock 
		/// </summary>
		private void SendtoBackDockLayout()
		{
		}

		/// <summary>
		/// Function that Shows the Dock
		/// </summary>
		public void ShowDock()
		{
			SuspendDockLayout();
			BringtoFrontDockLayout();
			ResumeDockLayout();
		}

		/// <summary>
		/// Function that Hides the Dock
		/// </summary>
		public void HideDock()
		{
			SuspendDockLayout();
			SendtoBackDockLayout();
			ResumeDockLayout();
		}

		/// <summary>
		/// Function used to log errors
		/// </summary>
		/// <param name="errHandler">ErrorHandler objet containing the src modules, description and severity</param>
		public void HandleError(ErrorHandler errHandler)
		{
			try
			{
				if (errHandler.ErrorLevel == ErrorLevel.INFORMATION)
				{
					// Each level shows its text with only an OK button. QUESTION uses the question
					// icon but still offers no other choice.
					string strErrMsg = errHandler.ErrorString;
					// The prompt goes through FWAppObj.FWHost with the default waitForResponse, so
					// this call blocks until the user replies.
					FWAppObj.FWHost.ShowMessage(strErrMsg, FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (errHandler.ErrorLevel == ErrorLevel.FATAL_ERROR)
				{
					string strErrMsg = errHandler.ErrorString;
					FWAppObj.FWHost.ShowMessage(strErrMsg, FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				if (errHandler.ErrorLevel == ErrorLevel.WARNING)
				{
					string strErrMsg = errHandler.ErrorString;
					FWAppObj.FWHost.ShowMessage(strErrMsg, FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				if (errHandler.ErrorLevel == ErrorLevel.QUESTION)
				{
					string strErrMsg = errHandler.ErrorString;
					FWAppObj.FWHost.ShowMessage(strErrMsg, FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Question);
				}

			}
			catch (Exception e)
			{
				WriteToDebugLogger(DebugModeType.STATUS, "Host : HandleError() - ", e);
			}
		}



		/// <summary>
		/// Writes console messages to the debug window
		/// </summary>
		public void WriteToDebugLogger(DebugModeType objMode, string str, Exception exp)
		{
			// The wait is at most 100 sleeps of 2 ms, roughly 200 ms. After that the message is
			// dropped rather than blocking the caller.
			if (m_LogWritingInProgress)
			{
				int LogWriteTimeout = 0;
				do
				{
					System.Threading.Thread.Sleep(2);
					LogWriteTimeout++;
					if (LogWriteTimeout > 100)
					{
						return;
					}
				}
				while (m_LogWritingInProgress);
			}
			m_LogWritingInProgress = true;

			try
			{
				bool writeLog = false;
				// In DEBUG mode every message is logged. Otherwise only messages passed with the
				// STATUS mode get through.
				if (this.DebugMode == DebugModeType.DEBUG)
				{
					writeLog = true;
				}
				else if (objMode == DebugModeType.STATUS)
				{
					writeLog = true;
				}

				if (writeLog)
				{
					// The exception text goes through the queue-based overload, so it reaches the
					// file on the next timer tick.
					WriteToDebugLogger(DebugModeType.STATUS, str
						+ "\n" + exp.Message
						+ " \n" + exp.StackTrace
						+ " \n" + exp.Source
						+ " \n" + exp.TargetSite.ToString()
						+ "\n" + exp.ToString());
				}
			}
			catch (Exception)
			{
				// The flag is cleared on both paths, so a failure while formatting does not leave
				// later calls waiting.
				m_LogWritingInProgress = false;
			}
			m_LogWritingInProgress = false;
		}

		/// <summary>
		/// Creates the screen shot results table and its columns
		/// </summary>
		public void Create_ScreenShot_Resutls_Table()
		{
			try
			{
				// The table and its four columns are registered on FWAppObj.FWHost's ResultsKeeper
				// under the name held in m_TableScreen.
				FWAppObj.FWHost.ResultsKeeper.AddTable(new ResultsTable(m_TableScreen, "Screen Shot", FWAppObj.FWHost, false, 0));
				FWAppObj.FWHost.ResultsKeeper.AddTableColumnMetaData(m_TableScreen, new ResultsColumnMetaData("Index", "Ind", false, false, ResultsTableField.INT, 0));
				FWAppObj.FWHost.ResultsKeeper.AddTableColumnMetaData(m_TableScreen, new ResultsColumnMetaData("HEADER", "HEADER", false, false, ResultsTableField.STRING));
				FWAppObj.FWHost.ResultsKeeper.AddTableColumnMetaData(m_TableScreen, new ResultsColumnMetaData("DESC", "DESC", false, false, ResultsTableField.STRING));
				FWAppObj.FWHost.ResultsKeeper.AddTableColumnMetaData(m_TableScreen, new ResultsColumnMetaData("PATH", "PATH", false, false, ResultsTableField.STRING));
			}
			catch (Exception e)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "UHSEngine : Create_ScreenShot_Resutls_Table() -> ", e);
			}
		}

		public string SendCommand(AppFrameWork.TCPIPServer.TCPIPCommand oCmd)
		{
			// This returns an empty string for every command.
			return "";
		}

		public int RemoteAPITimeout
		{
			get { return m_RemoteAPITimeout; }
			set { m_RemoteAPITimeout = value; }
		}

		public HostState RemoteAPIStatus
		{
			get { return m_RemoteAPIStatus; }
			set { m_RemoteAPIStatus = value; }
		}

		public BRIVATRAAppState RemoteAppState
		{
			get { return m_RemoteAPPState; }
			set { m_RemoteAPPState = value; }
		}

		public string RemoteErrDescription
		{
			get { return m_RemoteErrDesciption; }
			set { m_RemoteErrDesciption = value; }
		}

		public WebUIMessage UIMessage { get; set; }

		public WebUIMessageReply UIMessageResponse { get; set; }
	}

}
