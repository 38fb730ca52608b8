/*
 * Runs a compliance test in which the tester sends an EPT packet built from EPT_OV, and then
 * checks the timing around it. ExecuteTestcase starts the tester service, runs the scripted coil
 * sequence and waits for an EndPowerTransfer status message. It then stores the captured messages
 * as a QIvalidationhelper in qIvalidationhelpers. ValidateTest reads the first stored helper and
 * adds up to three sub-results to the test's result object: the EPT value, consecutive EPT timing,
 * and T-terminate. ExecuteTestcase must run first; with no stored helper, validation reports
 * UNSUPPORTED.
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
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_005 : iTestCase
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
        /// ExecuteTestcase adds one entry per selected run. ValidateTest reads only index 0, so
        /// entries added by later runs are never validated.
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
        /// Only the comm configuration is set here. testCase stays null until a caller assigns it,
        /// and both ExecuteTestcase and ValidateTest dereference it.
        /// </summary>
        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Start_Service and Stop_Service bracket the method even when the test is not
            // selected. The selection flag only skips the coil sequence and the capture.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> bEPTdata = new List<byte>();
                // EnumDecodeV_1_3 turns EPT_OV into the byte payload that StartTestCase_V_1_3
                // hands to the tester. The empty list created above is simply replaced.
                bEPTdata = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_OV);
                ObjComm.StartTestCase_V_1_3(3, CoilType.HPP, SectionID.CUSTOM_8_3_3, false, true, bEPTdata);
                // The order matters: the coil is placed, WaitFor(500) pauses, and the coil is
                // removed. Only then does waitforvalidMsgs wait for the status built by
                // AddStatusMsgs, using the one-minute delay value.
                ObjComm.Pol_UserInteractions(TestAction.ACTION_PLACE_COIL_ON_INTERFACE_SIGNALING, CoilType.LPP);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ACTION_REMOVE_COIL, CoilType.HPP);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs is read after the wait, so the helper holds what was captured by
                // then. The helper is tagged with no compliance subtest and the HPP coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE, CoilType.HPP));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRes;
        }

        /// <summary>
        /// In manual mode nothing is validated and the result object is left unchanged.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRes = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                  bRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0] );
                // After the sub-tests are added, the result object's own current TestResult is
                // passed back to UpdateTestResult.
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
        /// Sub-results are added to qITest only as their branch is reached. If the phase or the
        /// first EPT packet is missing, only testcase1 is recorded, as UNSUPPORTED.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRes = false;
            try
            {
                QITestResult testcase1 = new QITestResult("TD_8_3_3 : Verify EPT/ov packet", 1);

                QITestResult testcase2 = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);

                QITestResult testcase3 = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);

               // If a FREE_PT regulations phase exists, the FREE_APT phase is taken through
               // GetPreviousQIPhase from that phase's index. Otherwise a FREE_APT phase is
               // searched directly with the arguments 1 and 0. Either lookup may return null.
               TeldeVio.QIPhaseControl ActualQiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_PT, 0, 0, TeldeVio.MsgType.REGULATIONS);
                if (ActualQiphase == null)
                    ActualQiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_APT, 1, 0, TeldeVio.MsgType.REGULATIONS);
                else
                    ActualQiphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_APT, ActualQiphase.index);


                if (ActualQiphase != null)
                {
                    QIMsg eptMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ActualQiphase, TeldeVio.MsgType.EndPowerTransfer, 0);
                    if (eptMsg != null)
                    {
                        QIMsgElement decodedmsgelmt = ObjComm.objhelper.GetQIdecodedElement(eptMsg.iMsgElements, TeldeVio.MsgDecodedEnum.EndPowerTransfer);
                        // The first EPT packet's index and timing are mapped onto testcase1 before
                        // the verdict, so they are attached whether it passes or not.
                        ModuleHelper.Map_TestResult_Index_Timing(testcase1, eptMsg.GlobalPktIndex, eptMsg.dStartTime, eptMsg.dStopTime);
                        // Only a decoded value of 4 passes. Any other value gives UNSUPPORTED
                        // rather than FAIL.
                        if (decodedmsgelmt.ParamValue == 4)
                        {
                            testcase1.UpdateTestResult(TestResult.PASS);
                            testcase1.UpdateTestDesc("Tester sent EPT/ov data packet at "+ ModuleHelper.FormatTime(eptMsg.dStartTime, Units.MS));
                        }
                        else
                        {
                            testcase1.UpdateTestResult(TestResult.UNSUPPORTED);
                            testcase1.UpdateTestDesc("Tester unable to send EPT/ov data packet.");
                        }
                        qITest.AddTest(testcase1);

                        
                        // eptMsg is replaced by the last EndPowerTransfer packet in the phase, so
                        // T-terminate is measured from the final EPT. If there are none, null is
                        // passed on.
                        List<QIMsg> Packets = ActualQiphase.qIMsgs.FindAll(x => (x.msgType == MsgType.EndPowerTransfer) );
                        if (Packets.Count > 0)
                        {
                            eptMsg = Enumerable.Last<QIMsg>(Packets);
                        }
                        else
                        {
                            eptMsg = null;
                        }

                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(testcase3, Packets);
                        // The consecutive-packet timing check receives the whole EPT list with the
                        // arguments 60 and 20.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(testcase3, Packets, 60, 20);
                        qITest.AddTest( testcase3);

                        // The FREE_DOCK phase is searched from the EPT phase's index. If found,
                        // GetT_terminate fills testcase2 from its MultipleTimePriceMessage and the
                        // last EPT. If not, testcase2 is failed outright.
                        QIPhaseControl FD_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.FREE_DOCK, ActualQiphase.index, 1, TeldeVio.MsgType.REGULATIONS);
                            if (FD_phase != null)
                            {
                                QIMsg MTPpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(FD_phase, MsgType.MultipleTimePriceMessage, 1);
                                ObjComm.objhelper.GetT_terminate(testcase2, MTPpkt,  eptMsg);
                            qITest.AddTest(testcase2);
                        }
                        else
                        {
                            testcase2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms" );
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
                // An exception skips the remaining sub-tests, but results already added to qITest
                // stay. The exception is logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Prefix, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRes;
        }

       

        /// <summary>
        /// Builds the one expectation that waitforvalidMsgs waits on: an EndPowerTransfer element,
        /// with the texts shown when it has or has not yet been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> requiredStatusMsg = new List<StatusMessageElement>();
            StatusMessageElement coilPowerMsgStatusElement1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.EndPowerTransferPacket);
            coilPowerMsgStatusElement1.strReceivedExpData = "Tester sent EPT data packet." ;
            coilPowerMsgStatusElement1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            requiredStatusMsg.Add(coilPowerMsgStatusElement1);
            return new StatusMessage(requiredStatusMsg, 1);
        }

        
    }
}
