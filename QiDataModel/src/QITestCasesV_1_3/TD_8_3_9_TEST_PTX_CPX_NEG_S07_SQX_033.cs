using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TelroTra;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as test 032, but it sends header byte 0x48 with the Proprietary_0x08 message type.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_033 : iTestCase
    {
        #region *********  Member variables  **************
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion
        #region *********** Constructors ******************
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_033()
        {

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
                // Header byte 0x48 is followed by the bytes that UpdatePayload chooses for
                // Proprietary_0x08.
                List<byte> lstPayLoad = new List<byte>() { 0x48 };
                lstPayLoad.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.Proprietary_0x08));
                // The injected packet is sent during the Power Control section on coil D_BTm_S.
                ObjComm.StartTestCase_V_1_3(9, CoilType.D_BTm_S, SectionID.Power_Control_Section, false, true, lstPayLoad);
                ObjComm.Pol_UserInteractions(TestAction.WAIT, CoilType.D_Btp, true);
                // This pause of 500 comes before the new session so the capture starts from a
                // fresh session.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.START_NEW_SESSION, CoilType.D_BTm_S);
                // This waits up to one minute for Proprietary_0x08, as AddStatusMsgs lists.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only one capture is kept. If the test is not selected, validation sees an empty
                // list and fails.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.D_BTm_S));
            }
            //Stop Service after completion of TestCase
            ObjComm.Stop_Service(testCase.TestId.ToString());

            // This always returns false. The outcome lives in the result objects.
            return bTestResult;
        }

        //Validate the testcase & determine test result.
        //Update reason & result comments if fails.
        //if parameters help know more about test then map them to testcase class.
        //also ValidateTest will be called offline for retest
        public bool ValidateTest()
        {
            bool bTestResult = false;

            // In manual mode the stored result is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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

            // Exceptions are logged at Info level and are not turned into a result.
            try
            {

                //Create testresult object for each subtest                
                QITestResult ObTest_Info = new QITestResult("TD_8_3_9 : Verify Proprietary/4 packet", 1);
                QITestResult ObTest_ValidateMsg = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/4 packet", 2);

                //Get the Proprietary/4 packet
                QIMsg QIdata = null;
                // The first Proprietary_0x08 packet with a preceding CFG is chosen.
                List<QIMsg> QI38s = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0x08);

                foreach (QIMsg var in QI38s)
                {
                    // This searches backward from the packet's index for the most recent CFG.
                    QIMsg CFGs = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRU_Static, 0, var.iMsgInd);

                    if (CFGs?.msgType == MsgType.Configuration)
                    {
                        QIdata = var;
                        break;
                    }
                }
                if (QIdata != null)
                {
                    ObTest_Info.UpdateTestResult(TestResult.PASS);
                    ObTest_Info.UpdateTestDesc("Tester sent Proprietary/4 data packet at " + ModuleHelper.FormatTime(QIdata.dStartTime));

                    // The loop already required this lookup to succeed for QIdata, so it returns
                    // the same CFG again.
                    QIMsg PEs = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRU_Static, 0, QIdata.iMsgInd);

                    if (PEs.msgType == MsgType.Configuration)
                        ObTest_Info.UpdateTestDesc("Proprietary/4 data packet is sent next immediate to CFG/ep packet");
                    else
                        ObTest_Info.UpdateTestDesc("Proprietary/4 data packet is not sent next immediate to CFG/ep packet");

                    ModuleHelper.Map_TestResult_Index_Timing(ObTest_Info, QIdata.GlobalPktIndex, QIdata.dStartTime, QIdata.dStopTime);
                    qITest.AddTest(ObTest_Info);
                    //you can validate data response and results
                    if (QIdata != null)
                    {
                        // NAK passes. ACK, ND or the system-defined code gives a warning. Anything
                        // else fails, and no response fails too.
                        QIMsg Resp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, QIdata, MsgDecodedEnum.MsgTypeCount);
                        if (Resp != null)
                        {
                            if (Resp.msgType == MsgType.NAK)
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.PASS);

                            else if (Resp.msgType == MsgType.EPOL_65535 || Resp.msgType == MsgType.ACK || Resp.msgType == MsgType.ND)
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.WARNING);

                            else
                                ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);

                            ObTest_ValidateMsg.UpdateTestDesc("Response for Proprietary/4 packet is " + Resp.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(ObTest_ValidateMsg, Resp.GlobalPktIndex, Resp.dStartTime, Resp.dStopTime);
                        }
                        else
                        {
                            ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);
                            ObTest_ValidateMsg.UpdateTestDesc("No response was generated for Proprietary/4 packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        ObTest_ValidateMsg.UpdateTestDesc("Tester unable to send Proprietary/4 packet ,Verify the setup and rerun");
                        ObTest_ValidateMsg.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(ObTest_ValidateMsg);
                }
                else
                {
                    ObTest_Info.UpdateTestDesc("Tester unable to send Proprietary/4 data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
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
            StatusMessageElement sMsg = new StatusMessageElement(MsgType.Proprietary_0x08, false);
            // HIADD: Send a message when the expected message is received <element Name of the expected message> and
            sMsg.strReceivedExpData = "Tester sent Proprietary 0x48 data packet.";
            // HIADD: Send a message when the expected message is not received <element Name of the expected message> and
            sMsg.strNotreceivedExpData = "Tester yet to send Proprietary 0x48 data packet, please adjust the coil!";

            expMsg.Add(sMsg);
            return new StatusMessage(expMsg);
        }

        #endregion
    }
}
