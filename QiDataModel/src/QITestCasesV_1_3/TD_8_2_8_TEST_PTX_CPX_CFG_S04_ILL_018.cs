/*
 * Runs one tester sequence and checks the captured traffic for an ADT_3o packet and a T_terminate
 * measurement. ExecuteTestcase starts the tester on coil A10mm, section S4, with an extended ID
 * list that begins with the byte 55. It then stores the captured messages as a QIvalidationhelper
 * in qIvalidationhelpers. ValidateTest reads that list afterwards, so ExecuteTestcase must run
 * first. It passes the first helper to the two-argument overload, which adds up to two numbered
 * sub-results to the parent TestResultObject. AddStatusMsgs supplies the ADT_3o prompt text used
 * while ExecuteTestcase waits for messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System.Xml.Linq;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ExecuteTestcase and ValidateTest both read testCase, so it must be set before either is
    /// called.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_018 : iTestCase

    {
        #region Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }


        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }


        #endregion

        #region Variables

        /// <summary>
        /// Replaced on each selected run by the result of UpdatePayload(55). Those bytes also go
        /// after the leading 55 in EXID_p.
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion

        #region Start of the constructor
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_018()
        {
            // The validation list starts empty, so ValidateTest reports UNDEFINED unless a
            // selected ExecuteTestcase run has added a helper.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // Start_Service and Stop_Service bracket the run using the test id string.
            // Stop_Service is reached even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(55);
                // Puts 55 in front of the payload. If UpdatePayload(55) returned two bytes, EXID_p
                // holds three bytes, with 55 first.
                List<byte> EXID_p = new List<byte>() { (byte)(55) };
                EXID_p.AddRange(payload);
                ObjComm.StartTestCase_V_1_3((int)timer.No_Timeout, CoilType.A10mm, SectionID.S4, false, true, EXID_p, false, -1, true, (int)delay.NO_DELAY);
                // Prompts the operator to remove the A10mm coil, pauses through WaitFor(500), then
                // prompts to place it again. Message waiting starts only after the coil is back.
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.A10mm, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.A10mm, true, true);
                ObjComm.waitforvalidMsgs((int)GeneralTimeout.OneSec, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs is read only after waitforvalidMsgs returns. Each selected run
                // appends a new helper.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A10mm));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retValue;
        }

        public bool ValidateTest()
        {
            bool retValue = false;
            // In manual mode nothing is updated and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the helper at index 0 is validated. Afterwards, the parent's current
                    // TestResult is passed back through UpdateTestResult.
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means nothing was captured, for example because the case was
                    // not selected, so the result is UNDEFINED rather than FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retValue;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;
            try
            {
                // qit1 (index 1) covers the ADT_3o packet and qit2 (index 2) the T_terminate
                // timing. Each is added to qITest only on the branches below.
                QITestResult qit1 = new QITestResult("TD_8_2_8 : Verify ADT/3o packet", 1);
                QITestResult qit2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                double T_Terminate = 0;
                // A null demodulation phase sends control to the illegal-packet termination check
                // at the bottom.
                QIPhaseControl qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DEMODULATION_PHASE, 0, 1, MsgType.QI_VALIDATION_CFG);
                if (qphase != null)
                {
                    QIMsg qimsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase, MsgType.ADT_3o, 1);
                    if (qimsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qit1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime); ;
                        qit1.UpdateTestResult(TestResult.ManualPass);
                        qit1.UpdateTestDesc("Tester sent ADT/3o data packet at " + ModuleHelper.FormatTime(qimsg.dStartTime), -1);
                        qITest.AddTest(qit1);

                        // Uses qphase.index where the first lookup used 0, which ties this search
                        // to the demodulation phase just found.
                        QIPhaseControl qphase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PARAMETER_CONFIGURATION_PHASE, qphase.index, 1, MsgType.QI_VALIDATION_CFG);
                        if (qphase1 != null)
                        {
                            QIMsg qimsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase1, MsgType.PROPRIETARY1_ACK, 1);
                            // GetT_terminate fills qit2 from the PROPRIETARY1_ACK message and the
                            // ADT_3o message. qimsg1 is passed as returned, even if null.
                            ObjComm.objhelper.GetT_terminate(qit2, qimsg1, qimsg);

                            qITest.AddTest(qit2);
                        }
                        else
                        {
                            qit2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qit2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qit2);
                        }
                    }
                    else
                    {
                        // When the phase holds no ADT_3o packet, only qit1 is added, as UNDEFINED,
                        // and no T_terminate result is produced.
                        qit1.UpdateTestResult(TestResult.UNDEFINED);
                        qit1.UpdateTestDesc("Tester unable to send ADT/3o packet,Verify the setup and rerun", -1);
                        qITest.AddTest(qit1);
                    }
                }
                else
                {
                    // With no demodulation phase, qit1 is filled by
                    // ValidateIllegalPacketsTermination_CFG using the ADT_3o message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qit1, qIvalidationhelper, (MsgType.ADT_3o).GetMsgLengthfromEnum());
                    qITest.AddTest(qit1);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id and not rethrown. Sub-results added
                // before the throw stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " --> ValidateTest()" + e);
            }
            return retValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> message = new List<StatusMessageElement>();
            // A single element keyed to ADT_3o carries the received and not-yet-received prompt
            // texts. It is wrapped in a StatusMessage together with the value 1.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ADT_3o);
            statusMessageElement.strReceivedExpData = "Tester sent ADT/3o data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            message.Add(statusMessageElement);

            return new StatusMessage(message, 1);
        }

    }
}
