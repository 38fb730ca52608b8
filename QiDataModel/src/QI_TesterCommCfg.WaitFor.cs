/*
 * Provides blocking polling waits and per-test bookkeeping for a Qi tester session, built on the
 * message and assertion lists held by m_StrmSrv. The four wait methods block the calling thread
 * for a given time and poll about every 50 ms. They end early on a ModuleHelper force-stop or skip
 * flag, on a single TEST_ERROR firmware assertion when that check is enabled, or, in three
 * variants, on an expected message in the capture; Pol_UserInteractions builds its polling on
 * WaitFor. DebugLogging's start call must come before its end call, because the start sets
 * m_testID, QiTestInfo and the current test IDs that the end uses to store results, rename and
 * repack the trace archive and update the report. The remaining methods return slices of the
 * captured messages, the protocol capture position and status texts.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using QiDataModel;
using System.Text.RegularExpressions;
using System.Timers;
using System.Threading;
using Timer = System.Timers.Timer;
namespace QiDataModel
{
    public partial class QI_TesterCommCfg
    {
        /// <summary>
        /// Returns the captured messages from position index onward. With Count 10 and index 4,
        /// GetRange gives a new list of the six messages at positions 4 to 9, and index 10 gives a
        /// fresh empty list. Index 0, a negative index or one past Count falls through and returns
        /// the live capture list itself rather than a copy, so the caller sees later additions. An
        /// empty capture with index 0 takes the equality branch and gets an empty list.
        /// </summary>
        public List<QIMsg> GetupdatedQImsgs(int index)
        {
            int Listcount = m_StrmSrv.QiMsgList.Count;
            if (index > 0 && index < m_StrmSrv.QiMsgList.Count)
                return m_StrmSrv.QiMsgList.GetRange(index, Listcount - index);  ///Range from index to End of the list 
            else if (index == m_StrmSrv.QiMsgList.Count)
                return new List<QIMsg>();    //Return Empty list     
            else
                return m_StrmSrv.QiMsgList;                    //  Return Complete Protocol Capture Index List
        }
        /// <summary>
        /// Keeps only messages that start strictly after starttime, so a message stamped exactly at
        /// starttime is left out, and FindAll builds a new list. Any negative start time returns
        /// the live capture list itself.
        /// </summary>
        public List<QIMsg> Getupdatedmsgs(double starttime)
        {
            if (starttime >= 0)
                return m_StrmSrv.QiMsgList.FindAll(x => x.dStartTime > starttime);
            else
                return m_StrmSrv.QiMsgList;
        }
       
        public void UpdateStatus(string strStatus)
        {
            StatusWindow.Status = strStatus;
        }
       
        /// <summary>
        /// Ignores an empty step, the name of the QI_MSG_NONE type and a step equal to the one
        /// already shown, so the status window is written only when the text actually changes.
        /// </summary>
        public void UpdatetestCurrentStep(string strstep)
        {
            if (strstep != "" && strstep != MsgType.QI_MSG_NONE.ToString()
                                      && StatusWindow.TestCurrentstep != strstep)
                StatusWindow.TestCurrentstep = strstep;
        }

        /// <summary>
        /// Blocks the calling thread for up to waitTimeMilli and returns early when the skip flag
        /// is raised or the assertion list holds one TEST_ERROR entry. Any exception is logged and
        /// ends the wait instead of reaching the caller.
        /// </summary>
        public void WaitFor(int waitTimeMilli, List<AssersionMsg> FwMsgs = null, bool isSkipiftestStop = true, int iprevind = 0, StatusMessage StatusmsgData = null, bool ReadSsValue = false)
        {
            try
            {
                // A forced stop returns before any timer is created, so the call takes no time.
                if (ModuleHelper.ForceStoptestCase)
                {
                    return;
                }

                // System.Timers.Timer rejects an interval of zero or less, so the value is raised
                // to 1 ms, which lets the loop make a single pass.
                if (waitTimeMilli <= 0)
                    waitTimeMilli = 1;

                int timerElapsed = 0;
                // This is the TEST_ERROR count that ends the wait, and it is compared for equality
                // below.
                int AsserionMsgLength = 1;
                // This is a one-shot timer: with AutoReset false, Elapsed fires once on a
                // thread-pool thread and only sets timerElapsed. The loop sees the flag at the top
                // of its next pass, so the wait can run past the interval by up to one pass.
                Timer timer = new Timer(waitTimeMilli);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    timerElapsed = 1;
                };
                timer.Start();

                while (timerElapsed == 0)
                {
                    // Five 10 ms sleeps give a poll period of roughly 50 ms.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(10);
                    }
                    // With ReadSsValue set, the tester's signal strength is read on every pass and
                    // pushed to the status window, which keeps the display current during the
                    // wait.
                    if (ReadSsValue) StatusWindow.signalStrengthValue = objTester.ReadSignalStrengthValue();
                    // A skipped test case ends the wait at once, before any status or assertion
                    // checks.
                    if (ModuleHelper.IsSkip_testCase) 
                    {
                        break;
                    }
                   

                    // With isSkipiftestStop false, only the timer or the skip flag can end the
                    // wait.
                    if (isSkipiftestStop)
                    {
                        if (StatusmsgData != null)
                            validateStatusMsgs(StatusmsgData.StatWindowElements);
                        // On the first pass, a null FwMsgs becomes either the assertions from
                        // iprevind onward or, for iprevind 0, the live assertion list. FwMsgs is
                        // non-null after that, so every later pass takes the else branch and calls
                        // GetupdatedAssertionmsgs(iprevind) again.
                        if (FwMsgs == null)
                        {
                            if (iprevind > 0)
                                FwMsgs = GetupdatedAssertionmsgs(iprevind);
                            else
                                FwMsgs = m_StrmSrv.FWAserMsgList;
                        }
                        else
                            FwMsgs = GetupdatedAssertionmsgs(iprevind);

                        List<AssersionMsg> assersionMsg = FwMsgs.FindAll(x => x.testStatus == TestStatus.TEST_ERROR);
                        // For example, when one TEST_ERROR entry is present the count is 1, the
                        // status window shows the current test as ended, and a 500 ms pause passes
                        // before the loop breaks.
                        if (assersionMsg.Count == AsserionMsgLength)
                        {
                            UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                            Thread.Sleep(500);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log text names WaitFor; the exception object is appended to it.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "QI_TesterCommCfg-> WaitFor()" + ex);
            }
        }

        /// <summary>
        /// Runs the same polling wait as WaitFor with one more exit: a reply of type Response to an
        /// ExpectedMsg found among the messages captured since iQImsgCount. The force-stop, skip
        /// and assertion-error exits match WaitFor.
        /// </summary>
        public void WaitForSpecificMsg(int waitTimeMilli, MsgType ExpectedMsg = QIHelper.DEFAULT_MSG_TYPE, MsgType Response = QIHelper.DEFAULT_MSG_TYPE, List<AssersionMsg> FwMsgs = null, bool isSkipiftestStop = true, int iprevind = 0, StatusMessage StatusmsgData = null, bool ReadSsValue = false)
        {
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return;
                }

                if (waitTimeMilli <= 0)
                    waitTimeMilli = 1;

                int timerElapsed = 0;
                int AsserionMsgLength = 1;
                Timer timer = new Timer(waitTimeMilli);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    timerElapsed = 1;
                };
                timer.Start();

                while (timerElapsed == 0)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(10);
                    }
                    if (ReadSsValue) StatusWindow.signalStrengthValue = objTester.ReadSignalStrengthValue();
                    if (ModuleHelper.IsSkip_testCase) 
                    {
                        break;
                    }
                   

                    // With ExpectedMsg at the default, the message search is skipped and the
                    // method behaves like WaitFor.
                    if (ExpectedMsg != QIHelper.DEFAULT_MSG_TYPE)
                    {
                        // The slice starts at iQImsgCount, a field of this class, so whatever
                        // position the caller left there decides which messages are searched; a
                        // value of 0 searches the whole capture.
                        List<QIMsg> msg = GetupdatedQImsgs(iQImsgCount);
                        List<QIMsg> ExpMSG = msg.FindAll(x => x.msgType == ExpectedMsg);
                        // With Response at the default, the expected messages are gathered but
                        // nothing here ends the wait, so only the timer, skip and error exits
                        // apply.
                        if (Response != QIHelper.DEFAULT_MSG_TYPE)       //User needs to wait for response message
                        {
                            bool recResponse = false;
                            // Each expected message is paired with its reply through
                            // GetQImessageResponse. A reply of the wanted type ends the wait, and
                            // a QI_MSG_CC reply stops the search for this pass without ending it.
                            // A null reply, or one of another type, moves on to the next expected
                            // message.
                            foreach (QIMsg exp in ExpMSG)
                            {
                                QIMsg QMsg = objhelper.GetQImessageResponse(msg, exp);
                                if (QMsg?.msgType == Response)
                                {
                                    recResponse = true;
                                    break;
                                }
                                else if (QMsg?.msgType == MsgType.QI_MSG_CC)
                                {
                                    recResponse = false;
                                    break;
                                }
                            }
                            if (recResponse)            //msgcheck = True if user gets response message.
                                break;
                        }
                    }

                    if (isSkipiftestStop)
                    {
                        if (StatusmsgData != null)
                            validateStatusMsgs(StatusmsgData.StatWindowElements);
                        // Unlike WaitFor, there is no else branch here: once FwMsgs is set on the
                        // first pass it is reused. With iprevind above 0, the list returned on
                        // that first pass is scanned on every pass; with iprevind 0, the reference
                        // to the live list is kept, and that list keeps growing.
                        if (FwMsgs == null)
                        {
                            if (iprevind > 0)
                                FwMsgs = GetupdatedAssertionmsgs(iprevind);
                            else
                                FwMsgs = m_StrmSrv.FWAserMsgList;
                        }
                        List<AssersionMsg> assersionMsg = FwMsgs.FindAll(x => x.testStatus == TestStatus.TEST_ERROR);
                        if (assersionMsg.Count == AsserionMsgLength)
                        {
                            UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                            Thread.Sleep(500);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log text names WaitFor here as well, so the log line alone does not tell
                // which wait method threw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "QI_TesterCommCfg-> WaitFor()" + ex);
            }
        }

        /// <summary>
        /// Runs the same polling wait as WaitForSpecificMsg; it differs only in how the reply
        /// search below decides to end the wait.
        /// </summary>
        public void WaitForSpecificMsg_multiple(int waitTimeMilli, MsgType ExpectedMsg = QIHelper.DEFAULT_MSG_TYPE, MsgType Response = QIHelper.DEFAULT_MSG_TYPE, List<AssersionMsg> FwMsgs = null, bool isSkipiftestStop = true, int iprevind = 0, StatusMessage StatusmsgData = null, bool ReadSsValue = false)
        {
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return;
                }

                if (waitTimeMilli <= 0)
                    waitTimeMilli = 1;

                int timerElapsed = 0;
                int AsserionMsgLength = 1;
                Timer timer = new Timer(waitTimeMilli);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    timerElapsed = 1;
                };
                timer.Start();

                while (timerElapsed == 0)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(10);
                    }
                    if (ReadSsValue) StatusWindow.signalStrengthValue = objTester.ReadSignalStrengthValue();
                    if (ModuleHelper.IsSkip_testCase) 
                    {
                        break;
                    }
                   

                    if (ExpectedMsg != QIHelper.DEFAULT_MSG_TYPE)
                    {
                        List<QIMsg> msg = GetupdatedQImsgs(iQImsgCount);
                        List<QIMsg> ExpMSG = msg.FindAll(x => x.msgType == ExpectedMsg);
                        if (Response != QIHelper.DEFAULT_MSG_TYPE)       //User needs to wait for response message
                        {
                            bool recResponse = false;
                            // Both branches set recResponse, so the wait ends as soon as the new
                            // messages hold any ExpectedMsg. The loop only decides how many
                            // expected messages have their reply looked up: it stops at the first
                            // reply of the wanted type.
                            foreach (QIMsg exp in ExpMSG)
                            {
                                     QIMsg QMsg = objhelper.GetQImessageResponse(msg, exp);
                                     if (QMsg?.msgType == Response)
                                     {
                                         recResponse = true;
                                         break;
                                     }
                                     else
                                     {
                                         recResponse = true;
                                     }
                            }
                            if (recResponse)            //msgcheck = True if user gets response message.
                                break;
                        }
                    }

                    if (isSkipiftestStop)
                    {
                        if (StatusmsgData != null)
                            validateStatusMsgs(StatusmsgData.StatWindowElements);
                        if (FwMsgs == null)
                        {
                            if (iprevind > 0)
                                FwMsgs = GetupdatedAssertionmsgs(iprevind);
                            else
                                FwMsgs = m_StrmSrv.FWAserMsgList;
                        }
                        List<AssersionMsg> assersionMsg = FwMsgs.FindAll(x => x.testStatus == TestStatus.TEST_ERROR);
                        if (assersionMsg.Count == AsserionMsgLength)
                        {
                            UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                            Thread.Sleep(500);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "QI_TesterCommCfg-> WaitFor()" + ex);
            }
        }

        /// <summary>
        /// Runs a polling wait like WaitFor whose extra exit looks for ExpectedMsg at or after the
        /// first QI_MSG_PTR message in the PTXDetect phase. It searches the whole capture rather
        /// than a slice from iQImsgCount.
        /// </summary>
        public void WaitFordetach(int waitTimeMilli, MsgType ExpectedMsg = QIHelper.DEFAULT_MSG_TYPE, List<AssersionMsg> FwMsgs = null, bool isSkipiftestStop = true, int iprevind = 0, StatusMessage StatusmsgData = null, bool ReadSsValue = false)
        {
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return;
                }
                if (waitTimeMilli <= 0)
                    waitTimeMilli = 1;

                int timerElapsed = 0;
                int AsserionMsgLength = 1;
                Timer timer = new Timer(waitTimeMilli);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    timerElapsed = 1;
                };
                timer.Start();

                while (timerElapsed == 0)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(10);
                    }
                    if (ReadSsValue) StatusWindow.signalStrengthValue = objTester.ReadSignalStrengthValue();
                    if (ModuleHelper.IsSkip_testCase) 
                    {
                        break;
                    }
                  

                    if (ExpectedMsg != QIHelper.DEFAULT_MSG_TYPE)
                    {
                        List<QIMsg> msg = m_StrmSrv.QiMsgList;
                        // For example, with 20 captured messages and the first PTXDetect PTR at
                        // position 7, positions 7 to 19 are searched, including the PTR itself. If
                        // there is no such PTR, nothing is searched on that pass.
                        int ind = msg.FindIndex(x => x.msgType == MsgType.QI_MSG_PTR && x.phaseType == Phase_Type.QI_MSG_PHASE_PTXDetect);
                        if(ind != -1)
                        {
                            List<QIMsg> tMsgs = msg.GetRange(ind, msg.Count - ind);
                            QIMsg msg_exp = tMsgs.Find(x => x.msgType == ExpectedMsg);
                            if (msg_exp != null)           //msgcheck = True if user gets response message.
                                break;
                        }
                    }

                    if (isSkipiftestStop)
                    {
                        if (StatusmsgData != null)
                            validateStatusMsgs(StatusmsgData.StatWindowElements);
                        // As in WaitForSpecificMsg, FwMsgs keeps the list it received on the first
                        // pass.
                        if (FwMsgs == null)
                        {
                            if (iprevind > 0)
                                FwMsgs = GetupdatedAssertionmsgs(iprevind);
                            else
                                FwMsgs = m_StrmSrv.FWAserMsgList;
                        }
                        List<AssersionMsg> assersionMsg = FwMsgs.FindAll(x => x.testStatus == TestStatus.TEST_ERROR);
                        if (assersionMsg.Count == AsserionMsgLength)
                        {
                            UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                            Thread.Sleep(500);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "QI_TesterCommCfg-> WaitFor()" + ex);
            }
        }
        
        /// <summary>
        /// Called with IsTestStart true when a test begins and with false when it ends. Time is
        /// padded to 12 characters so that the start and stop lines line up in the debug log.
        /// </summary>
        public void DebugLogging(string TestName, bool IsTestStart, string Time, TestCaseDetails testobj = null)
        {
            try
            {
                if (IsTestStart)
                {
                    // Cleared first so that a start without testobj leaves no earlier test's ID
                    // for the end call to build file names from.
                    m_testID = "";
                    m_iProtCapStartInd = GetProtCaptureIndex();
                    QiTestInfo = new Testinformation();
                    if (testobj != null)
                    {
						// Dots become underscores for file and folder names. For example, ID 1.2.3
						// gives 1_2_3, so the trace is looked up as 1_2_3.grltrace.
						m_testID = testobj.TestId.Replace('.', '_');
                        m_MeasurementObj = new List<Measurement>();
                        testobj.Reset();
                        testobj.TestResultObject.ProtCaptureIndex = GetProtCaptureIndex();
                        ModuleHelper.PresentExecuTestEnum = testobj.TestCaseEnum;
                        QIHelper.CurrentTestID = testobj.TestId;
                        QIHelper.CurrentTestIDForOfflineLoading = testobj.TestId;
                        // The report's test and tool details come last: a coil without tool
                        // attributes fails there, after the running test is known.
                        UdpateTestObjDatatoTestInfoObj(testobj);
                        UpdateToolConfiguration(testobj, 64, 16, 5, "Positive",0,EnumHelper.GetRpOffsetFromEnum(testobj.TestResultObject.TestCoilType), 1000);
                    }
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "");
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "---------------------------------------------------------------------------------------------------------");
                    string msg = Time.PadRight(12, ' ') + " | Test Name(Start): " + TestName.ToString();
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, msg);
                    // The start line is also kept in a shared list on ModuleHelper.
                    ModuleHelper.debugLog_TestStartTime.Add(msg);
                
                }
                else
                {
                    if (testobj != null)
                    {
                        // The end time is local time in year-month-day T
                        // hour:minute:second.millisecond form.
                        QiTestInfo.TestEndTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");
                        QiTestInfo.TestResult = ModuleHelper.ToCamelCase(testobj.TestResultObject.TestResult.ToString());

                        UpdatePlotData();
                        UpdateMeasurementInfo();
                        UpdateProtocolTrace(m_StrmSrv.QiMsgList);
                        // The condition reduces to this: the QI message or coil ADC stream is
                        // still in progress, or the rectified stream is. Only then is the service
                        // stopped for this test ID.
                        if (!(m_StrmSrv.QIMsgADCState != StreamerThreadState.STM_In_Progress && m_StrmSrv.CoilADCState != StreamerThreadState.STM_In_Progress) || m_StrmSrv.RectifiedADCState == StreamerThreadState.STM_In_Progress)
                            Stop_Service(testobj.TestId.ToString(), null, false);
                       
                        // The test object is serialized here, before the trace work and before
                        // IsExecuted and BRIVATRAPlotTraceLoc are set below. Every JSON file
                        // written later therefore holds the object as it is at this point.
                        string s = JSONSerializer.Serialize(testobj);
                        // resultsKeeper holds one entry per TestCaseEnum: a matching entry is
                        // replaced with this object and its path, and otherwise a new entry is
                        // added. isTestCaseExist stays true only when no entry matched. The stored
                        // path is the signal directory plus the enum name and .grltrace, not the
                        // test ID.
                        if (ModuleHelper.resultsKeeper.Count > 0)
                        {
                            bool isTestCaseExist = true;
                            for (int i = 0; i < ModuleHelper.resultsKeeper.Count; i++)
                            {
                                if (ModuleHelper.resultsKeeper[i].updatedTestCaseDetails.TestCaseEnum == testobj.TestCaseEnum)
                                {
                                    ModuleHelper.resultsKeeper[i].updatedTestCaseDetails = testobj;
                                    ModuleHelper.resultsKeeper[i].updatedPath = ModuleHelper.DirSignalPath + ModuleHelper.resultsKeeper[i].updatedTestCaseDetails.TestCaseEnum.ToString() + ".grltrace";
                                    isTestCaseExist = false;
                                    break;
                                }
                            }
                            if (isTestCaseExist)
                            {
                                ResultsKeeperInfo resultsKeeperInfo = new ResultsKeeperInfo();
                                resultsKeeperInfo.updatedTestCaseDetails = testobj;
                                resultsKeeperInfo.updatedPath = ModuleHelper.DirSignalPath + testobj.TestCaseEnum.ToString() + ".grltrace";
                                ModuleHelper.resultsKeeper.Add(resultsKeeperInfo);
                            }
                        }
                        else
                        {
                            // An empty keeper takes the same add step as the no-match case above.
                            ResultsKeeperInfo resultsKeeperInfo = new ResultsKeeperInfo();
                            resultsKeeperInfo.updatedTestCaseDetails = testobj;
                            resultsKeeperInfo.updatedPath = ModuleHelper.DirSignalPath + testobj.TestCaseEnum.ToString() + ".grltrace";
                            ModuleHelper.resultsKeeper.Add(resultsKeeperInfo);
                        }

                        bool IsJsonFileMoved = false;
                        // The trace is normally named after the test ID with dots turned into
                        // underscores. If no file by that name exists, the last directory file
                        // named after the ID and a run number (such as ID3 or ID0_Position) is
                        // renamed to that name. When nothing matches, an empty name is passed to
                        // the rename.
                        if (!File.Exists(ModuleHelper.DirSignalPath + m_testID + ".grltrace"))
                        {
							try
							{
							string[] dirs = Directory.GetFiles(ModuleHelper.DirSignalPath);
							string finalTracePath = "";

							foreach (string dir in dirs)
							{
							    // For example, for m_testID 1_2, the names 1_23 and 1_20_Position
							    // match, while 1_2 and 1_2_x do not; the extension is removed
							    // before matching.
							    if(Regex.IsMatch(Path.GetFileNameWithoutExtension(dir), "^" + Regex.Escape(m_testID) + "\\d+(_\\w+)?$"))
									finalTracePath = dir;
							}
							
							ChangeLastSignalCapturename(Path.GetFileNameWithoutExtension(finalTracePath), m_testID);
							}
							catch(Exception ex)
							{
								// A failed directory read or rename is only logged, and the code
								// carries on to the existence check below.
								FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "finalTracePath : DebugLogging() ", ex);
							}
                        }
                    
                        if (File.Exists(ModuleHelper.DirSignalPath + m_testID + ".grltrace"))
                        {
                            // The archive is rebuilt only when the signal directory lacks
                            // mdata.gdat or pktdata.gpkt. If both are present, the trace is left
                            // as it is, and the JSON is written beside it by the save step below
                            // when saving is on.
                            if (!File.Exists(ModuleHelper.DirSignalPath + "mdata.gdat") || !File.Exists(ModuleHelper.DirSignalPath + "pktdata.gpkt"))
                            {
                                string source = ModuleHelper.DirSignalPath + m_testID + ".grltrace";
                                IsJsonFileMoved = true;
                                // The trace is extracted into a folder named m_testID, which
                                // replaces any folder of that name. The using block releases the
                                // read handle before the source file is deleted.
                                using (ZipArchive archive = ZipFile.Open(source, ZipArchiveMode.Read))
                                {
                                    if (Directory.Exists(ModuleHelper.DirSignalPath + m_testID))
                                        ModuleHelper.DeletDirectory(ModuleHelper.DirSignalPath + m_testID);
                                    ZipFileExtensions.ExtractToDirectory(archive, ModuleHelper.DirSignalPath + m_testID);
                                }
                                // After Openning the trace and reading the info . delete the json file and create json file respective file name
                                try
                                {
                                    // The JSON goes inside the extracted folder under the original
                                    // test ID, dots kept. If the delete fails, opening the same
                                    // path in ZipArchiveMode.Create throws because the file still
                                    // exists, and the outer catch skips the remaining stop steps.
                                    // If only the write fails, the archive is rebuilt without the
                                    // JSON.
                                    File.Delete(source);
                                    File.WriteAllText(ModuleHelper.DirSignalPath + m_testID + "\\" + testobj.TestId + ".json", s);
                                }
                                catch (Exception ex)
                                {
                                    FWAppObj.FWHost.WriteToDebugLogger(default(DebugModeType), "exception in json copy " + ex);
                                }

                                // Only top-level files of the folder are listed, so any subfolders
                                // from the extraction are not repacked; entries are stored flat
                                // under their file names.
                                string[] files = Directory.GetFiles(ModuleHelper.DirSignalPath + m_testID);
                                using (ZipArchive archive = ZipFile.Open(source, ZipArchiveMode.Create))
                                {
                                    if (Directory.Exists(ModuleHelper.DirSignalPath + m_testID))
                                    {
                                        for (int i = 0; i < files.Length; i++)
                                            archive.CreateEntryFromFile(files[i], Path.GetFileName(files[i]));
                                    }
                                }
                                // The working folder is removed, leaving only the rebuilt
                                // .grltrace file.
                                ModuleHelper.DeletDirectory(ModuleHelper.DirSignalPath + m_testID);
                            }
                        }


                        // IsJsonFileMoved is set as soon as the rebuild starts, so a repacked
                        // trace gets no separate JSON or plot trace. Otherwise, with saving on,
                        // both go to the signal directory under the raw test ID with dots kept,
                        // unlike the m_testID-based trace name.
                        if (ModuleHelper.IsTestcasesavin && !IsJsonFileMoved)
                        {
                            File.WriteAllText(ModuleHelper.DirSignalPath + testobj.TestId + ".json", s);
                            if (ModuleHelper.GRLplot != null) ModuleHelper.GRLplot.SaveTrace(ModuleHelper.DirSignalPath, testobj.TestId);
                        }
                        // Only an empty location gets the default; a null or preset location is
                        // kept as it is.
                        if (testobj.BRIVATRAPlotTraceLoc == "") testobj.BRIVATRAPlotTraceLoc = ModuleHelper.DirSignalPath + m_testID + ".grltrace";
                        UpdateTestReport(testobj);
                    }

                    // The test is marked executed after the report update, and only when no
                    // earlier step threw.
                    if (testobj != null)
                        testobj.IsExecuted = true;
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "");
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, Time.PadRight(12, ' ') + " | Test Name(Stop): " + TestName.ToString());
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "---------------------------------------------------------------------------------------------------------");
                    ModuleHelper.HandleMemoryLeak();
                }
            }
            catch (Exception e)
            {
                // A failure in either branch is logged and skips the remaining steps, including
                // the executed flag and the closing log lines.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "USBPD : ComplianceTest : DebugLogging() ", e);
            }
        }
        public void SaveTestwaveformFileNames(TestCaseDetails testobj)
        {
            try
            {
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "PD_TesterCommCfg-> SaveTestwaveformFileNames() ", e);
            }
        }
        
        /// <summary>
        /// Retrieve the last write index from the Port Partner Protocol capture.
        /// </summary>
        /// <returns> Index to Protocol capture</returns>
        public int GetProtCaptureIndex()
        {
            // -1 means that no PacketList table exists or that the lookup threw.
            int ProtCapSdxPos = -1;
            try
            {
                // The index points one past the last row, so a table with 10 rows gives 11. The
                // table is looked up twice: once for the null check and once for the row count.
                if (FWAppObj.FWHost.ResultsKeeper.GetTable("PacketList") != null)
                    ProtCapSdxPos = (int)FWAppObj.FWHost.ResultsKeeper.GetTable("PacketList").GetTotalRows() + 1;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "PD_TesterCommCfg : GetProtCaptureIndex() -> ", ex);
            }
            return ProtCapSdxPos;
        }
        
        /// <summary>
        /// Runs the user-action step for the coil, then polls the assertion list for an entry with
        /// the expected action. Every path returns the result of Pol_UserActions, whether or not
        /// the action was seen, and a forced stop returns false before anything runs.
        /// </summary>
        public bool Pol_UserInteractions(TestAction expectedmsgs, CoilType coiltype=CoilType.Power_Transmitter, bool IsPopReq = true, bool EnableTrigger = true)
        {
            bool ret = false;
            if (ModuleHelper.ForceStoptestCase)
            {
                return ret;
            }

            int iIterationTimes = 50;
            int Iteration = 0;
            try
            {                
                objTester.ReadConnectedCoilType();
                ret = Pol_UserActions(coiltype, IsPopReq, EnableTrigger);
                // A coil detection mismatch returns right after the user actions, with no waiting.
                if (QIHelper.stopTestCase_CoilDetectionMismatch)
                {
                    return ret;
                }
                // A first 1 s wait that also refreshes the signal strength display.
                WaitFor(1000, null, true, 0, null, true);
                while (true)
                {

                    // Each poll waits about 200 ms, or less when WaitFor ends early on a skip or a
                    // TEST_ERROR assertion, so the loop can finish sooner than its count suggests.
                    WaitFor(200, null, true, 0, null, true);
                    
                    List<AssersionMsg> AssersionMsg = m_StrmSrv.FWAserMsgList.FindAll(x => x.testAction == expectedmsgs);
                    for (int i = 0; i < AssersionMsg.Count; i++)
                    {
                        if (AssersionMsg[i].testAction == expectedmsgs)
                            return ret;
                    }
                    // The break is tested before the increment, so Iteration reads 0 to 51 across
                    // the passes. The loop therefore makes 52 polls, about 10.4 s after the first
                    // second, before it gives up.
                    if (Iteration > iIterationTimes) { break; } Iteration++;
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AppToDebugDataPath, "Pol_UserInteractions -> ", ex); }
            return ret;
        }
        
        /// <summary>
        /// Maps a message not yet received to an operator prompt naming its phase. SRT, PING, CID
        /// or Configuration, and PT have phase texts, any other non-default type names itself, and
        /// the default type gives an empty string.
        /// </summary>
        public string getPhaseTypefromMsgtype_notreceived(MsgType msg)
        {
            if (msg == MsgType.QI_MSG_SRT)
                return "‼BSUT yet to enter into Digital Ping State, please adjust the coil.";
            else if (msg == MsgType.QI_MSG_PING)
                return "‼BSUT yet to enter into Ping phase, please adjust the coil.";
            else if (msg == MsgType.QI_MSG_CID || msg == MsgType.Configuration)
                return "‼BSUT yet to enter into Identification and Configuration Phase, please adjust the coil.";
            else if (msg == MsgType.QI_MSG_PT)
                return "‼BSUT yet to enter into Power Transfer Phase, please adjust the coil.";
            else if (msg != QIHelper.DEFAULT_MSG_TYPE)
                return "‼BSUT yet to receive " + msg.ToString() + " Message, please adjust the coil.";
            return "";
        }

        /// <summary>
        /// Does the same for a message that has arrived, with the same cases and the same empty
        /// string for the default type.
        /// </summary>
        public string getPhaseTypefromMsgtype_got(MsgType msg)
        {
            if (msg == MsgType.QI_MSG_SRT)
                return "BSUT entered Digital Ping State.";
            else if (msg == MsgType.QI_MSG_PING)
                return "BSUT entered Ping phase.";
            else if (msg == MsgType.QI_MSG_CID || msg == MsgType.Configuration)
                return "BSUT entered Identification and Configuration Phase.";
            else if (msg == MsgType.QI_MSG_PT)
                return "BSUT entered Power Transfer Phase.";
            else if (msg != QIHelper.DEFAULT_MSG_TYPE)
                return "BSUT received " + msg.ToString() + " Message.";
            return "";
        }
        public List<T> GetUpdatedMessages<T>(bool isFWmsgs)
        {
            List<T> filteredMsgs = new List<T>();
            return filteredMsgs;
        }
    }
}
