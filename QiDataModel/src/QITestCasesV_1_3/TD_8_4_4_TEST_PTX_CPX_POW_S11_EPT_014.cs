using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case in which the tester loops a data packet with a random payload during power
    /// transfer, then checks the echoed payload, the spacing between packets and the termination
    /// timing.
    /// </summary>
    class TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_014 : QiDataModel.QITestCases.iTestCase
    {
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The random payload sent in ExecuteTestcase; ValidateTest compares the decoded Reserved
        /// field with it, so both must run on the same instance.
        /// </summary>
        private byte eptRandom = 0;

        public TD_8_4_4_TEST_PTX_CPX_POW_S11_EPT_014()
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
                // Single-byte data packet with no preamble, set up before the test starts so it is
                // already looping when power transfer begins.
                QiPacket qiPacket = new QiPacket(5, 0, 0x02);
                qiPacket.payload = new List<byte>(new byte[] { eptRandom });
                qiPacket.PreambleCount = 0;
                qiPackets.Add(qiPacket);
                // Clears the packets from the previous case first, so they are not looped together
                // with this one.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.MODE_PING, qiPackets);

                //power off in PT
                ObjComm.StartTestCase_V_1_3(51, CoilType.PRIMARY_COIL, SectionID.Section_11, false, false);  //Enable Power transfer phase

                //Remove power to coil 
                ObjComm.Pol_UserInteractions(TestAction.END);

                ObjComm.WaitFor(500);

                //Prompt for user to adjust the coil 
                ObjComm.Pol_UserInteractions(TestAction.START);

                // Waits for both the Signal_Strength and Data packets listed in AddStatusMsgs, or
                // for the one-minute timeout.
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
                //Test description detail - SST_Power_Efficiency(PDF - 513, Ln - 58878)
                #region Description
                /*"An EPT packet is sent to the BSUT. BSUT is expected to terminate Power Transfer phase with
                "Rx_Power_Off" bit Set.Tester is expected to send atleast 5 consecutive EPT packets.
                One packet shall be transmitted after the expiry of each “T_flag” (3 seconds maximum in Power transfer phase or
                5 seconds maximum in Power Hold phase).For the first packet, the time at which the first bit in the STX bit pattern is driven
                onto the coil, shall be assumed to be the start of the packet.The packet is expected to be transmitted as close to the end
                of the respective “T_flag” as possible.For each packet, End bit shall start the expiry of T_flag.
                Before initiating power, to ensure that the BSUT configuration is correct for transmitting Reserved packets, first
                configure the tester to transmit Configuration packet and enable analog and digital ping operation. Once the BSUT
                has attached with the Tester without any errors, configure the tester to transmit “Reserved” packet and
                turn ON the Tester power to simulate the absence of any load condition at BSUT.After receiving at least 2
                consecutive Reserved packets, make sure that the BSUT shall turn OFF the power and Tester measures the time
                period between the last data bit of Reserved packet and BSUT Analog packet.BSUT shall transmit an analog packet
                within 60ms after the Reserved packet.Verify that “Rx_Power_Off” is only bit set in “Status” field of End Power
                Transfer packet."*/
                #endregion

                QITestResult test1 = new QITestResult("TD_8_4_4 : Verify EPT/resreved packet", 1);
                QITestResult test2 = new QITestResult("TD_8_4_4 : Verify T-terminate", 2);
                QITestResult test3 = new QITestResult("TD_8_4_4 : Measure timing of EPT/resreved packet", 3);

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
                            // The result is dereferenced below without a null check, so a missing
                            // element throws and is caught further down.
                            QIMsgElement decEle_EPT = ObjComm.objhelper.GetQIdecodedElement(EPT.iMsgElements, MsgDecodedEnum.Reserved);
                            ModuleHelper.Map_TestResult_Index_Timing(test1, EPT.GlobalPktIndex, EPT.dStartTime, EPT.dStopTime);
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
                            test3.UpdateTestDesc("Tester sent " + ept_Msgs.Count + " consecutive EPT packets." ,-1);
                            // The arguments 5000 and 3000 match the 5-second and 3-second maximum
                            // T_flag values in the description.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(test3, ept_Msgs, 5000, 3000);
                            qITest.AddTest(test3);

                            //Verify power transfer phase is excited and t-terminate is recieved      
                            QIPhaseControl qIPhaseControltermination = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, qIPhaseControlPT.index, 1, MsgType.ControlError);
                            if (qIPhaseControltermination != null)
                            {
                                QIMsg terminate = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControltermination, MsgType.PowerControlHoldOff, 1);
                                // The terminate packet may be null here; the lines after it read
                                // terminate.iMsgInd directly.
                                ObjComm.objhelper.GetT_terminate(test2, terminate, EPT);

                                QIMsg Prev_Anlog = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Analog_Ping, MsgCategory.Normal, 0, terminate.iMsgInd);

                                double curTime = terminate.dStartTime;
                                // If no earlier Analog_Ping is found, the time and the difference
                                // are both null, and the comparison below is false.
                                double? prevValidpacketTime = Prev_Anlog?.dStartTime;
                                double? diffTime = (curTime - prevValidpacketTime);
                                // Limit of 60, in the same units as dStartTime. For example,
                                // terminate at 1000 with an analog ping at 900 gives 100, which is
                                // over the limit, so the result is Error.
                                double maxTimeToDetach = 60;
                                if ((diffTime > maxTimeToDetach) && diffTime != null)
                                {
                                    // When the difference is within the limit, test2 keeps
                                    // whatever GetT_terminate recorded.
                                    test2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    test2.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                                    if (Prev_Anlog != null)
                                        ModuleHelper.Map_TestResult_Index_Timing(test2, terminate.GlobalPktIndex, terminate.dStartTime, Prev_Anlog.dStartTime);
                                }
                                qITest.AddTest(test2);
                            }
                            else
                            {
                                // No termination phase was found after power transfer, so
                                // T-terminate cannot be measured.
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
                        // The link was never seen in power transfer, so the data packet checks are
                        // reported as a tester-side Error.
                        test1.UpdateTestDesc("Tester unable to send EPT packets , verify the setup and re run", -1);
                        test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    test1.UpdateTestDesc("BSUT could not enter into Power Transfer phase,Verify the setup and re run", -1);
                    test1.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // On an exception, the sub-tests already added stay in qITest.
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

            // The second expected element is the looped data packet; the StatusMessage count is 2
            // because both must be seen.
            StatusMessageElement statusMsgElement1 = new StatusMessageElement(MsgType.Data, false, 2);
            statusMsgElement1.strReceivedExpData = "Tester sent EPT/null data packet.";
            statusMsgElement1.strNotreceivedExpData = "Tester yet to send EPT/null, please adjust the coil!";
            statusMsgElements.Add(statusMsgElement1);
            return new StatusMessage(statusMsgElements, 2); ;
        }
    }
}
