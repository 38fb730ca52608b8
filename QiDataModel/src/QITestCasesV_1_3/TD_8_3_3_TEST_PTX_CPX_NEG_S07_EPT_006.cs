/*
 * Runs a compliance test in which the tester sends an EPT packet built from EPT_OC, and then
 * checks the timing around it. ExecuteTestcase starts the tester service, places and removes the
 * coil, and waits for an EndPowerTransfer status. It then saves the captured messages as a helper
 * in qIvalidationhelpers. ValidateTest takes the first saved helper and records three sub-results
 * on the test's result object: the EPT value, consecutive EPT timing, and T-terminate. Validation
 * depends on ExecuteTestcase having stored a helper first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_006 : iTestCase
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

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one entry here. Validation uses only the
        /// first entry.
        /// </summary>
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

        /// <summary>
        /// Only ObjComm is prepared here. testCase must be assigned by the caller before either
        /// test method runs, because both dereference it.
        /// </summary>
        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // The service is started and stopped around the method on every call. The selection
            // flag gates only the coil steps and the capture.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> bEPTdata = new List<byte>();
                // The EPT_OC payload bytes come from EnumDecodeV_1_3 and are passed to
                // StartTestCase_V_1_3, replacing the empty list allocated above.
                bEPTdata = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_OC);
                ObjComm.StartTestCase_V_1_3(3, CoilType.HPP, SectionID.CUSTOM_8_3_3, false, true, bEPTdata);
                // The coil is placed, WaitFor(500) pauses, and the coil is removed.
                // waitforvalidMsgs then waits for the EndPowerTransfer status from AddStatusMsgs
                // with the one-minute delay value.
                ObjComm.Pol_UserInteractions(TestAction.ACTION_PLACE_COIL_ON_INTERFACE_SIGNALING, CoilType.LPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ACTION_REMOVE_COIL, CoilType.HPP);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages gathered up to this point are wrapped with no compliance subtest
                // and the HPP coil for later validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.HPP));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRes;
        }

        /// <summary>
        /// Nothing happens in manual mode. An empty helper list marks the whole test UNSUPPORTED
        /// with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRes = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The result object's current TestResult is re-applied once the sub-results
                    // have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNSUPPORTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bRes;
        }

        /// <summary>
        /// Each sub-result reaches qITest only when its branch runs. A missing phase or missing
        /// first EPT packet leaves testcase1 alone, marked UNSUPPORTED.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRes = false;
            try
            {
                QITestResult testcase1 = new QITestResult("TD_8_3_3 : Verify EPT/oc packet", 1);

                QITestResult testcase2 = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);

                QITestResult testcase3 = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);



                // A found FREE_PT regulations phase leads to the FREE_APT phase through
                // GetPreviousQIPhase from its index. Without one, FREE_APT is searched directly
                // with 1 and 0. A null from either lookup ends in the final else branch.
                TeldeVio.QIPhaseControl ActualQiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_PT, 0, 0, TeldeVio.MsgType.REGULATIONS);
                if (ActualQiphase == null)
                    ActualQiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_APT, 1, 0, TeldeVio.MsgType.REGULATIONS);
                else
                    ActualQiphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_APT, ActualQiphase.index);

                if (ActualQiphase != null)
                {
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(ActualQiphase, TeldeVio.MsgType.EndPowerTransfer, 0);
                    if (msg != null)
                    {
                        QIMsgElement decodedmsgelmt = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, TeldeVio.MsgDecodedEnum.EndPowerTransfer);
                        // Only a decoded value of 5 passes. Other values give UNSUPPORTED, not
                        // FAIL.
                        if (decodedmsgelmt.ParamValue == 5)
                        {
                            testcase1.UpdateTestResult(TestResult.PASS);
                            testcase1.UpdateTestDesc("Tester sent EPT/oc data packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.MS) );
                        }
                        else
                        {
                            testcase1.UpdateTestResult(TestResult.UNSUPPORTED);
                            testcase1.UpdateTestDesc("Tester unable to send EPT/oc data packet.");
                        }
                        // Index and timing are mapped after the verdict, but outside the if, so
                        // both outcomes carry them.
                        ModuleHelper.Map_TestResult_Index_Timing(testcase1, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        qITest.AddTest(testcase1);

                        // msg now becomes the last EndPowerTransfer packet in the phase, and
                        // T-terminate is measured from it. If the phase has none, msg becomes
                        // null.
                        List<QIMsg> Packets = ActualQiphase.qIMsgs.FindAll(x => (x.msgType == MsgType.EndPowerTransfer));
                        if (Packets.Count > 0)
                        {
                            msg = Enumerable.Last<QIMsg>(Packets);
                        }
                        else
                        {
                            msg = null;
                        }

                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(testcase3, Packets);
                        // The whole EPT list is checked for consecutive timing with the arguments
                        // 60 and 20.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(testcase3, Packets, 60, 20);
                        qITest.AddTest(testcase3);

                        // The FREE_DOCK search starts from the EPT phase's index. GetT_terminate
                        // uses its MultipleTimePriceMessage and the last EPT. Without this phase,
                        // testcase2 is set to FAIL directly.
                        QIPhaseControl FD_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_DOCK, ActualQiphase.index, 1, TeldeVio.MsgType.REGULATIONS);
                        if (FD_phase != null)
                        {
                            QIMsg MTPpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(FD_phase, MsgType.MultipleTimePriceMessage, 1);
                            ObjComm.objhelper.GetT_terminate(testcase2, MTPpkt, msg);
                            qITest.AddTest(testcase2);
                        }
                        else
                        {
                            testcase2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            testcase2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(testcase2);
                        }
                    }
                    else
                    {
                        testcase1.UpdateTestResult(TestResult.UNSUPPORTED);
                        testcase1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                        qITest.AddTest(testcase1);
                    }
                }
                else
                {

                    testcase1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                    testcase1.UpdateTestResult(TestResult.UNSUPPORTED);
                    qITest.AddTest(testcase1);
                }


            }
            catch (Exception ex)
            {
                // Sub-tests not yet reached are dropped when an exception occurs. Those already
                // added remain, and the error is logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Prefix, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRes;
        }



        /// <summary>
        /// The single required status is one EndPowerTransfer element, with the texts shown while
        /// it is awaited or once it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> requiredStatusMsg = new List<StatusMessageElement>();
            StatusMessageElement coilPowerMsgStatusElement1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.EndPowerTransferPacket);
            coilPowerMsgStatusElement1.strReceivedExpData = "Tester sent EPT data packet.";
            coilPowerMsgStatusElement1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            requiredStatusMsg.Add(coilPowerMsgStatusElement1);
            return new StatusMessage(requiredStatusMsg, 1);
        }
    }
}
