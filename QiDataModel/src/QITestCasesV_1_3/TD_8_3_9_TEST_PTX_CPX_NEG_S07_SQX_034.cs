/*
 * Runs one tester session whose payload comes from EnumDecodeV_1_3 and then grades what was
 * captured. ExecuteTestcase starts the service, drives the coil interactions, waits for the
 * expected Power_Transmitter_ID packet and stores the captured messages in qIvalidationhelpers.
 * ValidateTest reads only the first stored capture. It looks for a Power_Transmitter_ID packet
 * with the expected decoded values that has a Configuration message before it, then records two
 * subtests: the packet itself and the response to it. Results go onto the QITestResult objects;
 * the boolean returns stay false on every path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TelroTra;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_034 : iTestCase
    {
        #region *********  Member variables  **************
        /// <summary>
        /// Connection and helper object shared by both phases; ExecuteTestcase drives the tester
        /// with it and ValidateTest uses its objhelper to search and decode messages.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// Captures collected by ExecuteTestcase; ValidateTest uses only index 0, so a second run
        /// appends a capture that is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion
        #region *********** Constructors ******************
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_034()
        {

            // The constructor fetches the comm config and creates an empty list, so ValidateTest
            // can test Count without a null check.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region ********  Overridden Members  ***********

        #endregion
        #region  TestCase Implementation

        //Execute the testcase based on parameters passed through QI_TesterCommCfg
        //Update the result to test object, method defined in TestCase Class
        public bool ExecuteTestcase()
        {
            bool bTestResult = false;
            //Start the Service before starting the TestCase
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // Run the test only if it is selected
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstPayLoad = new List<byte>();
                // The list created above is replaced by the decoded enum bytes, and these bytes
                // are the payload handed to the session start.
                lstPayLoad = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_HI);
                ObjComm.StartTestCase_V_1_3(9, CoilType.D_BTm_S, SectionID.Power_Control_Section, false, true, lstPayLoad);
                // Sequence: wait on the D_Btp coil, pause 500 units of WaitFor, then open a new
                // session on D_BTm_S. The capture below only sees traffic from that session.
                ObjComm.Pol_UserInteractions(TestAction.WAIT, CoilType.D_Btp, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.START_NEW_SESSION, CoilType.D_BTm_S);
                // Blocks until the expected messages from AddStatusMsgs arrive or the one-minute
                // delay runs out. Whatever was captured is then stored even if the packet never
                // appeared, so ValidateTest must handle a capture without it.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.D_BTm_S));
            }
            //Stop Service after completion of TestCase
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return bTestResult;
        }

        //Validate the testcase & determine test result.
        //Update reason & result comments if fails.
        //if parameters help know more about test then map them to testcase class.
        //also ValidateTest will be called offline for retest
        public bool ValidateTest()
        {
            bool bTestResult = false;
            // In manual mode nothing is recorded here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase did not capture, for example when the test
                // was not selected, so the case is failed outright.
                if (qIvalidationhelpers.Count > 0)
                {
                    bTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Reapplies the result object's own TestResult after the overload has added
                    // its subtests to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //Testcase Could not be completed
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bTestResult;
        }

        /// <summary>
        /// Validating the Test Result
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bTestResult = false;
            // Any exception is only logged. Subtests already added to qITest stay there, and the
            // ones not yet added are lost.
            try
            {

                //Create testresult object for each subtest                
                QITestResult ObTest_Info = new QITestResult("TD_8_3_9 : Verify WPID/hi packet", 1);
                QITestResult ObTest_ValidateMsg = new QITestResult("TD_8_3_9 : Verify the Response of WPID/hi packet", 2);
                //Get the WPID/hi message
                QIMsg QIdata = null;
                // Candidates are all Power_Transmitter_ID messages in capture order; the first one
                // that passes both checks below wins.
                List<QIMsg> QIdatas = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Power_Transmitter_ID);
                foreach (QIMsg ms in QIdatas)
                {
                    var MFR = ObjComm.objhelper.GetQIdecodedElement(ms.iMsgElements, MsgDecodedEnum.ManufacturerCode);
                    var BID = ObjComm.objhelper.GetQIdecodedElement(ms.iMsgElements, MsgDecodedEnum.BasicDeviceIdentifier);

                    // Both decoded fields must equal the exact expected constants. If either
                    // differs, the packet is skipped before any Configuration lookup is done.
                    if (MFR.ParamValue == 0x238EA1 && BID.ParamValue == 0x53C6)
                    {
                        // Searches for a Configuration message in the PRU_Static category relative
                        // to this packet's iMsgInd. A null result fails the ?. comparison and the
                        // loop moves on to the next candidate.
                        QIMsg CFG = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRU_Static, 0, ms.iMsgInd);

                        if (CFG?.msgType == MsgType.Configuration)
                        {
                            QIdata = ms; break;
                        }
                    }
                }
                // With no qualifying packet, only the first subtest is added, marked FAIL; the
                // response subtest is never added.
                if (QIdata != null)
                {
                    // The result of ObTest_Info is not set here; it is set in the decoded-value
                    // block further down.
                    ObTest_Info.UpdateTestDesc("Tester sent WPID/hi data packet at " + ModuleHelper.FormatTime(QIdata.dStartTime));
                    // Repeats the loop's lookup for the chosen packet, so it only adds a
                    // description line to the subtest.
                    QIMsg PEs = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRU_Static, 0, QIdata.iMsgInd);

                    if (PEs?.msgType == MsgType.Configuration)
                        ObTest_Info.UpdateTestDesc("WPID/hi data packet is sent next immediate to CFG/ep packet");
                    else
                        ObTest_Info.UpdateTestDesc("WPID/hi data packet is not sent next immediate to CFG/ep packet");

                    ModuleHelper.Map_TestResult_Index_Timing(ObTest_Info, QIdata.GlobalPktIndex, QIdata.dStartTime, QIdata.dStopTime);
                    // Decodes the same two fields again to set PASS or FAIL and print them in hex.
                    // ToString("X") gives uppercase digits with no prefix, so 0x53C6 prints as
                    // "0x53C6" only because "0x" is added in the string.
                    if (QIdata?.msgType == MsgType.Power_Transmitter_ID)
                    {
                        var MFR = ObjComm.objhelper.GetQIdecodedElement(QIdata.iMsgElements, MsgDecodedEnum.ManufacturerCode);
                        var BID = ObjComm.objhelper.GetQIdecodedElement(QIdata.iMsgElements, MsgDecodedEnum.BasicDeviceIdentifier);

                        if (MFR.ParamValue == 0x238EA1 && BID.ParamValue == 0x53C6)
                        {
                            ObTest_Info.UpdateTestResult(TestResult.PASS);
                            ObTest_Info.UpdateTestDesc("Tester sent WPID data packet is 0x" + MFR.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(QIdata.dStartTime));
                            ObTest_Info.UpdateTestDesc("Received WPID packet With CRC value 0x" + BID.ParamValue.ToString("X"));
                        }
                        else
                        {
                            ObTest_Info.UpdateTestResult(TestResult.FAIL);
                            ObTest_Info.UpdateTestDesc("Tester sent WPID data packet is 0x" + MFR.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(QIdata.dStartTime));
                            ObTest_Info.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + BID.ParamValue.ToString("X"));
                        }
                    }
                    qITest.AddTest(ObTest_Info);
                    //you can validate data response and results
                    if (QIdata != null)
                    {
                        // Finds the message treated as this packet's response; a null result is
                        // graded FAIL below.
                        QIMsg Resp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, QIdata, MsgDecodedEnum.MsgTypeCount);
                        if (Resp != null)
                        {
                            // Grading: ACK or NAK passes, EPOL_65535 or ND gives a warning, and
                            // any other message type fails. The description always names the type
                            // that was received.
                            if (Resp.msgType == MsgType.ACK || Resp.msgType == MsgType.NAK)
                            {
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.PASS);
                            }
                            else if (Resp.msgType == MsgType.EPOL_65535 || Resp.msgType == MsgType.ND)
                            {
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.WARNING);
                            }
                            else
                            {
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);
                            }
                            ObTest_ValidateMsg.UpdateTestDesc("Response for WPID/hi packet is " + Resp.msgType.ToString());
                            // Ties the response subtest to the response packet's global index and
                            // timing, not to the packet that was sent.
                            ModuleHelper.Map_TestResult_Index_Timing(ObTest_ValidateMsg, Resp.GlobalPktIndex, Resp.dStartTime, Resp.dStopTime);
                        }
                        else
                        {
                            ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);
                            ObTest_ValidateMsg.UpdateTestDesc("No response was generated for WPID/hi packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        ObTest_ValidateMsg.UpdateTestDesc("Tester unable to send WPID/hi packet ,Verify the setup and rerun");
                        ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(ObTest_ValidateMsg);
                }
               
                else
                {
                    ObTest_Info.UpdateTestDesc("Tester unable to send WPID/hi data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    ObTest_Info.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(ObTest_Info);
                }
            }
            catch (Exception ex)
            {
                //This part will be executed when any exception occurs and this will be captured under the debug logs
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bTestResult;
        }

        /// <summary>
        /// These status messages will be displayed in QPT status bar.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            //Add all the available expected messages.
            List<StatusMessageElement> expMsg = new List<StatusMessageElement>();
            // HIADD: <element name of the expected message>
            StatusMessageElement sMsg = new StatusMessageElement(MsgType.Power_Transmitter_ID, false);
            // HIADD: Send a message when the expected message is received <element Name of the expected message> and
            sMsg.strReceivedExpData = "Tester sent WPID/hi data packet.";
            // HIADD: Send a message when the expected message is not received <element Name of the expected message> and
            sMsg.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            // Only one expected element is registered, so the status bar tracks this packet alone
            // while waitforvalidMsgs runs.
            expMsg.Add(sMsg);
            return new StatusMessage(expMsg);
        }

        #endregion
    }
}
