using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as the other data packet case: send a random-payload packet in power transfer,
    /// then check the echoed value, the packet spacing and the termination.
    /// </summary>
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_013 : QiDataModel.QITestCases.iTestCase
    {
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Written in ExecuteTestcase and read in ValidateTest, so both must run on the same
        /// instance.
        /// </summary>
        private byte eptRandom = 0;

        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool flag = false;
            //Start the service
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                //configure Tester to send EPT packets 
                eptRandom = ObjComm.objhelper.getEPTRandomPayload();
                List<QiPacket> qiPackets = new List<QiPacket>();
                // Configured before StartTestCase_V_1_3, so the packet is already looping when
                // power transfer begins.
                QiPacket qiPacket = new QiPacket(5, 0, 0x02);
                qiPacket.payload = new List<byte>(new byte[] { eptRandom });
                qiPacket.PreambleCount = 0;
                qiPackets.Add(qiPacket);
                // Clears the previous case's packets before the new loop is installed.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.MODE_PING, qiPackets);

                //power off in PT
                ObjComm.StartTestCase_V_1_3(51, CoilType.PRIMARY_COIL, SectionID.Section_11, false, false);  //Enable Power transfer phase

                //Remove power to coil 
                ObjComm.Pol_UserInteractions(TestAction.END);

                // Pause between cutting and restoring coil power.
                ObjComm.WaitFor(500);

                //Prompt for user to adjust the coil 
                ObjComm.Pol_UserInteractions(TestAction.START);

                // Returns when both status elements are seen or after one minute; the capture is
                // stored regardless.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }

            //Turn Off service once test run is completed
            ObjComm.Stop_Service(testCase.TestId);
            return flag;
        }

        public bool ValidateTest()
        {
            bool flag = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return flag;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool flag = false;
            try
            {
                //Test description detail - SST_Power_Efficiency(PDF - 526, Ln - 58878)
                #region Description
                /*"An EPT packet is sent to the BSUT. BSUT is expected to terminate Power Transfer phase with
                "Rx_Power_Off" bit Set.Tester is expected to send atleast 5 consecutive EPT packets.
                One packet shall be transmitted after the expiry of each “T_flag” (3 seconds maximum in Power transfer phase or
                5 seconds maximum in Power Hold phase).For the first packet, the time at which the first bit in the STX bit pattern is driven
                onto the coil, shall be assumed to be the start of the packet.The packet is expected to be transmitted as close to the end
                of the respective “T_flag” as possible.For each packet, End bit shall start the expiry of T_flag.
                Before initiating power, to ensure that the BSUT configuration is correct for transmitting EPT packets, first
                configure the tester to transmit Configuration packet and enable analog and digital ping operation. Once the BSUT
                has attached with the Tester without any errors, configure the tester to transmit EPT packets and
                turn ON the Tester power to simulate the Fault condition at BSUT.After receiving at least 2
                consecutive EPT packets, make sure that the BSUT shall turn OFF the power and Tester measures the time
                period between the last data bit of EPT packet and BSUT Analog packet.BSUT shall transmit an analog packet
                within 60ms after the EPT packet.Verify that “Rx_Power_Off” is only bit set in “Status” field of End Power
                Transfer packet."*/
                #endregion

                QITestResult test1 = new QITestResult("TD_8_4_4 : Verify EPT/reserved packet", 1);
                QITestResult test2 = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                QITestResult test3 = new QITestResult("TD_8_4_4 : Measure timing of EPT/reserved packet", 3);

                //Verify power transfer handshake
                QIPhaseControl qIPhaseControlPT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 5, MsgType.Data);

                if (qIPhaseControlPT != null)
                {
                    QIMsg signalstrength = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlPT, MsgType.SignalStrength, 1);

                    if (signalstrength != null)
                    {
                        //Verify EPT - Analog packet                      
                        QIMsg EPT = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlPT, MsgType.Data, 0);

                        if (EPT != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(test1, EPT.GlobalPktIndex, EPT.dStartTime, EPT.dStopTime);

                            // Assumed to be non-null; if it is null, the exception is logged by
                            // the catch and test1 is not added.
                            QIMsgElement decEle_EPT = ObjComm.objhelper.GetQIdecodedElement(EPT.iMsgElements, MsgDecodedEnum.Reserved);
                            //if reserved packet validation goes through
                            if (decEle_EPT.ParamValue == eptRandom)
                            {
                                test1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                test1.UpdateTestDesc("Tester sent EPT/resreved data packet at " + ModuleHelper.FormatTime(EPT.dStartTime, Units.Milli_Seconds), -1);
                            }
                            else
                            {
                                test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                                test1.UpdateTestDesc("Tester unable to send EPT/resreved data packet at " + ModuleHelper.FormatTime(EPT.dStartTime, Units.Milli_Seconds), -1);
                            }
                            qITest.AddTest(test1);

                            // validate timing with more EPT packet sent
                            List<QIMsg> ept_Msgs = qIPhaseControlPT.qIMsgs.FindAll(x => x.msgType == MsgType.Data);
                            if (ept_Msgs.Count > 0)
                                EPT = ept_Msgs.Last();
                            else EPT = null;
                            test3.UpdateTestDesc("Tester sent " + ept_Msgs.Count + " consecutive EPT packets.", -1);
                            // 5000 and 3000 are the T_flag maximums for power hold and power
                            // transfer, per the description.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(test3, ept_Msgs, 5000, 3000);
                            qITest.AddTest(test3);

                            //Verify power transfer phase is excited and t-terminate is recieved      
                            QIPhaseControl qIPhaseControltermination = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, qIPhaseControlPT.index, 1, MsgType.ControlError);
                            if (qIPhaseControltermination != null)
                            {
                                QIMsg terminate = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControltermination, MsgType.PowerControlHoldOff, 1);
                                ObjComm.objhelper.GetT_terminate(test2, terminate, EPT);

                                // Finds the nearest earlier normal Analog_Ping before the
                                // terminate message, searching the whole message list.
                                QIMsg Prev_Anlog = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Analog_Ping, MsgCategory.Normal, 0, terminate.iMsgInd);

                                double curTime = terminate.dStartTime;
                                double? prevValidpacketTime = Prev_Anlog?.dStartTime;
                                // Null when there is no earlier analog ping; a null difference
                                // skips the limit check.
                                double? diffTime = (curTime - prevValidpacketTime);
                                // For example, 1000 minus 950 gives 50, which is within the limit
                                // of 60, so test2 keeps its GetT_terminate result.
                                double maxTimeToDetach = 60;
                                if ((diffTime > maxTimeToDetach) && diffTime != null)
                                {
                                    test2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    test2.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                                    if (Prev_Anlog != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(test2, terminate.GlobalPktIndex, terminate.dStartTime, Prev_Anlog.dStartTime);
                                }
                                qITest.AddTest(test2);
                            }
                            else
                            {
                                // Without a termination phase, test2 is an Error and there is no
                                // timing.
                                test2.UpdateTestDesc("BSUT didn't removed power signal", -1);
                                test2.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                                qITest.AddTest(test2);
                            }
                        }
                        else
                        {
                            test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                            test1.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run", -1);
                            qITest.AddTest(test1);
                        }
                    }
                    else
                    {
                        test1.UpdateTestDesc("Tester unable to send EPT packets,Verify the setup and re run", -1);
                        test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    // Power transfer with 5 Data packets was not found, so only test1 is recorded.
                    test1.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run", -1);
                    test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // Logged only; the overall result then comes from whatever sub-tests were added
                // before the exception.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BOTH, this.testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }
            return flag;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();

            StatusMessageElement statusMsgElement = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            statusMsgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElements.Add(statusMsgElement);

            // Data packet element with order 2, after the Signal_Strength one.
            StatusMessageElement statusMsgElement1 = new StatusMessageElement(MsgType.Data, false, 2);
            statusMsgElement1.strReceivedExpData = "Tester sent EPT/null data packet.";
            statusMsgElement1.strNotreceivedExpData = "Tester yet to send EPT/null, please adjust the coil!";
            statusMsgElements.Add(statusMsgElement1);
            return new StatusMessage(statusMsgElements, 2); ;
        }
    }
}
