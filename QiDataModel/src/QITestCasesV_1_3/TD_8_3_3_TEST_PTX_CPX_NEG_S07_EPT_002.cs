/*
 * Runs and checks a Qi compliance test on the CPX section in which the tester, started with the
 * EPT_CC encoding, must send End Power Transfer packets whose upper proprietary code element is 1.
 * ExecuteTestcase passes the encoded bytes to StartTestCase_V_1_3 and moves coil interaction from
 * Ref128 to PhaETXControlValve. It then waits up to the one-minute delay for an EPT packet and
 * stores the capture. ValidateTest reads the first capture and finds the Power Transfer phase
 * holding the EPT packets. It then reports the EPT value, the spacing of consecutive EPT packets
 * and the T-terminate timing up to the renegotiation abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_002 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; ValidateTest uses only the first.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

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

        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool res = false;
            // The service is started and stopped whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
           if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> encode = new List<byte>();
                // Encodes EPT_CC into the bytes handed to StartTestCase_V_1_3, so the tester sends
                // the EPT/cc variant checked below.
                encode = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_CC);
                ObjComm.StartTestCase_V_1_3(3, AppFrameWork.CoilType.PhaETXControlValve, TeldeVio.SectionID.CPX,  true,true, encode);
                //interactive mode
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Interact_WithUser, AppFrameWork.CoilType.Ref128, true, true);
                // Wait for user adjusting to Phase-B coil
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.NoActionNeeded, AppFrameWork.CoilType.PhaETXControlValve);
                //check for 1 minuted delay
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored even if the wait timed out without the EPT packet.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.PhaETXControlValve));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return res;
        }

        public bool ValidateTest()
        {
            bool res = false;
          // In manual mode nothing is validated and false is returned.
          if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture the whole test is INCONCLUSIVE.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return res;
        }

        /// <summary>
        /// Same flow as the EPT/null check, except that the EPT element must be 1. Sub-results are
        /// added in the order 1, 3, 2, and 2 and 3 only when a first EPT packet exists. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool res = false;
            try
            {
                #region variables
                QITestResult _1_EPTccTest = new QITestResult("TD_8_3_3 : Verify EPT/cc packet", 1);
                QITestResult _2_AbortTest = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult _3_EPTTest = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);
                QIMsg _targetPkt = null;
                #endregion

                #region Code Description
                // Get End of Test phase
                 QIPhaseControl _qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.End_Of_Test_Phase, 0, 0);
                // Without an End of Test phase, the search falls back to a Power Transfer phase
                // found with the arguments 1 and 0.
                if (_qIPhaseControl == null)
                    _qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 1, 0);
                else
                    // Get Power transfer phase previous to End of Test Phase, In Test cases where NEG bit controls will be used for driving BSUT to send EPT requests. Thus searching for PT phase previous to EOT phase
                    _qIPhaseControl = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, _qIPhaseControl.index);
                if (_qIPhaseControl != null)
                {
                    #region 1_EPTccTest Test
                    // Takes the first EPT packet of the phase, at position 0.
                    _targetPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_qIPhaseControl, TeldeVio.MsgType.EndPowerTransfer, 0);
                    if (_targetPkt != null)
                    {
                        //  Check for OPTCON Control Qmethod is sent in EPT/cc Packet
                        TeldeVio.QIMsgElement _msgElement = ObjComm.objhelper.GetQIdecodedElement(_targetPkt.iMsgElements, TeldeVio.MsgDecodedEnum.EPT_Qi17UpperProprietaryCode);
                        //Append Calculated Information to Test Qi Result
                        ModuleHelper.Map_TestResult_Index_Timing(_1_EPTccTest, _targetPkt.GlobalPktIndex, _targetPkt.dStartTime, _targetPkt.dStopTime);
                        // Now perform validation of individual test and add result to Object Result
                        if (_msgElement.ParamValue == 1)
                        {
                            _1_EPTccTest.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            _1_EPTccTest.UpdateTestDesc("Tester sent EPT/cc data packet at " + ModuleHelper.FormatTime(_targetPkt.dStartTime, AppFrameWork.Units.MSEC));
                        }
                        else
                        {
                            _1_EPTccTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                            _1_EPTccTest.UpdateTestDesc("Tester unable to send EPT/cc data packet.");
                        }
                        qITest.AddTest(_1_EPTccTest);
                        #endregion

                        #region 3_EPTTest Test
                        // All EPT packets of the phase; the last one is kept as the start point
                        // for T-terminate.
                        var _eptPackets = _qIPhaseControl.qIMsgs.FindAll(x => x.msgType == TeldeVio.MsgType.EndPowerTransfer);
                        if (_eptPackets.Count > 0)
                        {
                            _targetPkt = _eptPackets.Last();
                        }
                        else
                            _targetPkt = null;
                        // Both consecutive-packet helpers receive the full EPT list.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(_3_EPTTest, _eptPackets);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(_3_EPTTest, _eptPackets);
                        qITest.AddTest(_3_EPTTest);
                        #endregion

                        #region 2_Abort Test
                        // Searches for the renegotiation phase related to the Power Transfer
                        // phase's index to find the abort packet.
                        var _nextphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.PowerloadChange_Renegotiation_Phase, _qIPhaseControl.index, 1);
                        if (_nextphase != null)
                        {
                            var _expAbortPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_nextphase, TeldeVio.MsgType.Renegotiation_Abort, 1);
                            // GetT_terminate measures from the last EPT packet to the abort packet
                            // and records the outcome in sub-result 2.
                            ObjComm.objhelper.GetT_terminate(_2_AbortTest, _expAbortPkt, _targetPkt);
                            qITest.AddTest(_2_AbortTest);
                        }
                        else
                        {
                            // With no renegotiation phase, sub-result 2 is FAIL without any timing
                            // being measured.
                            _2_AbortTest.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            _2_AbortTest.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(_2_AbortTest);
                        }
                        #endregion
                    }
                    else
                    {
                        // A Power Transfer phase without an EPT packet reports only sub-result 1,
                        // as INCONCLUSIVE.
                        _1_EPTccTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                        _1_EPTccTest.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                        qITest.AddTest(_1_EPTccTest);
                    }
                }
                else
                {
                    _1_EPTccTest.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                    _1_EPTccTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                    qITest.AddTest(_1_EPTccTest);
                }
                #endregion

            }
            catch (Exception excep)
            {
                // The log entry is tagged with TestId; false is returned after an exception.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FWEvents, testCase.TestId.ToString() + " --> ValidateTest()" + excep);
            }
            return res;
        }

        /// <summary>
        /// Single EPT element for waitforvalidMsgs progress, with a StatusMessage count of 1 to
        /// match.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elements = new List<StatusMessageElement>();
            StatusMessageElement addEle = new StatusMessageElement(TeldeVio.MsgType.EndPowerTransfer, false, 1, TeldeVio.MsgDecodedEnum.NULL_NotDecoded);
            addEle.strReceivedExpData = "Tester sent EPT data packet.";
            addEle.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            elements.Add(addEle);

            StatusMessage _statusmsg = new StatusMessage(elements, 1);
            return _statusmsg;
        }


    }
}
