/*
 * Runs and then judges one ADT/1o power-transfer test. ExecuteTestcase makes the tester loop a
 * single ADT/1o data packet on a timer, prompts the operator through coil placement, waits for
 * traffic and stores the captured messages as a QIvalidationhelper. ValidateTest later reads that
 * capture and records subtest results. The capture list is the only state passed between the two
 * calls, so ExecuteTestcase must run first, and testCase must be assigned before either call.
 * Validation checks that the power transfer phase was reached, when the first ADT/1o went out
 * after a ReceivedPower message, the spacing of the first five ADT/1o packets, the BSUT reply to
 * each, and how quickly five replies arrived.
 */
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using ModuleHelper=QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Holds no state beyond the three properties below; the communication object comes from
    /// QI_TesterCommCfg.GetTesterCommCfgObject in the constructor unless ObjComm is replaced
    /// afterwards.
    /// </summary>
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_002 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run with the test selected appends one capture here, but
        /// ValidateTest reads only element 0, so a second run without clearing the list leaves the
        /// first capture as the one validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj;
            set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm;
            set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get => _qivalidation;
            set => _qivalidation = value;
        }
        /// <summary>
        /// Starting with an empty capture list means ValidateTest reports the capture failure
        /// instead of throwing if it is called before any execution.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_002()
        {
            // Obtain Dummy Communication Config object
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }


        /// <summary>
        /// Drives the hardware run; every path returns false, so the outcome reaches callers only
        /// through qIvalidationhelpers and the later ValidateTest call.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool EndFlag = false;

            // The service is started before the selection check and stopped after it, so a
            // deselected test still opens and closes the service without sending any packet.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> PingPackets = new List<QiPacket>();
                // Builds the only packet the tester will loop: an ADT/1o with its payload from
                // UpdatePayload, no preamble and random payload enabled.
                QiPacket packet = new QiPacket(3, ModeFieldValues._0, (byte)MsgType.ADT_1o, 0);
                packet.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_1o));
                packet.PreambleCount = 0;
                packet.enableRandomPayload = true;
                PingPackets.Add(packet);
                CoilType type = CoilType.PTxA1;
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, PingPackets);
                ObjComm.StartTestCase_V_1_3(52, type, SectionID._10);
                // The Adjust prompt for CoilType._Origin comes before WaitFor(500) and the Start
                // prompt for PTxA1; PTxA1 is the same coil type passed to StartTestCase_V_1_3 and
                // recorded with the capture.
                ObjComm.Pol_UserInteractions(TestAction.Adjust, CoilType._Origin);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Start, type);
                // Waits for messages using the two-minute delay parameter and iFWmsupdateCount,
                // with AddStatusMsgs supplying the Ping and ADT/1o progress texts.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay,
                                            ObjComm.iFWmsupdateCount,
                                            AddStatusMsgs());
                // Snapshot of Getupdatedmsgs taken after the wait, paired with the coil type; this
                // is the object the detailed ValidateTest overload receives.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, type));
            }

            ObjComm.Stop_Service(testCase.TestId);

            return EndFlag;

        }

        /// <summary>
        /// Entry point for validation: in manual mode it does nothing and returns false, with no
        /// capture it fails the whole test, and otherwise it runs the detailed overload on the
        /// first capture.
        /// </summary>
        public bool ValidateTest()
        {
            bool EndFlag = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    EndFlag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its subtests, the object's current TestResult
                    // is written back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //If there is No History to Validate, Means couldnt capture any messages
                    //Update Test Result as Failed
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return EndFlag;
        }

        /// <summary>
        /// Adds subtest entries to qITest: the phase entry (1), the first-ADT/1o entry (2), up to
        /// five response entries (3) and a response-window entry (4) that appears only on failure.
        /// Each entry is added as soon as it is decided, so if a later step throws, entries already
        /// added stay in qITest and the exception is only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool EndFlag = false;
            try
            {
                //Mapping Individual Test results:
                QITestResult EnterPhase = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult ADT1o = new QITestResult("TD_8_4_24 : Verify ADT/1o packet", (byte)2);
                QITestResult ADT1oresponse = null;
                QITestResult ADT1oResponseTiming = new QITestResult("TD_8_4_24 : Verify ADT/1o response packets timing", (byte)4);

                //Validate the Phase
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                                Phase_Type.Power_Transfer_Phase, 0, 0, (MsgType)MsgType.ADT_1o);
                if (qIPhase != null)
                {
                    // Once the phase is confirmed, the phase object is replaced by the result of
                    // GetMaxPhaseMsgs; every later lookup in the phase (ReceivedPower, ADT/1o
                    // packets, replies) uses this replacement, not the one just tested.
                    qIPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, (MsgType)MsgType.ADT_1o);

                    EnterPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(EnterPhase);

                    // Looks for a ReceivedPower message decoded as _24 within the phase; its start
                    // time is the reference for the ADT/1o timing window, and its iMsgInd is
                    // passed to the ADT/1o search.
                    QIMsg qIRPMsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhase.qIMsgs, (MsgType)MsgType.ReceivedPower, MsgDecodedEnum._24, 0);
                    if (qIRPMsg != null)
                    {
                        //Check if ADT_1o has sent after reciving Power Transfer Request
                        QIMsg qIADT1o = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs,
                                                    true,
                                                    MsgType.ADT_1o,
                                                    MsgCategory.TX,
                                                    0,
                                                    qIRPMsg.iMsgInd);
                        // The timing window has strict bounds relative to the ReceivedPower start:
                        // with RP at 10.0, an ADT/1o at 12.0 passes, while 10.5, 11.0 or 15.0
                        // fail.
                        if (qIADT1o != null)
                        {
                            //Verify Tester Sent Packet Timing
                            if ((qIADT1o.dStartTime < (qIRPMsg.dStartTime + 5)) &&
                                            (qIADT1o.dStartTime > (qIRPMsg.dStartTime + 1)))
                            {
                                ADT1o.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                ADT1o.UpdateTestResult(TestResult.FAIL);
                            }
                            // The description is written for both pass and fail, showing the
                            // actual send time against the formatted limits RP+1 and RP+5.
                            ADT1o.UpdateTestDesc("ADT/1o packet is sent at " + ModuleHelper.FormatTime(qIADT1o.dStartTime)
                                        + " Limits[ " + ModuleHelper.FormatTime(qIRPMsg.dStartTime + 1) + "~"
                                                    + ModuleHelper.FormatTime(qIRPMsg.dStartTime + 5) + " ]");
                            // Attaches the packet's global index and start/stop times to the
                            // entry.
                            ModuleHelper.Map_TestResult_Index_Timing(ADT1o, qIADT1o.GlobalPktIndex, qIADT1o.dStartTime, qIADT1o.dStopTime);
                            //Add test to the Test Result
                            qITest.AddTest(ADT1o);

                        }
                        else
                        {
                            //Error In Capturing the Packet
                            ADT1o.UpdateTestResult(TestResult.FAIL);
                            ADT1o.UpdateTestDesc("Tester failed to send ADT/1o data packet.");
                            qITest.AddTest(ADT1o);

                        }
                        //Validate 5 ADT_1o Data Packet and Get Any ADT_1o xx response from Bsut
                        //obtain the all transmitted Data packets
                        

                        //We should atleast have message 5 ADT_1o messages to compare timing
                        List<QIMsg> Datapackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, (MsgType)MsgType.ADT_1o);//ADT_1o
                        // At least five ADT/1o packets are needed in the phase. Only the first
                        // five get spacing and per-packet reply checks, but every packet in the
                        // list is used in the later reply count.
                        if (!(Datapackets.Count < 5))
                        {
                            int iCount = 1;
                            for (int i = 0; i < 5; i++)
                            {                                
                                // Spacing is checked for the four neighbouring pairs 0-1, 1-2, 2-3
                                // and 3-4, and those results go to the ADT1o entry, which has
                                // already been added to qITest in either branch above.
                                if (i != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(ADT1o, Datapackets[i], Datapackets[i + 1],
                                                                    3);

                                //Get Bsut Response for All the ADT_1o packet
                                ADT1oresponse = new QITestResult("TD_8_4_24 : Verify Response of ADT/1o packet" + " - " + 
                                                                       string.Format("{0}", iCount++), 3);
                                // Each of the five packets gets its own entry, numbered 1 to 5 by
                                // iCount, and its reply is searched only among the phase messages.
                                QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qIPhase.qIMsgs,
                                                                        Datapackets[i],
                                                                        MsgDecodedEnum.RSP_NOERROR);

                                // A found reply of type EndPowerTransfer or OCF passes; any other
                                // message type only gives a WARNING, and no reply gives FAIL.
                                if (qIMsg != null)
                                {
                                    //If Bsut Response Packet was found Wethere its EPT is updated or not, 
                                    //Response is consiedered as valid
                                    if (qIMsg?.msgType == (MsgType)MsgType.EndPowerTransfer || qIMsg?.msgType == (MsgType)MsgType.OCF)
                                    {
                                        ADT1oresponse.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        //Errean response was generated
                                        ADT1oresponse.UpdateTestResult(TestResult.WARNING);
                                    }

                                    ADT1oresponse.UpdateTestDesc("Response generated for ADT/1o data packet is "
                                                                    + qIMsg.msgType.ToString() + " at " +
                                                                                ModuleHelper.FormatTime(qIMsg.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(ADT1oresponse, qIMsg.GlobalPktIndex,
                                                            qIMsg.dStartTime, qIMsg.dStopTime);
                                }
                                else
                                {
                                    //Response was not generated
                                    ADT1oresponse.UpdateTestResult(TestResult.FAIL);
                                    // With no reply, the description uses the sent packet's start
                                    // time, since there is no reply time to show.
                                    ADT1oresponse.UpdateTestDesc("No response is generated for ADT/1o data packet at " +
                                                                    ModuleHelper.FormatTime(Datapackets[i].dStartTime));
                                }
                                qITest.AddTest(ADT1oresponse);
                            }

                            //Validate That Bsut generated atleast 5 Responses within 1 min
                            List<QIMsg> qIMsgs = new List<QIMsg>();

                            // This second pass walks every ADT/1o packet in the phase list, not
                            // just five. It searches replies in the whole capture rather than the
                            // phase and keeps only replies that were found.
                            foreach (QIMsg sentpacket in Datapackets)
                            {
                                QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs,
                                                                        sentpacket,
                                                                        MsgDecodedEnum.RSP_NOERROR);
                                if (qIMsg != null)
                                {
                                   
                                    qIMsgs.Add(qIMsg);
                                }
                            }

                            //generated responses should be atleast 5 to verify this requirement
                            if (!(qIMsgs.Count < 5))
                            {
                                // qIMsgs[0] and qIMsgs[4] are the first and fifth replies found,
                                // not necessarily the replies to packets 0 and 4. Starts at 3.0
                                // and 47.0 give 44, under 60, so no entry is added; 3.0 and 63.0
                                // give exactly 60, which fails because the test is strictly below
                                // 60.
                                if (!(qIMsgs[4].dStartTime - qIMsgs[0].dStartTime < 60))
                                {
                                    ADT1oResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                                    ADT1oResponseTiming.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(ADT1oResponseTiming);
                                }
                            }
                            else
                            {
                                // Fewer than five replies anywhere in the capture produces the
                                // same failure entry as a slow set of replies.
                                ADT1oResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                                ADT1oResponseTiming.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(ADT1oResponseTiming);
                            }
                        }
                        else
                        {
                            // With under five ADT/1o packets, one unnumbered response entry
                            // records the failure, and neither spacing, per-packet replies nor the
                            // response window is checked.
                            ADT1oresponse = new QITestResult("TD_8_4_24 : Verify Response of ADT/1o packet", 3);
                            ADT1oresponse.UpdateTestResult(TestResult.FAIL);
                            ADT1oresponse.UpdateTestDesc("Tester unable to send atleast 5 ADT/1o packets");
                            qITest.AddTest(ADT1oresponse);
                        }
                    }
                    else
                    {
                        //Error In Sending RP/0
                        ADT1o.UpdateTestResult(TestResult.FAIL);
                        ADT1o.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(ADT1o);
                    }
                }
                else
                {
                    //Power Transfer Phase was not detected
                    EnterPhase.UpdateTestResult(TestResult.FAIL);
                    EnterPhase.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/1o packets.");
                    qITest.AddTest(EnterPhase);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged with the test id and not rethrown; the method still
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType._MinmalErrorMsging,
                                    testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }
            return EndFlag;
        }

        /// <summary>
        /// This function Should Add the Test Case Status Msgs to Display
        /// @ Execution/Validation Completion Status For Progress Meters
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds two progress entries, Ping numbered 1 and ADT/1o numbered 2, each with one
            // text for received and one for not yet received; the ADT/1o type matches the packet
            // ExecuteTestcase loops.
            List<StatusMessageElement> lstsme = new List<StatusMessageElement>();

            StatusMessageElement strstpktnoterecd = new StatusMessageElement(MsgType.Ping, false,
                                                        1, MsgDecodedEnum.RSP_NOERROR,null);
            strstpktnoterecd.strReceivedExpData = "Tester establishes Communication with BSUT.";
            strstpktnoterecd.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstsme.Add(strstpktnoterecd);

            StatusMessageElement strstpktnotrecdvalme = new StatusMessageElement(MsgType.ADT_1o, false,
                                                                2, MsgDecodedEnum.RSP_NOERROR,null);
            strstpktnotrecdvalme.strReceivedExpData = "Tester sent ADT/1o data packet.";
            strstpktnotrecdvalme.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            lstsme.Add(strstpktnotrecdvalme);
            return new StatusMessage(lstsme, 2);
        }
    }
}
