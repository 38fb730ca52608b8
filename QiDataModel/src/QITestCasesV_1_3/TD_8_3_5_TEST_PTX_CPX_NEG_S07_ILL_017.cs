/*
 * Runs and grades one ADT test case. ExecuteTestcase starts the capture service, has the tester
 * send a message built from the ADT_5o type byte plus its payload, prompts placing and removing
 * the BSUT, and stores the captured messages as one QIvalidationhelper. ValidateTest then reads
 * the first stored helper and fills up to four numbered sub-results: the ADT packet in the
 * continuous monitoring phase, the spacing of successive ADT packets, T_terminate against the
 * following power transfer phase, and any SRQ/GP request in the EPTPhase phase before monitoring.
 * ExecuteTestcase must run first, because its helper list is ValidateTest's only input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel;
using static QiDataModel.QI_TesterCommCfg;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// An instance carries the captured run from ExecuteTestcase to ValidateTest, so both calls
    /// must go to the same object.
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_017 : iTestCase
    {
        #region PROPERTIES

        /*[CLASS VARIABLES]- */
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned from outside through testCase. Both ExecuteTestcase and ValidateTest read its
        /// TestId and TestResultObject, so it must be set before either runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run appends one helper, but ValidateTest reads only the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion PROPERTIES

        #region PROPERTIES

        /*[PROPERTIES]- GET/SET OF TESTCASE OBJECT. */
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

        /*[PROPERTIES]- GET/SET OF TESTER OBJECT. */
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
        #endregion PROPERTIES

        #region METHODS

        /*[CONSTRUCTOR]- INITIALISES THE CLASS VARIABLES. */
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_017()
        {
            // Takes the tester communication object from GetTesterCommCfgObject(false); every
            // tester and capture call in this class goes through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty, so ValidateTest reports NOT_COMPLETED when no run was captured.
            _qivalidation = new List<QIvalidationhelper>();

        }

        /*[METHOD NAME]-  INITIALIZES THE TABLES/ POL/ START TEST.*/ 
        /*[INPUT ARG]- NONE. */
        /*[RETURN TYPE]- BOOLEAN (TRUE/FALSE) */
        public bool ExecuteTestcase()
        {
            bool bExecute = false;

            /*INITALISE TABLES, START UART CAPTURE AND START NEW QUEUE ON THREAD. */
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Start_Service above and Stop_Service below run even when the case is not selected;
            // only the tester traffic and the capture depend on m_IsSelected.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstMessage = new List<byte>();
                // The packet the tester sends is the ADT_5o type value as its first byte, followed
                // by the payload that UpdatePayload returns for that same type.
                lstMessage.Add((byte)MsgType.ADT_5o);
                lstMessage.AddRange(ObjComm.objhelper.UpdatePayload(Convert.ToInt32(MsgType.ADT_5o)));

                // Clears state left by the previous test case before the new run is configured.
                ObjComm.objTester.ClearPrevTestCase();
                // Hands lstMessage to the tester as the packet to send, with IncapableCPP as the
                // coil type and PowerTxCapability as the section.
                ObjComm.StartTestCase_V_1_3(5, CoilType.IncapableCPP, SectionID.PowerTxCapability, false, false, lstMessage, false, -1, true, 0, false, false, -1);
                // The gap between packets is 78 minus the ADT/5 packet length, so length plus gap
                // stays 78; for example, a length of 20 gives a gap of 58.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_5_Pkt_length);

                // Placement is prompted with ComplaintPP and removal with IncapableCPP, with a
                // WaitFor(500) between the two prompts.
                ObjComm.Pol_UserInteractions(TestAction.BSUT_Placement, CoilType.ComplaintPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.BSUT_Removal, CoilType.IncapableCPP, true, true);

                // Waits for the messages to arrive before they are read. AddStatusMsgs supplies
                // the text that is shown while the ADT packet is awaited or has been seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores everything captured as the helper that ValidateTest grades, tagged with
                // no compliance subtest and the IncapableCPP coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
    ComplianceSubtestEnum.NONE, CoilType.IncapableCPP));
            }

            /*STOP UART CAPTURE AND QUEUE THREAD. */
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bExecute;
        }

        /*[METHOD NAME]-  DEFAULT VALIDATION FUNCTION IF THERE ARE NO CHILD TEST CASES.*/
        /*[INPUT ARG]- NONE. */
        /*[RETURN TYPE]- BOOLEAN (TRUE/FALSE) */

        public bool ValidateTest()
        {
            bool bValidateTest = false;

            // In manual mode nothing is graded or written to the result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is graded, and its sub-results are added to
                    // the case's own result object.
                    bValidateTest = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // after the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means nothing was captured, which includes the case where it
                    // was not selected, so the case is marked NOT_COMPLETED with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_COMPLETED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }


            return bValidateTest;
        }

        /*[METHOD NAME]-  FUNCTION TO VALIDATE THE MESSAGES. */
        /*[INPUT ARG]- TEST RESULT OBJECT, VALIDATION HELPER WITH THE CAPTURED MESSAGES. */
        /*[RETURN TYPE]- BOOLEAN (TRUE/FALSE) */
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool bValidateTest = false;
            // Any exception is written to the debug logger with the test id and is not rethrown;
            // sub-results already passed to qITest.AddTest are left as they are.
            try
            {
                // The four sub-results are numbered 1 to 4. Each one is added only on the branches
                // below that reach it, so a run can report fewer than four.
                QITestResult Test_ADT5oDataPacket = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/5o packet", 1);
                QITestResult Test_MeasurementOfTterminate = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult Test_SRQGPData = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult Test_VerifyconsecutivepktTiming = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

                /*FETCH QI PHASE ONLINE COMM CONTROL. */
                QIPhaseControl qIOC1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ContinuousOpMonitoring, 0, 0);

                // Without a continuous monitoring phase, only sub-result 1 is reported. With one,
                // sub-result 3 is always reported, and sub-results 2 and 4 are reported only when
                // an ADT_5o packet is found.
                if (qIOC1 != null)
                {
                    /*[TEST CASE 1]- Verify Auxiliary Data Transport/5o packets. */
                    QIMsg qmADT5o = ObjComm.objhelper.GetExpectedPacketfromPhase(qIOC1, MsgType.ADT_5o); /*FETCH ADT/5O PACKET*/
                    if (qmADT5o != null)
                    {
                        Test_ADT5oDataPacket.UpdateTestResult(TestResult.PASS);
                        Test_ADT5oDataPacket.UpdateTestDesc("Tester sent ADT/5o packet at " + ModuleHelper.FormatTime(qmADT5o.dStartTime, Units.MS));
                        ModuleHelper.Map_TestResult_Index_Timing(Test_ADT5oDataPacket, qmADT5o.GlobalPktIndex, qmADT5o.dStartTime, qmADT5o.dStopTime);
                        qITest.AddTest(Test_ADT5oDataPacket);

                        // Collects all ADT_5o packets in the monitoring phase for the spacing
                        // check.
                        List<QIMsg> Lstadtpckts = qIOC1.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_5o);
                        if (Lstadtpckts.Count > 0)
                        {
                            // From here on, qmADT5o holds the last ADT packet rather than the
                            // first one found, so T_terminate below is measured from the final ADT
                            // packet.
                            qmADT5o = Lstadtpckts.Last();
                            // Sub-result 4 spans the whole run, from the first ADT packet's index
                            // and start time to the last ADT packet's stop time.
                            ModuleHelper.Map_TestResult_Index_Timing(Test_VerifyconsecutivepktTiming,Lstadtpckts.First().GlobalPktIndex , Lstadtpckts.First().dStartTime, Lstadtpckts.Last().dStopTime);
                        }
                        else qmADT5o = null;

                        // The helper writes the packet list into sub-result 4's description and
                        // grades the spacing, with 60 passed as given.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(Test_VerifyconsecutivepktTiming, Lstadtpckts);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(Test_VerifyconsecutivepktTiming, Lstadtpckts, 60);
                        qITest.AddTest(Test_VerifyconsecutivepktTiming);

                        // Looks for a power transfer phase after the monitoring phase. If there is
                        // none, or it holds no configuration packet, the transmitter is taken to
                        // have ended power transfer too late, and the result is Fail.
                        QIPhaseControl qICOMM1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIOC1.index, 1);
                        QIMsg qmCFG1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qICOMM1, MsgType.Configuration); /*FETCH CONFIGURATION PACKET*/

                        if (qmCFG1 != null)
                        {
                            // Measures T_terminate from the last ADT packet to the configuration
                            // packet and records it in sub-result 2.
                            ObjComm.objhelper.GetT_terminate(Test_MeasurementOfTterminate, qmCFG1, qmADT5o);
                            // Looks for an EndPowerTransfer command packet before the
                            // configuration packet's index; the result may be null, which the ?.
                            // below allows for.
                            QIMsg qmCFG2 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.EndPowerTransfer, MsgCategory.CommandPkts, 0, qmCFG1.iMsgInd);
                            double dCFGStart = qmCFG1.dStartTime;
                            double? dCMDStart = qmCFG2?.dStartTime;
                            // When no command was found, the difference stays null, and a null
                            // compares false against 60, so sub-result 2 keeps the grade that
                            // GetT_terminate gave it.
                            double? dTdetach = (dCFGStart - dCMDStart); /*NEEDS TO BE < 1min*/
                            // Example: a command at 10 and a configuration packet at 75 give 65,
                            // which is over 60, so the grade is replaced with NOT_COMPLETED.
                            if (dTdetach > 60 && dTdetach.HasValue)
                            {
                                Test_MeasurementOfTterminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                Test_MeasurementOfTterminate.UpdateTestResult(TestResult.NOT_COMPLETED);
                                // Marks the span from the configuration packet's index and start
                                // time to the command's start time.
                                ModuleHelper.Map_TestResult_Index_Timing(Test_MeasurementOfTterminate, qmCFG1.GlobalPktIndex, qmCFG1.dStartTime, qmCFG2.dStartTime);
                            }
                            qITest.AddTest(Test_MeasurementOfTterminate);

                        }
                        else
                        {
                            // Sub-result 2 is added here as FAIL without any timing being
                            // measured.
                            Test_MeasurementOfTterminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            Test_MeasurementOfTterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Test_MeasurementOfTterminate);
                        }

                    }
                    else
                    {
                        // No ADT_5o packet was found in monitoring, so sub-results 2 and 4 are
                        // skipped, but the SRQ/GP check below still runs.
                        Test_ADT5oDataPacket.UpdateTestResult(TestResult.NOT_COMPLETED);
                        Test_ADT5oDataPacket.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(Test_ADT5oDataPacket);
                    }
                    // The SRQ/GP check runs whether or not the ADT packet was found. It looks at
                    // the EPTPhase phase found before the monitoring phase.
                    QIPhaseControl qIcom1 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.EPTPhase, qIOC1.index);
                    if (qIcom1 != null)
                    {
                        List<QIMsg> QILatecompPkt = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIcom1.qIMsgs, MsgType.GeneralSpecificRequest);
                        QIMsg qILcom = null;
                        foreach (QIMsg qIm in QILatecompPkt)
                        {
                            // A GeneralSpecificRequest packet counts only when its decoded
                            // RequestResponse element equals 1. The first match ends the loop and
                            // sets sub-result 3's description and timing.
                            QIMsgElement eLchckSrq = ObjComm.objhelper.GetQIdecodedElement(qIm.iMsgElements, MsgDecodedEnum.RequestResponse);
                            if (eLchckSrq.DecodedVal == 1)
                            {
                                /*ITS SRQ/GP*/
                                qILcom = qIm;
                                Test_SRQGPData.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qILcom.dStartTime, Units.MS));
                                ModuleHelper.Map_TestResult_Index_Timing(Test_SRQGPData, qILcom.GlobalPktIndex, qILcom.dStartTime, qILcom.dStopTime);
                                break;
                            }
                        }
                        // Finding such a packet makes sub-result 3 NOT_COMPLETED; finding none
                        // makes it a PASS.
                        if (qILcom != null)
                            Test_SRQGPData.UpdateTestResult(TestResult.NOT_COMPLETED);
                        else
                        {
                            Test_SRQGPData.UpdateTestResult(TestResult.PASS);
                            Test_SRQGPData.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                        }

                    }
                    else
                    {
                        // With no EPTPhase phase before monitoring, sub-result 3 passes.
                        Test_SRQGPData.UpdateTestResult(TestResult.PASS);
                        Test_SRQGPData.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(Test_SRQGPData);
                }
                else
                {
                    Test_ADT5oDataPacket.UpdateTestResult(TestResult.NOT_COMPLETED);
                    Test_ADT5oDataPacket.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                    qITest.AddTest(Test_ADT5oDataPacket);
                }
            }
            catch (Exception h) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMode, testCase.TestId.ToString() + "--> ValidateTest()" + h); }
            return bValidateTest;
        }

        /*[METHOD NAME]-  FUNCTION TO ADD THE STATUS OF RECEIVING SETUP MESSAGES. */
        /*[INPUT ARG]- NONE. */
        /*[RETURN TYPE]- STATUSMESSAGE */
        /*[NOTE]: AS THERE IS A REST TIME BETWEEN EACH MESSAGE, THE DELAY WILL JUMP FROM ONE STEP TO ANOTHER */
        /*ONE AFTER ANOTHER IF THE RESPONSE TIME IS MORE THAN 1 SEC. WHEN MESSAGING IS FASTER THE */
        /* DELAY WILL BE MINIMAL AS WE WONT ADD ANY OFFSET FOR MINIMAL OR NO DELAY. */
        public StatusMessage AddStatusMsgs()
        {
            // Builds the status list that waitforvalidMsgs uses while capturing: a single ADT_5o
            // element, created with false and 1, carrying the texts for the packet seen and not
            // yet seen.
            List<StatusMessageElement> lstMsgsElements = new List<StatusMessageElement>();
            StatusMessageElement smElements_ADT = new StatusMessageElement(MsgType.ADT_5o, false, 1);
            smElements_ADT.strReceivedExpData = "Tester sent ADT/5o data packet.";
            smElements_ADT.strNotreceivedExpData = "Tester yet to send ADT/5o data packet, please adjust the coil!";
            lstMsgsElements.Add(smElements_ADT);

            StatusMessage _st = new StatusMessage(lstMsgsElements, 1);
            return _st;
        }

        #endregion METHODS
    }

}
