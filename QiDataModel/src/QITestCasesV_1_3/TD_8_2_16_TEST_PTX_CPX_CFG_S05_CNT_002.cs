/*
 * Runs a compliance test that passes StartTestCase_V_1_3 a payload of four extra packets, two
 * random proprietary and two random reserved types, then checks that the tester sent them in a
 * fixed order before its configuration packet and measures T_terminate. ExecuteTestcase picks the
 * random types into the randomProps and randomReserved fields, builds the payload from them and
 * runs the capture. AddStatusMsgs and ValidateTest read the same fields, so ExecuteTestcase must
 * run first on the same instance. ValidateTest first matches a ten-packet sequence. Only when the
 * match is complete does it verify the configuration packet and time the gap to the extended
 * identification packet in the teardown phase against 28 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_16_TEST_PTX_CPX_CFG_S05_CNT_002 : QITestCases.iTestCase
    {

        /// <summary>
        /// Tester communication object from the constructor; all capture, helper lookup and
        /// measurement logging go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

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
        /// Filled by ExecuteTestcase with one capture per selected run; ValidateTest uses only
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Random packet types chosen in ExecuteTestcase. Both lists start empty, so calling
        /// First() or Last() on them earlier throws InvalidOperationException, which ValidateTest
        /// would catch and only log.
        /// </summary>
        List<TeldeVio.MsgType> randomProps = new List<TeldeVio.MsgType>();
        List<TeldeVio.MsgType> randomReserved = new List<TeldeVio.MsgType>();

        public TD_8_2_16_TEST_PTX_CPX_CFG_S05_CNT_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bstatus = false;
            ObjComm.Start_Service(Convert.ToString(testCase.TestId), null, false, 95);
            List<byte> payls = new List<byte>();

            // The First and Last elements of these lists are reused in the payload, in
            // AddStatusMsgs and in the expected sequence in ValidateTest, so all three stay in
            // step. If a list held one element, First and Last would name the same type.
            randomProps = ObjComm.objhelper.getRandomPropPacket(2);
            randomReserved = ObjComm.objhelper.getRandomReservedPacket(2);

            // Each entry is laid out as type byte, length byte, then payload bytes. Example: a
            // three-byte payload gives five bytes [type, 3, p0, p1, p2]. The length is the list
            // Count cast to byte, so a count above 255 would wrap.
            payls.Add((byte)(randomProps.First()));
            payls.Add((byte)(ObjComm.objhelper.UpdatePayload((byte)randomProps.First()).Count));
            payls.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomProps.First()));

            // Entry order is first proprietary, first reserved, last reserved, last proprietary,
            // matching the random types' order in sSearchMsgSequence.
            payls.Add((byte)randomReserved.First());
            payls.Add((byte)(ObjComm.objhelper.UpdatePayload((byte)randomReserved.First()).Count));
            payls.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReserved.First()));

            payls.Add((byte)randomReserved.Last());
            payls.Add((byte)(ObjComm.objhelper.UpdatePayload((byte)randomReserved.Last()).Count));
            payls.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReserved.Last()));

            payls.Add((byte)randomProps.Last());
            payls.Add((byte)(ObjComm.objhelper.UpdatePayload((byte)randomProps.Last()).Count));
            payls.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomProps.Last()));

            // The random types and payload are built even when the case is not selected; only the
            // capture is skipped, leaving the helper list empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Unlike TD_8_2_15, the payload list is passed here along with different option
                // arguments.
                ObjComm.StartTestCase_V_1_3(16, AppFrameWork.CoilType.PRIMARY, TeldeVio.SectionID.S05, false, true, payls, true, 4, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Remove, AppFrameWork.CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Place, AppFrameWork.CoilType.PRIMARY, true, true);
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(Convert.ToString(testCase.TestId), null, false);
            return bstatus;
        }

        /// <summary>
        /// In manual mode nothing is written and false is returned; with no capture, the top-level
        /// result becomes UNDEFINED with a rerun hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bstatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bstatus;
        }

        /// <summary>
        /// Decides SubTest3 (the order of packets) first, because the configuration packet used by
        /// SubTest1 and the T_terminate timing in SubTest2 are both taken from the matched
        /// sequence. Exceptions are logged with the test id and swallowed, leaving any sub-results
        /// added so far.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bstatus = false;
            try
            {
                QITestResult SubTest1 = new QITestResult("TD_8_2_16 : Verify configuration packet", 1);
                QITestResult SubTest2 = new QITestResult("TD_8_2_16 : Measure T_terminate", 2);
                QITestResult SubTest3 = new QITestResult("TD_8_2_16 : Verify the sequence of Packets", 3);
                double totalTterminate = 0;
                List<TeldeVio.QIMsg> searchobj1 = new List<TeldeVio.QIMsg>();
                List<TeldeVio.MsgType> sMsgSequence = new List<TeldeVio.MsgType>();
                // Ten entries: identification, then PCH packets interleaved with the four random
                // types in payload order, then configuration.
                List<TeldeVio.MsgType> sSearchMsgSequence = new List<TeldeVio.MsgType>() { TeldeVio.MsgType.Identification, TeldeVio.MsgType.PowerControlHoldOff, randomProps.First(), randomReserved.First(), TeldeVio.MsgType.PowerControlHoldOff, randomReserved.Last(), randomProps.Last(), TeldeVio.MsgType.PowerControlHoldOff, TeldeVio.MsgType.PowerControlHoldOff, TeldeVio.MsgType.Configuration };

                searchobj1 = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, sSearchMsgSequence, out sMsgSequence);
                // Only a match of all ten counts. A partial match adds neither SubTest2 nor
                // SubTest3 and marks SubTest1 UNDEFINED.
                if (searchobj1.Count == sSearchMsgSequence.Count)
                {
                    SubTest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    SubTest3.UpdateTestDesc("Tester sent sequence of ID-PCH/10-PROP-reserved-PCH/100-reserved-PROP-PCH/5-PCH/10-CFG");

                    // The configuration packet comes from the matched sequence, not from a phase
                    // lookup as in TD_8_2_15.
                    TeldeVio.QIMsg searchobj = searchobj1.Find(x => x.msgType == TeldeVio.MsgType.Configuration);
                    if (searchobj != null)
                    {

                        ObjComm.objhelper.VerifyConfigurationPacket(SubTest1, searchobj);

                        qITest.AddTest(SubTest1);

                        //Measure tterminate
                        TeldeVio.QIPhaseControl objITPphase = ObjComm.objhelper.GetExpectedQIphase(
                        qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.TransmitterAttached, 1, 3, TeldeVio.MsgType.NEG);
                        // The teardown search starts at the attached phase's index. The null check
                        // keeps a missing attached phase from throwing and sends it to the
                        // UNDEFINED result below.
                        TeldeVio.QIPhaseControl objDtPphase = objITPphase == null ? null : ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.TransmitterTeardown, objITPphase.index, 1, TeldeVio.MsgType.NEG);
                        if (objDtPphase != null)
                        {

                            TeldeVio.QIMsg searchobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(objDtPphase, TeldeVio.MsgType.ExtendedIdentificationPacket, 1);

                            if (searchobj2 != null)
                            {
                                // Seconds again. Example: configuration stop 4.000 and XID start
                                // 4.025 give 0.025, a PASS.
                                totalTterminate = searchobj2.dStartTime - searchobj.dStopTime;
                                if (totalTterminate <= 0.028)
                                {
                                    SubTest2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                    ModuleHelper.Map_TestResult_Index_Timing(SubTest2, searchobj2.GlobalPktIndex, searchobj2.dStartTime, searchobj.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_termnate", searchobj2.dStartTime.ToString(), totalTterminate.ToString(), TeldeVio.Measurement_Unit.TIME, "None"));
                                    SubTest2.UpdateTestDesc("Measured T_terminate value is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                    qITest.AddTest(SubTest2);
                                }
                                else
                                {
                                    // Over 28 ms, T_terminate is measured again from real-time
                                    // data starting at the configuration packet's stop time. A
                                    // positive average uses the crossover time, and a non-positive
                                    // one is a PASS with the value reset to 0.
                                    double avgPowerTter = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, searchobj.dStopTime);
                                    double avgWinPeakTime = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(2, searchobj.dStopTime);
                                    if (avgPowerTter > 0)
                                    {
                                        // Example: crossover 5.040 and configuration stop 5.000
                                        // give 0.040, logged and then judged a FAIL.
                                        totalTterminate = avgWinPeakTime - searchobj.dStopTime;
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", searchobj.dStopTime.ToString(), totalTterminate.ToString(), TeldeVio.Measurement_Unit.TIME, "None"));
                                        if (totalTterminate > 0.028)
                                        {
                                            SubTest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                            SubTest2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        }
                                        else
                                        {
                                            SubTest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                            SubTest2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        }
                                        // Index and timing are mapped to the XID packet here,
                                        // while the reported value is the crossover-based one.
                                        ModuleHelper.Map_TestResult_Index_Timing(SubTest2, searchobj2.GlobalPktIndex, searchobj2.dStartTime, searchobj.dStopTime);
                                        qITest.AddTest(SubTest2);
                                    }
                                    else
                                    {
                                        totalTterminate = 0;
                                        SubTest2.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                        SubTest2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        qITest.AddTest(SubTest2);
                                    }
                                }
                            }
                            else
                            {
                                // A teardown phase without an XID is a FAIL, whereas a missing
                                // teardown phase is UNDEFINED.
                                SubTest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                SubTest2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                qITest.AddTest(SubTest2);
                            }
                        }
                        else
                        {
                            SubTest2.UpdateTestDesc("BSUT unable to enter detach phase,Verify the setup and rerun");
                            SubTest2.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                            qITest.AddTest(SubTest2);
                        }
                    }
                    else
                    {
                        SubTest1.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and re run.");
                        SubTest1.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                        qITest.AddTest(SubTest1);
                    }
                    // Added after SubTest1 and SubTest2 whenever the sequence matched, so it comes
                    // last in qITest even though it was decided first.
                    qITest.AddTest(SubTest3);
                }

                else
                {
                    SubTest1.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                    SubTest1.UpdateTestDesc("Tester unable to send sequence of packet, Verify the setup and rerun.");
                    qITest.AddTest(SubTest1);
                }
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bstatus;
        }      

        /// <summary>
        /// Lists seven positions: PCH, first proprietary, first reserved, PCH, last reserved, last
        /// proprietary, PCH. The identification packet, the final PCH and the configuration packet
        /// of the validation sequence are not among them. It reads the random-type fields, which
        /// ExecuteTestcase fills before calling here.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();

            StatusMessageElement sMsg1 = new StatusMessageElement(TeldeVio.MsgType.PowerControlHoldOff, false, 1);
            sMsg1.strReceivedExpData = "Tester sent PCH packet."; sMsg1.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            Msgs.Add(sMsg1);

            StatusMessageElement sMsg2 = new StatusMessageElement(randomProps.First(), false, 2);
            // Formatting the enum value puts its member name into both texts.
            sMsg2.strReceivedExpData = string.Format("Tester sent {0} packet.", randomProps.First()); sMsg2.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomProps.First());
            Msgs.Add(sMsg2);

            StatusMessageElement sMsg3 = new StatusMessageElement(randomReserved.First(), false, 3);
            sMsg3.strReceivedExpData = string.Format("Tester sent {0} packet.", randomReserved.First()); sMsg3.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomReserved.First());
            Msgs.Add(sMsg3);

            StatusMessageElement sMsg4 = new StatusMessageElement(TeldeVio.MsgType.PowerControlHoldOff, false, 4);
            sMsg4.strReceivedExpData = "Tester sent PCH packet."; sMsg4.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            Msgs.Add(sMsg4);

            StatusMessageElement sMsg5 = new StatusMessageElement(randomReserved.Last(), false, 5);
            sMsg5.strReceivedExpData = string.Format("Tester sent {0} packet.", randomReserved.Last()); sMsg5.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomReserved.Last());
            Msgs.Add(sMsg5);

            StatusMessageElement sMsg6 = new StatusMessageElement(randomProps.Last(), false, 6);
            sMsg6.strReceivedExpData = string.Format("Tester sent {0} packet.", randomProps.Last()); sMsg6.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomProps.Last());
            Msgs.Add(sMsg6);

            StatusMessageElement sMsg7 = new StatusMessageElement(TeldeVio.MsgType.PowerControlHoldOff, false, 7);
            sMsg7.strReceivedExpData = "Tester sent PCH packet."; sMsg7.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            Msgs.Add(sMsg7);

            return new StatusMessage(Msgs, 1);
        }
    }
}
