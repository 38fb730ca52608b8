namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// BrivatraQiTestcase_TD_8_3_35_PTX_CPX_NEG_S09_NFC_009 implements Test case Implementation class 
    /// which shall be used to orchestrate all the activities related to Test like starting the communication objects,
    /// Starting the Test (start appropriate service etc), stopping the service.
    /// </summary>
    public class TD_8_3_35_PTX_CPX_NEG_S09_NFC_009 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Starts with an empty helper list, so ValidateTest finds nothing to check until
        /// ExecuteTestcase has captured messages.
        /// </summary>
        public TD_8_3_35_PTX_CPX_NEG_S09_NFC_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        ///  Starting the communication , action and service related to test
        ///  stopping the service
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bRtnVal = false;
            // The service is stopped at the end on both the Yes and No paths, so any new early
            // return must still reach Stop_Service.
            ObjComm.Start_Service(testCase.TestId.ToString());
           // The answer decides applicability: only Yes runs the capture, while No records PASS
           // without driving the BSUT.
           DialogResult dr = FWAppObj.FWHost.ShowMessage("Does PTx supports NFC object protection and GRQ/xcap data packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
           if (dr == DialogResult.Yes)
            {
                // When the test is not selected no helper is added, and ValidateTest then marks it
                // NOT_EXECUTED unless it already holds PASS.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase_V_1_3(1, CoilType.Coil_CPX_CLASS_0, SectionID.CPX, true);
                    // The switch to PTx-only with the MPP1 coil comes before the tags are placed;
                    // the switch to mixed with the CPX class 0 coil comes only after the user
                    // confirms.
                    ObjComm.Pol_UserInteractions(TestAction.Switch_to_PTX_Only, CoilType.Coil_MPP1, true);
                    ObjComm.WaitFor(500);
                    FWAppObj.FWHost.ShowMessage("Place the Coil along with NFC-B & NFC-F Reference Tags centered with coil on BSUT and click ok", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    ObjComm.Pol_UserInteractions(TestAction.Switch_to_Mixed, CoilType.Coil_CPX_CLASS_0, false);
                    // Waits for the GRQ and XCAP conditions built by AddStatusMsgs, bounded by the
                    // two-minute delay; the messages are read afterwards either way.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, this.ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                    // Only one helper is added per run, and ValidateTest reads index 0 alone.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.Coil_CPX_CLASS_0));
                }
            }
            else
            {
                // This PASS keeps ValidateTest from overwriting the result with NOT_EXECUTED,
                // since no helper exists on this path.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's supports NFC object protection and GRQ/xcap packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRtnVal;
        }

        public bool ValidateTest()
        {
            bool bRtnVal = false;
            // In manual mode the result is left as it stands and nothing below runs.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRtnVal = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (this.testObj.TestResultObject.TestResult !=  TestResult.PASS)
                {
                    // Reached when nothing was captured and the result is not the PASS set for a
                    // PTx that lacks the feature.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bRtnVal;
        }

        /// <summary>
        /// ValidateTest validate the test
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRtnVal = false;

            QITestResult Test_1 = null;
            QITestResult Test_2 = null;
            QITestResult Test_3 = null;
            QITestResult Test_4 = null;
            QITestResult Test_5 = null;
            QITestResult Test_6 = null;
            try
            {
                // Subtests carry 0 to 5 as their second argument; Test_3 to Test_6 are only added
                // when the response is XCAP.
                Test_1 = new QITestResult("TD_8_3_35 : Replace GRQ/CAP with GRQ/XCAP", 0);
                Test_2 = new QITestResult("TD_8_3_35 : Verify Response for GRQ/XCAP", 1);
                Test_3 = new QITestResult("TD_8_3_35 : Verify Reserved bits in XCAP", 2);
                Test_4 = new QITestResult("TD_8_3_35 : Verify TPS in XCAP", 3);
                Test_5 = new QITestResult("TD_8_3_35 : Verify TDE in XCAP", 4);
                Test_6 = new QITestResult("TD_8_3_35 : Verify TDS in XCAP", 5);

                ///Test_1
                ///Check that the tester did not send GRQ/CAP, i.e. it was replaced with GRQ/XCAP.
                QIMsg _msg_CAP = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PROP_GRQ && x.iMsgElements[0].ParamValue == 49);

                // Find returns the first match or null; a GRQ whose first element is 49 counts as
                // GRQ/CAP, and none may appear for Test_1 to pass.
                if (_msg_CAP == null)
                {
                    Test_1.UpdateTestResult(TestResult.PASS);
                    Test_1.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(Test_1);

                    ///Find the GRQ/XCAP packet sent by the tester.
                    QIMsg _msg_XCAP = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PROP_GRQ && x.iMsgElements[0].ParamValue == 50);

                    // Only the first GRQ whose first element is 50 is checked; later ones are
                    // ignored.
                    if (_msg_XCAP != null)
                    {
                        Test_2.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(_msg_XCAP.dStartTime, Units.MS));

                        ///Check whether the Response for the packet is XCAP or not.
                        ///If response is XCAP, check the reserved bits, TPS, TDE and TDS fields in XCAP.
                        QIMsg _msg_response = this.ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _msg_XCAP, MsgDecodedEnum.ASIC_RXSTATUS);
                        if (_msg_response != null)
                        {
                            // Any other response type fails Test_2, and Test_3 to Test_6 are then
                            // never added to the result.
                            if (_msg_response.msgType == MsgType.PROP_XCAP)
                            {
                                Test_2.UpdateTestResult(TestResult.PASS);
                                Test_2.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(_msg_response.dStartTime, Units.MS));

                                // Byte 0 of the reserved field is expected to be 0.
                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(Test_3, _msg_response, 0, MsgDecodedEnum.RESERVED, ByteInd.BYTE_0);
                                qITest.AddTest(Test_3);
                                // Each VerifyXCAP call sets one of its last four values and leaves
                                // the others at -1; here the TPS check expects 1.
                                ObjComm.objhelper.VerifyXCAP(Test_4, _msg_response, -1, 1, -1, -1);
                                qITest.AddTest(Test_4);

                                QIMsgElement _element = ObjComm.objhelper.GetQIdecodedElement(_msg_response.iMsgElements, MsgDecodedEnum.XCAP_NFC_PROTECTION);
                                // A missing protection element is treated like any value other
                                // than 1, so TDE and TDS are both expected to be 0; with the value
                                // 1, TDE is expected to be 1 and TDS 2.
                                if (_element != null && _element.ParamValue == 1)
                                {
                                    ObjComm.objhelper.VerifyXCAP(Test_5, _msg_response, -1, -1, 1, -1);
                                    qITest.AddTest(Test_5);
                                    ObjComm.objhelper.VerifyXCAP(Test_6, _msg_response, -1, -1, -1, 2);
                                    qITest.AddTest(Test_6);
                                }
                                else
                                {
                                    ObjComm.objhelper.VerifyXCAP(Test_5, _msg_response, -1, -1, 0, -1);
                                    qITest.AddTest(Test_5);
                                    ObjComm.objhelper.VerifyXCAP(Test_6, _msg_response, -1, -1, -1, 0);
                                    qITest.AddTest(Test_6);
                                }
                            }
                            else
                            {
                                Test_2.UpdateTestResult(TestResult.FAIL);
                                Test_2.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(_msg_XCAP.dStartTime, Units.MS));
                            }

                            // Test_2 is tied to the response packet whether it passed or failed.
                            ModuleHelper.Map_TestResult_Index_Timing(Test_2, _msg_response.GlobalPktIndex, _msg_response.dStartTime, _msg_response.dStopTime);
                            qITest.AddTest(Test_2);
                        }
                        else
                        {
                            Test_2.UpdateTestResult(TestResult.NOT_EXECUTED);
                            Test_2.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(_msg_XCAP.dStartTime, Units.MS));
                            // With no response, Test_2 is tied to the GRQ/XCAP request instead.
                            ModuleHelper.Map_TestResult_Index_Timing(Test_2, _msg_XCAP.GlobalPktIndex, _msg_XCAP.dStartTime, _msg_XCAP.dStopTime);
                            qITest.AddTest(Test_2);
                        }
                    }
                    else
                    {
                        // Without a GRQ/XCAP, Test_2 is NOT_EXECUTED and no packet index or timing
                        // is mapped.
                        Test_2.UpdateTestResult(TestResult.NOT_EXECUTED);
                        Test_2.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(Test_2);
                    }
                }
                else
                {
                    // A GRQ/CAP makes Test_1 NOT_EXECUTED rather than FAIL, and no other subtest
                    // is recorded.
                    Test_1.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Test_1.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(_msg_CAP.dStartTime, Units.MS));
                    ModuleHelper.Map_TestResult_Index_Timing(Test_1, _msg_CAP.GlobalPktIndex, _msg_CAP.dStartTime, _msg_CAP.dStopTime);
                    qITest.AddTest(Test_1);
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged; subtests added before it stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.APPS, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRtnVal;
        }


        /// <summary>
        /// Statusmessage check to confirm tester sent GRQ/XCAP packet and BSUT sent XCAP packet before validating
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstSmElements = new List<StatusMessageElement>();
            // GRQ is given 1 and XCAP 2 as their third argument, and they are listed in that
            // order.
            StatusMessageElement message1 = new StatusMessageElement(MsgType.PROP_GRQ, false, 1, MsgDecodedEnum.ASIC_RXSTATUS, null);
            message1.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            message1.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";

            ///1st validation : packet must be GRQ
            _lstSmElements.Add(message1);

            ///2nd validation : packet must be XCAP
            StatusMessageElement message2 = new StatusMessageElement(MsgType.PROP_XCAP, false, 2, MsgDecodedEnum.ASIC_RXSTATUS, null);
            message2.strReceivedExpData = "BSUT sent XCAP packet.";
            message2.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            _lstSmElements.Add(message2);
            // A new StatusMessage is built on each call, holding the two elements above.
            return new StatusMessage(_lstSmElements, 2);
        }

    }
}
