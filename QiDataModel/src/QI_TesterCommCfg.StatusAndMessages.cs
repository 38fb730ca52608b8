/*
 * Checks incoming firmware assertion and QI messages against the expected test steps, decides
 * whether a test case applies to the current DUT profile, writes per-test report folders and
 * files, and fills QiTestInfo for the JSON report. It also runs operator prompts that block the
 * calling thread. Each prompt posts a WebUIMessage through FWAppObj.FWHost.UIMessage, resets
 * UIMessageResponse, and then polls until HasResponse becomes true. While it waits it refreshes
 * temperatures, coil-removal checks or signal strength. All prompts share the host's UIMessage,
 * UIMessageResponse and messageBoxIndex fields, and the objTester connection, so only one prompt
 * can be live at a time.
 */
namespace QiDataModel 
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Management;
    using System.Windows.Forms;
    using TelroTra;
    using AppFrameWork;
    using TeldeVio;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.IO;
    using System.Xml.Linq;
    using Newtonsoft.Json;
    using System.IO.Compression;
    using System.Drawing;

    public partial class QI_TesterCommCfg
    {
        /// <summary>
        /// Each call looks only at the first pending element. When it matches, the element is
        /// removed, so the next call checks the following step; unmatched elements stay at the head
        /// of the list.
        /// </summary>
        public void validateStatusMsgs(List<StatusMessageElement> data)
        {
            try
            {
                bool bfound = false;
                // The null-conditional makes a null list compare as false against 0, so null and
                // empty lists both skip all work.
                if (data?.Count > 0)
                {
                    StatusMessageElement idata = data.First();
                    TestExecutionStatus testExecStatus = objTester.GetTestStatus();
                    // The status stays empty when the tester is neither running nor ended, and the
                    // progress line then shows no state word.
                    string status = "";
                    if (testExecStatus.testStatus == TestStatus.TEST_RUNNING)
                        status = "Running";
                    if (testExecStatus.testStatus == TestStatus.TEST_ENDED)
                        status = "Ended";
                    // The progress line is written before matching, using the step reached by the
                    // previous successful call.
                    UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": " + status + " [Current Step: " + iFinishedSteps.ToString() + " out of " + itotalstepIDs.ToString() + "]");
                    if (idata.IsFwMsg)
                    {
                        List<AssersionMsg> Assertionmessages = GetupdatedAssertionmsgs(FWassertionsCount);
                        if (Assertionmessages?.Count > 0)
                        {
                            AssersionMsg amsg = null;
                            // With a positive load, an assertion must match both message type and
                            // EloadValue. For example, an expected type with 10 ohms matches only
                            // an assertion of that type whose EloadValue is 10. A zero or negative
                            // load matches on type alone.
                            if (idata.EloadinOhms > 0)
                                amsg = Assertionmessages.Find(x => x.msgType == idata.expectedmsg && x.EloadValue == idata.EloadinOhms);
                            else
                                amsg = Assertionmessages.Find(x => x.msgType == idata.expectedmsg);
                            if (amsg != null)
                            {
                                UpdateStatus(idata.strReceivedExpData);
                                bfound = true;
                            }
                            else
                            {
                                // In the firmware branch the not-received text is shown only when
                                // it is non-empty; the QI branch below shows it unconditionally.
                                if (idata.strNotreceivedExpData != "")
                                    UpdateStatus(idata.strNotreceivedExpData);
                            }
                        }
                        else
                            UpdateStatus("Not yet received Firmware messages.!");
                    }
                    else
                    {
                        List<QIMsg> qiMsgs = GetupdatedQImsgs();
                        if (qiMsgs?.Count > 0)
                        {
                            QIMsg msg = qiMsgs.Find(x => x.msgType == idata.expectedmsg);
                            // For tenthOct the presence of any QI message of the expected type is
                            // enough; no element value is checked.
                            if (idata.decode_element == MsgDecodedEnum.tenthOct)
                            {
                                if (msg != null)
                                {
                                    UpdateStatus(idata.strReceivedExpData);
                                    bfound = true;
                                }
                                else
                                    UpdateStatus(idata.strNotreceivedExpData);
                            }
                            else
                            {
                                // Scans every QI message of the expected type for an element
                                // decoded as decode_element. With decoded_Value null, any such
                                // element counts as a match. Otherwise DecodedVal must equal the
                                // value cast to int: an expected value of 3 matches only an
                                // element whose DecodedVal is 3.
                                List<QIMsg> datamsgs = qiMsgs.FindAll(x => x.msgType == idata.expectedmsg);
                                bool FoooundCheck = false;
                                foreach (QIMsg msg1 in datamsgs)
                                {
                                    QIMsgElement iMsgelements = msg1.iMsgElements.Find(x => x.msgDecoded == idata.decode_element);
                                    if (iMsgelements != null)
                                    {
                                        if (idata.decoded_Value != null)
                                        {
                                            if (iMsgelements.DecodedVal == (int)idata.decoded_Value)
                                            {
                                                FoooundCheck = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            FoooundCheck = true;
                                            break;
                                        }
                                    }
                                }
                                if (FoooundCheck)
                                {
                                    UpdateStatus(idata.strReceivedExpData);
                                    bfound = true;
                                }
                                else
                                {
                                    UpdateStatus(idata.strNotreceivedExpData);
                                    bfound = false;
                                }
                            }
                        }
                        else
                            UpdateStatus("Not yet received QI messages.!");
                    }
                    if (bfound)
                    {
                        // The counter is set to the element's StepID rather than incremented, so
                        // steps may skip numbers. The progress line is redrawn so it shows the
                        // step just reached.
                        iFinishedSteps = idata.StepID;
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": " + status + " [Current Step: " + iFinishedSteps.ToString() + " out of " + itotalstepIDs.ToString() + "]");
                        data.Remove(idata);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. If the throw comes before the removal, the
                // element stays queued for the next call.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "QI_TesterCommConfg: validateStatusMsgs()" + ex);
            }
        }

        /// <summary>
        /// Returns true only when the DUT profile is EPP, MP or BPP and the power profile is not in
        /// that profile's excluded set. Any other DUT profile yields false. For example, a BPP DUT
        /// with EPP_Only gives false, while an MP DUT with BPP_EPP gives true.
        /// </summary>
        public bool GettestCaseSupprotStatus(SupportedPowerProfile powerProfile)
        {
            bool bReturnVal = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // For EPP only the three EPP-containing values are excluded; NONE is not excluded
                // in this branch, unlike the MP and BPP branches.
                if (powerProfile != SupportedPowerProfile.EPP5_Only && powerProfile != SupportedPowerProfile.EPP_EPP5 && powerProfile != SupportedPowerProfile.EPP_Only)
                {
                    bReturnVal = true;
                }
            }
            else if (QIHelper._dutProfile == DutProfile.MP)
            {
                if (powerProfile != SupportedPowerProfile.NONE && powerProfile != SupportedPowerProfile.EPP5_Only && powerProfile != SupportedPowerProfile.BPP_EPP5)
                {
                    bReturnVal = true;
                }
            }
            else if (QIHelper._dutProfile == DutProfile.BPP)
            {
                if (powerProfile != SupportedPowerProfile.NONE && powerProfile != SupportedPowerProfile.EPP_Only && powerProfile != SupportedPowerProfile.BPP_EPP)
                {
                    bReturnVal = true;
                }
            }
            return bReturnVal;
        }

        /// <summary>
        /// Builds DirTempreport plus a backslash plus the enum member name of the test case, and
        /// creates the folder if it is absent. On any exception it returns an empty string, which
        /// callers use as the failure signal.
        /// </summary>
        public string CreateTestCaseDIrectory(TestCaseDetails testCase)
        {
            string strTestCaseDir = "";
            try
            {
                strTestCaseDir = ModuleHelper.DirTempreport + "\\" + testCase.TestCaseEnum.ToString();
                if (!Directory.Exists(strTestCaseDir))
                    Directory.CreateDirectory(strTestCaseDir);
            }
            catch (Exception ex)
            {
                strTestCaseDir = "";
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "QITestEngine1.2.4-> CreateTestCaseDIrectory()" + ex);
            }
            return strTestCaseDir;
        }

        /// <summary>
        /// Writes the report only when the folder could be made. The HTML report gets every QI
        /// message held by m_StrmSrv. The JSON report reads QiTestInfo as it currently stands, so
        /// the fields filled by UdpateTestObjDatatoTestInfoObj and UpdateToolConfiguration must
        /// already be set. The packet log and waveform files are copied afterwards.
        /// </summary>
        public void UpdateTestReport(TestCaseDetails testCase)
        {
            try
            {
                string strTestCaseDir = CreateTestCaseDIrectory(testCase);
                if (strTestCaseDir != "")
                {
                    BRIVATRA_Report_Module RReport = new BRIVATRA_Report_Module();
                    RReport.GenerateTestHTML_Report(ModuleHelper.GetCurrentDateAndTime(), strTestCaseDir, testCase, m_StrmSrv.AllQImsgs);

                    // DirSignalPath is joined to "JsonFiles" with no separator, so it must already
                    // end in one; ChangeLastSignalCapturename relies on the same thing.
                    RReport.GenerateJsonReportIndividaul(ModuleHelper.DirSignalPath + "JsonFiles", QiTestInfo);
                    RReport.CopyPacketLog(strTestCaseDir, testCase);
                    RReport.CopyWfmTestCaseFiles(ModuleHelper.DirSignalPath, strTestCaseDir, testCase.TestId);

                }
                else
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "##### Unable to create Report folder " +
                        ModuleHelper.DirTempreport + "\\" + testCase.TestCaseEnum.ToString());
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "QITestEngine1.2.4-> CreateTestCaseDIrectory()" + ex);
            }
        }

        /// <summary>
        /// Blocks the caller, polling every 500 ms until the UI sets HasResponse, then returns the
        /// reply button cast to DialogResult. It returns OK if anything throws. A null title falls
        /// back to the application's display name.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowMessageFODTestCases(string strMsg,string strMsgTitle = null, MessageBoxButtons msgBtn =
              MessageBoxButtons.OK, MessageBoxIcon msgIcon = MessageBoxIcon.Asterisk)
        {
            if (strMsgTitle == null)
            {
                strMsgTitle = FWAppObj.FWHost.AppDisplayName;
            }
            string strOld = strMsg;
            DialogResult dialog = DialogResult.OK;
            try
            {
                int i = 0;
                // The message is posted invalid first, then a fresh reply object with HasResponse
                // false is installed before the message is marked valid. Because the loop tests
                // the new reply object, an earlier answer cannot end this prompt at once.
                FWAppObj.FWHost.UIMessage = new WebUIMessage { IsValid = false, Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = msgIcon, Message = strMsg, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex};
                FWAppObj.FWHost.UIMessageResponse = new WebUIMessageReply() { HasResponse = false };
                FWAppObj.FWHost.UIMessage.IsValid = true;
                while (!FWAppObj.FWHost.UIMessageResponse.HasResponse)
                { 
                    System.Threading.Thread.Sleep(500);
                    // The text is reset to the caller's message on each pass, so the temperature
                    // lines replace the previous ones instead of piling up.
                    strMsg = strOld;
                    List<float> FwTemperatures = new List<float>();
                    // When temperature streaming is off, values are read from the tester;
                    // otherwise the cached ambient and coil values from QIHelper are used. In both
                    // cases index 0 is ambient and index 1 is coil.
                    if (!FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                        FwTemperatures = objTester.GetCurrentTempValues();
                    else
                        FwTemperatures = new List<float> { QIHelper._AMbTemp, QIHelper._Coiltemp };
                    // At least two readings are needed; with fewer, only the caller's text is
                    // shown on that pass.
                    if (FwTemperatures.Count > 1)
                    {
                        // The "#0.##" format keeps up to two decimals with no trailing zeros, so
                        // 25.456 shows as "25.46" and 25 as "25".
                        strMsg += "Current Coil Temperature :" + FwTemperatures[1].ToString("#0.##") + " °C " + "\nCurrent Ambient Temperature :" + FwTemperatures[0].ToString("#0.##") + " °C " + "\n";
                    }
                    // Every re-post is a new message object with the next messageBoxIndex.
                    FWAppObj.FWHost.UIMessage = new WebUIMessage { IsValid = true, Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = msgIcon, Message = strMsg, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex };
                    i++;
                }
                // Once answered, the message is invalidated and its text cleared so the UI stops
                // showing it.
                FWAppObj.FWHost.UIMessage.IsValid = false;
                FWAppObj.FWHost.UIMessage.Message = "";
                dialog = (DialogResult)FWAppObj.FWHost.UIMessageResponse.ResponseButton;
            }
            catch (Exception)
            {
            }
            return dialog;
        }
        /// <summary>
        /// Two modes. When IscoilRemovepop_up is true, the prompt waits for the coil to be removed.
        /// When it is false, it waits for the coil to be placed. In both modes it returns the
        /// operator's button, or OK if an exception is logged. A passing voltage check sets
        /// IsAutoClosePopUp. The loop itself still ends only when HasResponse becomes true.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowMessage_Place_and_remove(string strMsg, string strMsgTitle = null
    , System.Windows.Forms.MessageBoxButtons msgBtn = System.Windows.Forms.MessageBoxButtons.OK, bool IscoilRemovepop_up = true)
        {

            if (strMsgTitle == null)
            {
                strMsgTitle = FWAppObj.FWHost.AppDisplayName;
            }
            string strOld = strMsg;
            DialogResult dialog = DialogResult.OK;
            int i = 0, iCoilDetachCount;

            try
            {
                i = 0;
              
                FWAppObj.FWHost.UIMessage = new WebUIMessage { Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = MessageBoxIcon.Asterisk, Message = strMsg, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex };
                FWAppObj.FWHost.UIMessage.IsAutoClosePopUp = false;
                FWAppObj.FWHost.UIMessage.IsValid = false;

                FWAppObj.FWHost.UIMessageResponse = new WebUIMessageReply() { HasResponse = false };
                FWAppObj.FWHost.UIMessage.IsValid = true;

                // Baseline of the host's coil-removal counter; each mode compares later readings
                // against it to see whether detach events happened during the last window.
                iCoilDetachCount = FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect;
                while (!FWAppObj.FWHost.UIMessageResponse.HasResponse)
                {                    
                    double dVoltage = 0;
                    // IsValid is re-asserted on every pass while waiting.
                    if (!FWAppObj.FWHost.UIMessage.IsValid)
                        FWAppObj.FWHost.UIMessage.IsValid = true;
                    if (IscoilRemovepop_up)
                    {
                        Thread.Sleep(500);
                        // The check runs once i passes 6, that is on the eighth 500 ms pass, about
                        // 4 s after the last reset. Each check adds roughly 2 s more inside
                        // ValidateRectifiedVoltage.
                        if (i > 6)
                        {
                            // An unchanged counter means no new detach events in the window. The
                            // coil then counts as removed only if the peak rectified voltage stays
                            // below 0.1. If the counter moved, the baseline and window restart.
                            if (iCoilDetachCount == FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect)
                            {
                                if (ValidateRectifiedVoltage(true, out dVoltage))
                                    FWAppObj.FWHost.UIMessage.IsAutoClosePopUp = true;
                                else
                                {
                                    strMsg = strOld + "\n Tester unable to see Ping messages but identified BSUT ping voltage, please remove the coil completely.";
                                    updateShowmsg_pop_up(strMsg, strMsgTitle, msgBtn);
                                    iCoilDetachCount = FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect;
                                    i = 0;
                                }
                            }
                            else
                            {
                                iCoilDetachCount = FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect;
                                i = 0;
                            }
                        }
                    }
                    else
                    {
                        if (i > 6)
                        {
                            // Placement needs the counter to have grown by at least two since the
                            // baseline. With a baseline of 5, it must read 7 or more before the
                            // voltage is tested.
                            if (FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect > (iCoilDetachCount+1))
                            {
                                if (ValidateRectifiedVoltage(false, out dVoltage))
                                    FWAppObj.FWHost.UIMessage.IsAutoClosePopUp = true;
                                else
                                {
                                    strMsg = strOld + "\n Tester unable to see expected BSUT ping voltage, please adjust the coil again.";
                                    updateShowmsg_pop_up(strMsg, strMsgTitle, msgBtn);
                                    iCoilDetachCount = FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect;
                                    i = 0;
                                }

                            }
                            else
                            {
                                // Without enough counter movement, the voltage is still sampled. A
                                // pass here needs both top samples above 0.3, so the hint is added
                                // only when the lower of them lies between 0.3 and 1.0. For
                                // example, top samples of 0.5 and 0.6 give 0.5 and show the hint.
                                if (ValidateRectifiedVoltage(false, out dVoltage))
                                {
                                    if (dVoltage < 1.0)
                                        strMsg = strOld + "\n Tester unable to see expected BSUT ping voltage, please adjust the coil again.";
                                    else
                                        strMsg = strOld;
                                }
                                else
                                    strMsg = strOld;
                                updateShowmsg_pop_up(strMsg, strMsgTitle, msgBtn);
                                iCoilDetachCount = FWAppObj.FWHost.RTDataManager.iCoilRemoveDetect;
                                i = 0;
                            }
                        }
                        // In placement mode the 500 ms wait comes after the check; in removal mode
                        // it comes before.
                        Thread.Sleep(500);
                    }
                    i++; 
                }
                FWAppObj.FWHost.UIMessage.IsValid = false;
                FWAppObj.FWHost.UIMessage.Message = "";
                dialog = (DialogResult)FWAppObj.FWHost.UIMessageResponse.ResponseButton;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "ShowMessage_Place_and_remove -->> " + ex);
            }

            return dialog;
        }

        /// <summary>
        /// Replaces the live message with a valid one carrying a new messageBoxIndex. It clears
        /// IsAutoClosePopUp, so an earlier auto-close flag does not carry over to the new text.
        /// </summary>
        private void updateShowmsg_pop_up(string strMsg, string strMsgTitle, MessageBoxButtons msgBtn)
        {
            FWAppObj.FWHost.UIMessage = new WebUIMessage { IsValid = true, Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = MessageBoxIcon.Asterisk, Message = strMsg, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex };
            FWAppObj.FWHost.UIMessage.IsAutoClosePopUp = false;
        }

        /// <summary>
        /// Takes 20 readings of the REC channel, 100 ms apart, each rounded to 4 decimals, and
        /// skips empty reads. In removal mode it passes when the largest sample is below 0.1, and
        /// dvolt reports that maximum. In placement mode it passes when the two largest samples
        /// both exceed 0.3, and dvolt reports the smaller of the two.
        /// </summary>
        public bool ValidateRectifiedVoltage(bool bRemove, out double dvolt)
        {
            bool bResult = false;
            dvolt = 0;
            try
            {
                List<double> dvolt1 = new List<double>();
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(100);
                    List<LSADC_DataRead> lst = objTester.ReadLSADCregisters(new List<MeasurementChannels>() { MeasurementChannels.REC });
                    if (lst?.Count > 0)
                    {
                        LSADC_DataRead data = lst.Find(x => x.m_Channel == MeasurementChannels.REC);
                        if (data != null)
                            dvolt1.Add(Math.Round(data.dValue, 4));
                    }
                }
                // With no samples, Max throws. With fewer than two samples, the placement branch
                // throws on indexing. Either exception is caught and logged, and the method
                // returns false with dvolt still 0.
                if (bRemove)
                {
                    double dvolt5 = dvolt1.Max();
                    dvolt = dvolt5;
                    if (dvolt5 < 0.1)
                        bResult = true;
                }
                else
                {
                    dvolt1.Sort();
                    double dXvolt1 = dvolt1.Last();
                    double dXvolt2 = dvolt1[dvolt1.Count - 2];
                    // After the ascending sort the last two entries are the two largest, so the
                    // minimum is the second largest. For example, sorted [..., 0.25, 0.4] gives
                    // 0.25, and the check fails because 0.25 is not above 0.3.
                    dvolt = Math.Min(dXvolt2, dXvolt1);
                    if (dXvolt1 > 0.3 && dXvolt2 > 0.3)
                        bResult = true;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "QI_TesterComm->ValidateRectifiedVoltage():" + ex);
            }

            return bResult;
        }
        /// <summary>
        /// Renames the capture "&lt;DirSignalPath&gt;&lt;name&gt;.grltrace" to
        /// "&lt;DirSignalPath&gt;&lt;testID&gt;.grltrace", replacing any existing target. It
        /// returns true only when the source existed and the move succeeded. IsTestcasesavin is set
        /// to true first, whatever the outcome.
        /// </summary>
        public bool ChangeLastSignalCapturename(string signalcapturename, string testID)
        {
            bool bResult = false;
            try
            {
                ModuleHelper.IsTestcasesavin = true;
                signalcapturename = ModuleHelper.DirSignalPath + signalcapturename + ".grltrace";
                testID = ModuleHelper.DirSignalPath + testID + ".grltrace";
                if (File.Exists(signalcapturename))
                {
                    string fileName = testID;
                    try
                    {
                        // A failed delete is ignored. In that case File.Move throws because the
                        // target still exists, the outer catch logs it, and the method returns
                        // false.
                        if (File.Exists(fileName))
                            File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }
                    File.Move(signalcapturename, fileName);
                    bResult = true;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QICONTROLLER, "QI_TesterComm-> ChangeLastSignalCapturename()" + ex);
            }
            return bResult;
        }

        /// <summary>
        /// Takes the tester out of normal flow by restricting packets, simulating a detach,
        /// starting the GetCoilOptimumPosition service and selecting the given coil. It then
        /// prompts the operator to place the coil and tracks the highest signal strength seen until
        /// the operator answers. The tester is restored afterwards, and a positive maximum is
        /// recorded for that coil type in CoilOptimumPosition.
        /// </summary>
        public void updateCoilOptimumData(CoilType missedCoilType)
        {
            int iValue = 0;
            int Max_Singalstrength = 0;
            DateTime dtime = DateTime.Now;
            MessageBoxButtons msgBtn = MessageBoxButtons.OK;
            MessageBoxIcon msgIcon = MessageBoxIcon.Asterisk;
            string strMsgTitle = FWAppObj.FWHost.AppDisplayName;
            string strMsg = "";
            string strMsg1 = "Please Place the Coil";

            objTester.RestrictPacketfromFlow(true);
            objTester.SimulateDetach();
            Start_Service("GetCoilOptimumPosition");
            objTester.CoilSelection(missedCoilType, true);

            // The 180 s limit, measured from dtime, is checked only at the top of this outer loop;
            // the inner loop below keeps polling until a reply arrives.
            while (true)
            {
                TimeSpan ts1 = DateTime.Now - dtime;
                if (ts1.TotalSeconds > 180)
                {
                    break;
                }
                iValue = objTester.ReadSignalStrengthValue();
                Max_Singalstrength = Math.Max(iValue, Max_Singalstrength);
                int iCount = 0;
                FWAppObj.FWHost.UIMessage = new WebUIMessage { IsValid = false, Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = msgIcon, Message = strMsg1, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex };
                FWAppObj.FWHost.UIMessageResponse = new WebUIMessageReply() { HasResponse = false };
                FWAppObj.FWHost.UIMessage.IsValid = true;
                // This inner loop polls with no sleep, so it runs as fast as
                // ReadSignalStrengthValue returns and re-posts the message on every pass.
                while (!FWAppObj.FWHost.UIMessageResponse.HasResponse)
                {
                    iValue = objTester.ReadSignalStrengthValue();
                    Max_Singalstrength = Math.Max(iValue, Max_Singalstrength);
                    ts1 = DateTime.Now - dtime;
                    // A positive reading shows the maximum and the current value. After more than
                    // 10 s counted from dtime, the text also invites the operator to click OK.
                    if (iValue > 0)
                    {
                        strMsg = "";
                        if (ts1.TotalMilliseconds > 10000)
                        {
                            strMsg += string.Format("\n Max Signal Strength obtained is {0} \n Current Signal Strength in this position is {1} ", Max_Singalstrength, iValue) + "\n Click Ok to proceed for testcase execution";
                            if (FWAppObj.FWHost.UIMessageResponse.HasResponse)
                            {
                                break;
                            }
                        }
                        else
                            strMsg += string.Format("\n Max Signal Strength obtained is {0} \n Current Signal Strength in this position is {1}", Max_Singalstrength, iValue);
                        iCount++;
                    }
                    else
                    {
                        // A zero or negative reading resets dtime on every pass. The 10 s
                        // threshold above therefore measures uninterrupted positive signal: the
                        // proceed text appears only after 10 s of readings that never drop to
                        // zero.
                        strMsg = "Adjust the coil to get Optimum coil position. Click ok once optimum coil position is obtained. \n" +
                            string.Format("Max Signal Strength value is {0} ", Max_Singalstrength) +
                            string.Format(", Current Signal value is {0} ", iValue);
                        dtime = DateTime.Now;
                    }
                    FWAppObj.FWHost.UIMessage = new WebUIMessage { IsValid = true, Buttons = msgBtn, DefaultButton = MessageBoxDefaultButton.Button1, Icon = msgIcon, Message = strMsg, Title = strMsgTitle, Index = ++FWAppObj.FWHost.messageBoxIndex };
                    iCount++;
                }
                FWAppObj.FWHost.UIMessage.IsValid = false;
                FWAppObj.FWHost.UIMessage.Message = "Adjust the coil to get Optimum coil position. Click ok once optimum coil position is obtained";
                if (FWAppObj.FWHost.UIMessageResponse.HasResponse)
                {
                    break;
                }
                else
                {
                    dtime = DateTime.Now;
                }
            }
            // The restoring calls run on every exit path of the loop, after the prompt ends or the
            // outer limit hits.
            objTester.RestrictPacketfromFlow(false);
            Stop_Service("GetCoilOptimumPosition");
            objTester.ClearPrevTestCase();
            if (Max_Singalstrength > 0)
                QIHelper.CoilOptimumPosition.Add(missedCoilType, Max_Singalstrength);
        }

        /// <summary>
        /// When the folder exists, AuthenticationFiles is replaced by a new dictionary keyed by
        /// file name without extension; when it does not exist, the old dictionary is left as it
        /// is. The extension test is case-sensitive, so ".DAT" files are skipped, and ".pem" and
        /// other files are ignored.
        /// </summary>
        public void ReadAuthenticationFiles()
        {
            string sFolderPath = FWAppObj.FWHost.AppDataFolder + "\\SampleFiles\\Authentication";
            if (Directory.Exists(sFolderPath))
            {
                AuthenticationFiles = new Dictionary<string, List<byte>>();
                string[] files = Directory.GetFiles(sFolderPath);
                for (int i = 0; i < files.Length; i++)
                {
                    List<byte> bytedat = new List<byte>();
                    if (Path.GetExtension(files[i]) == ".dat")
                    {
                        using (StreamReader sr = new StreamReader(files[i]))
                        {
                            // Line breaks are removed before splitting on ':', so text on separate
                            // lines joins up. For example, "0A:1B:\r\nFF" becomes "0A:1B:FF" and
                            // yields bytes 0x0A, 0x1B, 0xFF. Every token must be a valid hex byte;
                            // Convert.ToByte throws otherwise, and this method has no catch.
                            String line = sr.ReadToEnd();
                            line = line.Replace("\r", "");
                            line = line.Replace("\n", "");
                            string[] st_lines = line.Split(':');
                            for (int j = 0; j < st_lines.Length; j++)
                            {
                                bytedat.Add(Convert.ToByte(st_lines[j], 16));
                            }
                            AuthenticationFiles.Add(Path.GetFileNameWithoutExtension(files[i]), bytedat);
                        }
                    }
                    else if (Path.GetExtension(files[i]) == ".pem")
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Copies the id, display name and result of the test into QiTestInfo and stamps the start
        /// time as now, formatted as year-month-day, a 'T', then time with milliseconds. The
        /// manufacturer code and ambient temperature are fixed values. Errors are logged and the
        /// remaining fields are skipped.
        /// </summary>
        private void UdpateTestObjDatatoTestInfoObj(TestCaseDetails TestObj)
        {
            try
            {
                QiTestInfo.TestId = TestObj.TestId;
                QiTestInfo.TestName = TestObj.DisplayName;
                QiTestInfo.TestStartTime = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");
                QiTestInfo.TestResult = ModuleHelper.ToCamelCase(TestObj.TestResultObject.TestResult.ToString());
                QiTestInfo.ManufacturerCode = "0x0000";
                QiTestInfo.AmbientTemperature = 0;
                // TesterConfiguration is replaced with a blank ToolConfiguration, so
                // UpdateToolConfiguration has to run after this method for its values to stay in
                // QiTestInfo.
                QiTestInfo.TesterConfiguration = new ToolConfiguration();
                QiTestInfo.Measurements = new Measurement[1];
                QiTestInfo.TestLogs = new ProtocolTrace[1];
                QiTestInfo.Remarks = TestObj.TestResultObject.TestDesc;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_QIDATAMODEL, "QITestcomm-> UdpateTestObjDatatoTestInfoObj()" + ex);
            }
        }
        /// <summary>
        /// Builds a ToolConfiguration from the coil type's EnumHelper strings and the given
        /// parameters, then stores it in QiTestInfo. The double.Parse calls use the current culture
        /// and have no catch here, so a non-numeric string makes the exception reach the caller.
        /// </summary>
        private void UpdateToolConfiguration(TestCaseDetails TestObj, int ReceivedPowerWindSize=64, int ReceivedPowerWindOffset=16, 
            int PCH= 5, string FSKpol = "Positive", int FSKDepth = 0,string m_RPOffset="",double RePingDelay =0)
        {
            ToolConfiguration Tool = new ToolConfiguration();
            Tool.CoilUsed = new string[1];
            Tool.CoilUsed[0] = TestObj.TestResultObject.TestCoilType.ToString();
            Tool.TargetVoltage = double.Parse(EnumHelper.GetCoilVoltageFromEnum(TestObj.TestResultObject.TestCoilType));
            Tool.LoadDuringPingPhase = double.Parse(EnumHelper.GetCoilLoadFromEnum(TestObj.TestResultObject.TestCoilType));
            Tool.LoadDuringPowerTransferPhase = double.Parse(EnumHelper.GetPTPhaseLoadFromEnum(TestObj.TestResultObject.TestCoilType));
            String completeString = "";
            completeString = EnumHelper.GetCoilModulationFromEnum(TestObj.TestResultObject.TestCoilType);
            // The modulation string is parsed after removing an "nF" or "ohms" suffix, so "22nF"
            // becomes 22. If neither suffix is present, ASKModulation keeps its default.
            if (completeString.Contains("nF"))
            {
                completeString = completeString.Replace("nF", "");
                Tool.ASKModulation = double.Parse(completeString);
            }
            else if (completeString.Contains("ohms"))
            {
                completeString = completeString.Replace("ohms", "");
                Tool.ASKModulation = double.Parse(completeString);
            }
            Tool.ReceivedPowerWindowSize = ReceivedPowerWindSize;
            Tool.ReceivedPowerWindowOffset = ReceivedPowerWindOffset;
            Tool.PowerControlHoldOff = PCH;
            Tool.FSKPolarity = FSKpol;
            Tool.FSKDepth = FSKDepth;
            // Resolution 4 is used for every DUT profile except MP, which gets 49.
            Tool.ReceivedPowerReportingResolution = 4;
            if (QIHelper._dutProfile == DutProfile.MP)
                Tool.ReceivedPowerReportingResolution = 49;
            Tool.QfValue = QIHelper.FOD_Qf;
            Tool.PotentialPowerValue = ModuleHelper.PotentialPowerValue;
            Tool.GuaranteedPowerValue = QIHelper.Guaranteedpower_UI;
            Tool.MaximumPowerValue = QIHelper.MaxpowerProp_UI;

            Tool.RPOffsetValue = 0;
            string s = m_RPOffset;
            // When the string contains ':', in WPC mode only the part before the first ':' is
            // used, cut further at the first ',' when there is one; "1.5,2:3" yields 1.5. In other
            // modes the offset stays 0. With no ':', the whole string is parsed, so it must then
            // be numeric.
            string[] msg_elements = s.Split(':');
            if (msg_elements.Length > 1)
            {
                if (QIHelper.QIAppmode == QIAppMode.WPC)
                {
                    string[] RpOffsetElements = msg_elements[0].Split(',');
                    if (RpOffsetElements.Length > 1)
                        Tool.RPOffsetValue = double.Parse(RpOffsetElements[0]);
                    else
                        Tool.RPOffsetValue = double.Parse(msg_elements[0]);
                }
                else
                {
                }
            }
            else
                Tool.RPOffsetValue = double.Parse(s);
            Tool.RePingDelay =RePingDelay;
            QiTestInfo.TesterConfiguration = Tool;
        }
    }

}
