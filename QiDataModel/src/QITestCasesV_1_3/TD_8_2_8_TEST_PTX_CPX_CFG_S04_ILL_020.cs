/*
 * Runs one tester sequence and checks the captured traffic for an ADT_4o packet and a T_terminate
 * measurement. ExecuteTestcase starts the tester on coil A10mm, section S4, with an extended ID
 * list led by the byte 71. After an operator remove-and-place cycle, it appends the captured
 * messages as a QIvalidationhelper. ValidateTest reads that list later, so the two methods must be
 * called in that order. It passes the first helper to the two-argument overload, which records up
 * to two numbered sub-results. AddStatusMsgs gives the ADT_4o prompt used during the message wait.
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
    /// ExecuteTestcase and ValidateTest both read testCase, so it has to be set first.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_020 : iTestCase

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
        /// Reassigned on every selected run from UpdatePayload(71). The same bytes follow the
        /// leading 71 in EXID_p.
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion

        #region Start of the constructor
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_020()
        {
            // The empty helper list makes ValidateTest report UNDEFINED unless a selected run
            // captured messages.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // Start_Service and Stop_Service bracket the run by test id. The stop call happens
            // even when the case is unselected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(71);
                // The list starts with 71 and the payload is appended: a payload of one byte gives
                // a two-byte EXID_p.
                List<byte> EXID_p = new List<byte>() { (byte)(71) };
                EXID_p.AddRange(payload);
                ObjComm.StartTestCase_V_1_3((int)timer.No_Timeout, CoilType.A10mm, SectionID.S4, false, true, EXID_p, false, -1, true, (int)delay.NO_DELAY);
                // The coil is removed, WaitFor(500) pauses, and the coil is placed again before
                // messages are awaited.
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.A10mm, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.A10mm, true, true);
                ObjComm.waitforvalidMsgs((int)GeneralTimeout.OneSec, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Captured messages are taken after the wait. Repeated selected runs keep
                // appending helpers.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A10mm));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retValue;
        }

        public bool ValidateTest()
        {
            bool retValue = false;
            // No validation happens in manual mode, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only index 0 is validated. The parent's current TestResult is then fed back
                    // through UpdateTestResult.
                    retValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list yields UNDEFINED with a re-run message rather than FAIL.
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
                // qit1 (index 1) is for the ADT_4o packet and qit2 (index 2) for the T_terminate
                // timing. Each is added only where a branch records it.
                QITestResult qit1 = new QITestResult("TD_8_2_8 : Verify ADT/4o packet", 1);
                QITestResult qit2 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                double T_Terminate = 0;
                // A missing demodulation phase routes to the illegal-packet termination fallback.
                QIPhaseControl qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DEMODULATION_PHASE, 0, 1, MsgType.QI_VALIDATION_CFG);
                if (qphase != null)
                {
                    QIMsg qimsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase, MsgType.ADT_4o, 1);
                    if (qimsg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qit1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStopTime); ;
                        qit1.UpdateTestResult(TestResult.ManualPass);
                        qit1.UpdateTestDesc("Tester sent ADT/4o data packet at " + ModuleHelper.FormatTime(qimsg.dStartTime), -1);
                        qITest.AddTest(qit1);

                        // The demodulation phase's index is passed where the first lookup passed
                        // 0.
                        QIPhaseControl qphase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PARAMETER_CONFIGURATION_PHASE, qphase.index, 1, MsgType.QI_VALIDATION_CFG);
                        if (qphase1 != null)
                        {
                            QIMsg qimsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qphase1, MsgType.PROPRIETARY1_ACK, 1);
                            // T_terminate is derived from the PROPRIETARY1_ACK message and the
                            // ADT_4o message and written into qit2.
                            ObjComm.objhelper.GetT_terminate(qit2, qimsg1, qimsg);

                            qITest.AddTest(qit2);
                        }
                        else
                        {
                            // With no parameter configuration phase, qit2 is recorded as FAIL.
                            qit2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qit2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qit2);
                        }
                    }
                    else
                    {
                        // No ADT_4o packet in the phase means only qit1 is added, as UNDEFINED.
                        qit1.UpdateTestResult(TestResult.UNDEFINED);
                        qit1.UpdateTestDesc("Tester unable to send ADT/4o packet,Verify the setup and rerun", -1);
                        qITest.AddTest(qit1);
                    }
                }
                else
                {
                    // The fallback uses the ADT_4o message length and writes its verdict into
                    // qit1.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qit1, qIvalidationhelper, (MsgType.ADT_4o).GetMsgLengthfromEnum());
                    qITest.AddTest(qit1);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged with the test id and not rethrown. Earlier sub-results
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " --> ValidateTest()" + e);
            }
            return retValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> message = new List<StatusMessageElement>();
            // One element keyed to ADT_4o supplies both prompt texts. It is wrapped in a
            // StatusMessage with the value 1.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ADT_4o);
            statusMessageElement.strReceivedExpData = "Tester sent ADT/4o data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!";
            message.Add(statusMessageElement);

            return new StatusMessage(message, 1);
        }

    }
}
