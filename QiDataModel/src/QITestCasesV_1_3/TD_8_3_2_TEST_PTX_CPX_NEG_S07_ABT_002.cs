/*
 * Runs and checks a Qi compliance test on the CPX section in which the tester must send at least
 * two Received Power packets, and a configuration packet whose NEG element is 1. ExecuteTestcase
 * starts the test and moves coil interaction from Ref128 to PhaETXControlValve. It then waits up
 * to the two-minute delay for the status messages that AddStatusMsgs describes, and stores the
 * capture as one QIvalidationhelper. ValidateTest reads only the first stored capture and adds up
 * to three sub-results to the test's result object. Both methods read testCase, so it must be set
 * before either runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_2_TEST_PTX_CPX_NEG_S07_ABT_002 : iTestCase
    {
        /// <summary>
        /// Tester communication object, taken from QI_TesterCommCfg.GetTesterCommCfgObject in the
        /// constructor and replaceable through ObjComm.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures, one appended per selected run of ExecuteTestcase; ValidateTest reads only
        /// index 0, so later runs do not change what is validated.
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

        /// <summary>
        /// Fills the communication object and an empty capture list, so qIvalidationhelpers.Count
        /// is 0 until ExecuteTestcase records a capture.
        /// </summary>
        public TD_8_3_2_TEST_PTX_CPX_NEG_S07_ABT_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool res = false;
            // The service is started before the selection check and stopped after it, so it is
            // started and stopped even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts the V1.3 test on the CPX section with the PhaETXControlValve coil; no
                // extra encoded bytes are passed, unlike the EPT tests.
                ObjComm.StartTestCase_V_1_3(2, AppFrameWork.CoilType.PhaETXControlValve, TeldeVio.SectionID.CPX, true, true);
                //interactive mode

                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Interact_WithUser, AppFrameWork.CoilType.Ref128, true, true);
                // Wait for user adjusting to Phase-B coil
                ObjComm.WaitFor(500);
                // After the 500 ms pause, interaction moves back to the PhaETXControlValve coil
                // with no action needed, so the capture proceeds without prompts.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.NoActionNeeded, AppFrameWork.CoilType.PhaETXControlValve);
                //check for 2 minutes delay
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Whatever Getupdatedmsgs returns after the wait is stored, even if not every
                // status element arrived; the capture carries no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.PhaETXControlValve));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return res;
        }

        public bool ValidateTest()
        {
            bool res = false;
            // In manual mode nothing is validated, the result object is left untouched and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-results, the object's current TestResult
                    // is passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture (test not selected or ExecuteTestcase not run) the whole
                    // test is marked INCONCLUSIVE.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return res;
        }

        /// <summary>
        /// Builds three sub-results. Sub-result 1 checks the second RP packet. Sub-result 2 checks
        /// the NEG bit in the configuration packet of the preceding Identification and
        /// Configuration phase. Sub-result 3 checks that an RP packet follows that configuration
        /// packet. Each is added to qITest as soon as it is decided. An exception is logged and
        /// swallowed, so sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool res = false;
            try
            {
                #region variables
                QITestResult _1_RP8_2 = new QITestResult("TD_8_3_2 : Verify Second RP packet", 1);
                QITestResult _2_CFGTest = new QITestResult("TD_8_3_2 : Verify Configuration packet", 2);
                QITestResult _3_RP8 = new QITestResult("TD_8_3_2 : Verify First RP packet", 3);
                #endregion

                #region Code Desc
                //Determine the last phase holding more than one Received Power packet
                QIPhaseControl qIPhase = null;
                // Later matches overwrite earlier ones, so the last phase with more than one RP
                // packet wins. For example, phases holding 3, 1 and 2 RP packets select the third.
                foreach (var item in qIvalidationhelper.QIPhaseControl)
                {
                    if (item.qIMsgs.FindAll(x => x.msgType == TeldeVio.MsgType.ReceivedPower).Count > 1)
                        qIPhase = item;
                }
                #region 1_RP8 Check
                //Check for Second Received Power packet to be sent
                if (qIPhase != null)
                {
                    var listofRPpackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, TeldeVio.MsgType.ReceivedPower);
                    // Index 1 is the second RP packet; its start time goes into the description
                    // and its index and timing are attached to the result.
                    if (listofRPpackets.Count >= 2)
                    {
                        _1_RP8_2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        _1_RP8_2.UpdateTestDesc("Second RP packet is observed at " + ModuleHelper.FormatTime(listofRPpackets[1].dStartTime, AppFrameWork.Units.MSEC));
                        //Append Calculated Information to Test Qi Result
                        ModuleHelper.Map_TestResult_Index_Timing(_1_RP8_2, listofRPpackets[1].GlobalPktIndex, listofRPpackets[1].dStartTime, listofRPpackets[1].dStopTime);
                    }

                    else
                    {
                        _1_RP8_2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        // On failure the first RP packet's timing is still attached when one
                        // exists.
                        if (listofRPpackets.Count > 0)
                            ModuleHelper.Map_TestResult_Index_Timing(_1_RP8_2, listofRPpackets.First().GlobalPktIndex, listofRPpackets.First().dStartTime, listofRPpackets.First().dStopTime);
                        _1_RP8_2.UpdateTestDesc("Tester unable to send second RP packet,Verify the setup and rerun");
                    }
                    qITest.AddTest(_1_RP8_2);
                    #region 2_CFGTest 
                    #region Code Desc
                    // Looks backwards from the selected phase's index for the Identification and
                    // Configuration phase that led into it.
                    QIPhaseControl _IdenfPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Identification_and_Configuration, qIPhase.index);
                    if (_IdenfPhase != null)
                    {
                        var cfgPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_IdenfPhase, TeldeVio.MsgType.Configuration, 1);
                        if (cfgPkt != null)
                        {
                            var _negele = ObjComm.objhelper.GetQIdecodedElement(cfgPkt.iMsgElements, TeldeVio.MsgDecodedEnum.NEG);
                            // NEG equal to 1 passes; any other value gives INCONCLUSIVE rather
                            // than FAIL, and the observed value is written into the description
                            // either way.
                            if (_negele.ParamValue == 1)
                                _2_CFGTest.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            else
                                _2_CFGTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                            _2_CFGTest.UpdateTestDesc("Tester send configuration packet with NEG bit as " + _negele.ParamValue);
                            //Append Calculated Information to Test Qi Result
                            ModuleHelper.Map_TestResult_Index_Timing(_2_CFGTest, cfgPkt.GlobalPktIndex, cfgPkt.dStartTime, cfgPkt.dStopTime);
                            qITest.AddTest(_2_CFGTest);
                            #region 3_RP8 Check

                            // Fetches packets starting at the configuration packet's message
                            // index; the check reads the entry at position 1. A null entry makes
                            // ?. yield null, which does not equal ReceivedPower and so falls to
                            // FAIL.
                            var packetnext = ObjComm.objhelper.GetListofPacketsFromaIndex(qIvalidationhelper.qIMsgs, cfgPkt.iMsgInd, 2);
                            //Check for Received Power Packet After Configuration Packet
                            if (packetnext[1]?.msgType==TeldeVio.MsgType.ReceivedPower)
                            {
                                _3_RP8.UpdateTestDesc("RP8 packet is sent after CFG packet");
                                _3_RP8.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                // On a pass, the timing attached is that of the first entry in the
                                // fetched list.
                                if (packetnext.Count > 0)
                                    ModuleHelper.Map_TestResult_Index_Timing(_3_RP8, packetnext.First().GlobalPktIndex, packetnext.First().dStartTime, packetnext.First().dStopTime);
                            }
                            else
                            {
                                _3_RP8.UpdateTestDesc("RP8 packet is not sent immediately after CFG packet, Verify the setup and rerun");
                                _3_RP8.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            }
                            qITest.AddTest(_3_RP8);
                            #endregion
                        }
                        else
                        {
                            // No configuration packet means sub-result 2 is INCONCLUSIVE, and
                            // sub-result 3 is never added.
                            _2_CFGTest.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and rerun");
                            _2_CFGTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                            qITest.AddTest(_2_CFGTest);
                        }

                    }
                    else
                    {
                        // Without a preceding Identification and Configuration phase only
                        // sub-results 1 and 2 are reported.
                        _2_CFGTest.UpdateTestDesc("BSUT could not enter into Identification and configuration Phase,Verify the setup and rerun");
                        _2_CFGTest.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                        qITest.AddTest(_2_CFGTest);
                    }
                    #endregion
                    #endregion


                }

                else
                {
                    // Get Phase 3 corresponding to Power transfer
                    qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 0, 0, TeldeVio.MsgType.ReceivedPower);
                    // No phase held two RP packets. If a Power Transfer phase with an RP packet
                    // exists, sub-result 1 is FAIL; otherwise it is INCONCLUSIVE because not even
                    // a first RP packet was seen. Sub-results 2 and 3 are not added on this path.
                    if (qIPhase != null)
                    {
                        _1_RP8_2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        _1_RP8_2.UpdateTestDesc("Tester entered PT phase and unable to send atleast 2 RP8 packets.");
                    }
                    else
                    {
                        _1_RP8_2.UpdateTestResult(AppFrameWork.TestResult.INCONCLUSIVE);
                        _1_RP8_2.UpdateTestDesc("Tester unable to send first RP8 packet.");
                    }
                    qITest.AddTest(_1_RP8_2);
                }
                #endregion
                #endregion
            }
            catch (Exception excep)
            {
                // The log entry is tagged with TestCaseEnum; after an exception the method still
                // returns false.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FWEvents, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + excep);
            }
            return res;
        }

        /// <summary>
        /// Builds the progress list that waitforvalidMsgs watches: Configuration, Digitalping and
        /// ProprietaryReceivedPower, ordered 1 to 3. Each has one text for received and one for not
        /// yet received. The StatusMessage count of 3 matches the three elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elements = new List<StatusMessageElement>();
            StatusMessageElement addEle = new StatusMessageElement(TeldeVio.MsgType.Configuration, false, 1, TeldeVio.MsgDecodedEnum.NULL_NotDecoded);
            addEle.strReceivedExpData = "Tester sent CFG data packet.";
            addEle.strNotreceivedExpData = "Tester yet to send CFG data packet, please adjust the coil!";
            elements.Add(addEle);
            
            StatusMessageElement add1Ele = new StatusMessageElement(TeldeVio.MsgType.Digitalping, false, 2, TeldeVio.MsgDecodedEnum.NULL_NotDecoded);
            add1Ele.strReceivedExpData = "Tester established Communication with BSUT.";
            add1Ele.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            elements.Add(add1Ele);

            StatusMessageElement add2Ele = new StatusMessageElement(TeldeVio.MsgType.ProprietaryReceivedPower, false, 3, TeldeVio.MsgDecodedEnum.NULL_NotDecoded);
            add2Ele.strReceivedExpData = "Tester sent RP8 data packet.";
            add2Ele.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            elements.Add(add2Ele);

            StatusMessage _statusmsg = new StatusMessage(elements, 3);
            return _statusmsg;
        }

    }
}
