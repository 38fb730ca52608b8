/*
 * Runs and judges a test in which the tester opens a PTX/CPX session with a configuration payload,
 * asks the operator to place and then remove the coil, and records what the base station under
 * test did. ExecuteTestcase drives the tester. It waits for the control error packet described by
 * AddStatusMsgs and stores the capture as one validation helper. ValidateTest then reads the first
 * stored helper and records up to three subresults in order: control error packet found,
 * identification packet check, and termination time. The helper list is the state shared between
 * the two calls, so ExecuteTestcase has to run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_001 : iTestCase
    {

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


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the random bytes from the latest run; each execution replaces the list rather than
        /// appending to it.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // The helper list starts empty so ValidateTest can tell a run that captured nothing
            // (count zero) from one that did.
            _qivalidation = new List<QIvalidationhelper> { };
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // Start_Service and Stop_Service bracket the run with the test id even when the test
            // is not selected; an unselected test opens and closes the service but adds no helper.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(1);
                // The payload is 0x03 followed by the one random byte, for example 0x03 0x5A, and
                // it goes to StartTestCase_V_1_3 together with test number 6.
                List<Byte> byData = new List<Byte>() { 0x03 };
                byData.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.CPX, false, true, byData);
                // The operator is prompted to place the coil, there is a wait of 500, and then the
                // operator is prompted to remove it.
                ObjComm.Pol_UserInteractions(TestAction.Interact, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX);
                // Waits, with count 10 and the one-minute limit, for the status message from
                // AddStatusMsgs, which expects the tester's control error packet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper is added per run, and ValidateTest reads only index 0, so a second
                // execution's capture would be ignored.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;
            // In manual mode nothing is validated here and the stored result is left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture was stored, for example because the test was not
                // selected, and this is reported as ERROR.
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }
            return bRet;
        }



        /// <summary>
        /// Checks run as a chain. With no configuration phase, s1 is ERROR. With no demodulation
        /// phase holding a CC packet, s1 is judged by ValidateIllegalPacketsTermination_CFG
        /// instead. With no CC packet in that phase, s1 is ERROR. Only when the packet exists do s1
        /// PASS, s2 and s3 get added. An exception is logged, and qITest keeps the subresults added
        /// before it.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult s1 = new QITestResult("TD_8_2_6 : Verify Control error packet", 1);
                QITestResult s2 = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult s3 = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                QIPhaseControl phase_idle = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1, (MsgType)0x7F13);

                if (phase_idle != null)
                {
                    QIPhaseControl ct_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DEMODULATION, 0, 1, MsgType.CC);

                    if (ct_phase != null)
                    {
                        QIMsg controlerrorpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ct_phase, MsgType.CC, 1);
                        if (controlerrorpkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(s1, controlerrorpkt.GlobalPktIndex, controlerrorpkt.dStartTime, controlerrorpkt.dStopTime);
                            s1.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(s1);

                            QIMsg idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_idle, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(s2, idpkt, 1);
                            qITest.AddTest(s2);

                            // The removed phase is searched from the demodulation phase's index,
                            // so only a removal after the control error phase counts.
                            QIPhaseControl phase_rmv = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.REMOVED, ct_phase.index, 1, (MsgType)0x7f13);

                            if (phase_rmv != null)
                            {
                                QIMsg rmv_xidpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_rmv, MsgType.RmvPower, 1);
                                // T_terminate is measured between the control error packet and the
                                // RmvPower packet, and GetT_terminate sets s3's outcome.
                                ObjComm.objhelper.GetT_terminate(s3, rmv_xidpkt, controlerrorpkt);
                                qITest.AddTest(s3);
                            }
                            else
                            {
                                // When no removed phase follows the CC phase, s3 is recorded as
                                // FAIL.
                                s3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                s3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(s3);
                            }
                        }
                        else
                        {
                            s1.UpdateTestResult(TestResult.ERROR);
                            s1.UpdateTestDesc("Tester unable to send CE packet, Verify the setup and rerun");
                            qITest.AddTest(s1);
                        }

                    }
                    else
                    {
                        // When there is no CC phase, s1 is decided from termination behaviour
                        // using the CC message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(s1, qIvalidationhelper, MsgType.CC.GetMsgLengthfromEnum());
                        qITest.AddTest(s1);
                    }
                }
                else
                {
                    s1.UpdateTestResult(TestResult.ERROR);
                    s1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(s1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Output, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Describes the single expected packet, a CC from the tester, and gives the operator texts
        /// shown when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _Elements = new List<StatusMessageElement> { };
            StatusMessageElement e1 = new StatusMessageElement(MsgType.CC, false, 1, MsgDecodedEnum.E_NONE);
            e1.strReceivedExpData = "Tester sent control error packet.";
            e1.strNotreceivedExpData = "Tester yet to send Control error data packet, please adjust the coil!";
            _Elements.Add(e1);
            return new StatusMessage(_Elements, 1);
        }
    }
}
