/*
 * Runs one compliance case in which the tester sends a Prop/4 packet and the transmitter's
 * response is then judged from the captured traffic. ExecuteTestcase builds the frame from the
 * Prop/4 type byte plus a payload from UpdatePayload. It performs the start, wait and stop
 * actions, waits using the status message from AddStatusMsgs, and stores the capture as a
 * QIvalidationhelper. ValidateTest reads the first stored capture and fills three numbered
 * sub-results: the Prop/4 packet, the Ext bit of the Identification packet, and T_terminate
 * measured from the Prop/4 packet to an I_out packet of a power transfer phase. ExecuteTestcase
 * has to run first, or validation finds no capture.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3

{
    /// <summary>
    /// Test case is to test if PTx is able to detect the Prop/4 packet, ID packet and Othe PID packet
    /// outside configuration but within cofiguration phase.
    /// All the data received by PTX will be in the format of reciveddata {84,0, 52,-3,23,87,0}
    /// index 0 is Messagecode
    /// index 2 is Length
    /// index 3 is Data to be sentdata
    /// Started on (10-10-2018)
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_027 : iTestCase
    {
        #region Public Variables

        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every tester
        /// command, wait and capture in this class goes through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Left null by the constructor; it must be assigned through testCase before
        /// ExecuteTestcase or ValidateTest runs, since both read TestId and TestResultObject from
        /// it.
        /// </summary>
        private TestCaseDetails testObj = null;


        /// <summary>
        /// Captures collected by ExecuteTestcase, one per selected run; ValidateTest reads only the
        /// entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Refers to the test case details
        /// </summary>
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

        /// <summary>
        /// Local object to refer QI_TesterCommCfg
        /// </summary>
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

        /// <summary>
        /// list of messages captured for each testcase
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
        /// data payload with illegal bits as list
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_027 class
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion


        #region Public Functions

        /// <summary>
        /// To Execute and validate Execute testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // The service is opened with the test id before anything else and closed at the end,
            // whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // For an unselected case nothing is sent or captured, so no capture is added and, with
            // an empty list, ValidateTest reports MESSAGE_IS_MISSING in automatic mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The helper returns the payload bytes for the Prop/4 type; the frame below puts
                // that same type byte first, so it reads as the type byte followed by those
                // payload bytes.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.PropEvenType4);
                List<byte> EncodedData = new List<byte>() { (byte)MsgType.PropEvenType4 };
                EncodedData.AddRange(payload);
                // Starts the case at the 15 W power level on the primary coil with the frame as
                // the data to send; the remaining arguments are fixed for this case.
                ObjComm.StartTestCase_V_1_3((int)CommonPowerLevel.dcDselPower15W, CoilType.dcPrimaryCoil, SectionID.TPSSectionID, false, true,
                                       EncodedData, false, -1, true, 0, false);
                // The start action, a wait of 500 and the stop action run in this order before the
                // capture is collected.
                ObjComm.Pol_UserInteractions(TestAction.Ystart, CoilType.dcPrimaryCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Ystop, CoilType.dcPrimaryCoil);
                // Waits for the expected messages using the one-minute delay from
                // QITimingParameters, the firmware update count and the Prop/4 status message
                // built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,
                  AddStatusMsgs());
                // The messages from Getupdatedmsgs become the capture that validation reads,
                // tagged with no compliance subtest and the primary coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.dcPrimaryCoil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; the case outcome is carried by TestResultObject and its sub-results,
            // not by this value.
            return bRetVal;
        }

        /// <summary>
        /// To Validate Execute test case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // In manual mode nothing is judged here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, and its sub-results go into the case's
                    // own TestResultObject.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-results are added, the object's current TestResult is passed
                    // back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // An empty capture list, for example after an unselected run, gives
                    // MESSAGE_IS_MISSING with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Adds to qITest as many of the three numbered sub-results as the capture allows. On an
        /// exception, the sub-results added so far stay in qITest and the error is logged. The
        /// return value stays false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {                
                QITestResult Testcheck_PropEvent = new QITestResult("TD_8_2_6 : Verify Prop/4 packet", 1);
                QITestResult Testcheck_ExtBit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Testcheck_Terminatedetection = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);


                // The identification phase is looked up from the start of the capture, and both
                // the Prop/4 packet and the Identification packet are taken from this one phase.
                QIPhaseControl ExpectedConfigphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_phase, 0, 2);
                if (ExpectedConfigphase != null)
                {
                    // Finding the Prop/4 packet in that phase is enough for PASS; its contents are
                    // not checked here.
                    QIMsg Msg_PropEvt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedConfigphase, MsgType.PropEvenType4, 1);
                    if (Msg_PropEvt != null)
                    {
                        // Links the sub-result to the packet's global index and its start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(Testcheck_PropEvent, Msg_PropEvt.GlobalPktIndex, Msg_PropEvt.dStartTime, Msg_PropEvt.dStopTime);

                        Testcheck_PropEvent.UpdateTestResult(TestResult.PASS);
                        Testcheck_PropEvent.UpdateTestDesc("Tester sent Prop/4 data packet at " + ModuleHelper.FormatTime(Msg_PropEvt.dStartTime, Units.SEC), -1);
                        qITest.AddTest(Testcheck_PropEvent);


                        // The Ext bit check uses the Identification packet of the same
                        // identification phase.
                        QIMsg Msg_Id_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedConfigphase, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(Testcheck_ExtBit, Msg_Id_packet, 1);
                        qITest.AddTest(Testcheck_ExtBit);

                        // A power transfer phase is searched for, starting at the identification
                        // phase index; T_terminate is measured between the Prop/4 packet and an
                        // I_out packet from that phase.
                        QIPhaseControl actualterminatephase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_phase, ExpectedConfigphase.index, 1);
                        if (actualterminatephase != null)
                        {
                            QIMsg Ioutterminatephase = ObjComm.objhelper.GetExpectedPacketfromPhase(actualterminatephase, MsgType.I_out, 1);
                            ObjComm.objhelper.GetT_terminate(Testcheck_Terminatedetection, Ioutterminatephase, Msg_PropEvt);
                            qITest.AddTest(Testcheck_Terminatedetection);
                        }
                        else
                        {
                            // No power transfer phase found from that index, so the T_terminate
                            // sub-result is set to FAIL.
                            Testcheck_Terminatedetection.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                            Testcheck_Terminatedetection.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Testcheck_Terminatedetection);
                        }
                    }
                    else
                    {
                        // With no Prop/4 packet in the phase, only the first sub-result is added,
                        // as MESSAGE_IS_MISSING.
                        Testcheck_PropEvent.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                        Testcheck_PropEvent.UpdateTestDesc("Tester unable to send Prop/4 packet, Verify the setup and rerun", -1);
                        qITest.AddTest(Testcheck_PropEvent);
                    }
                }
                else
                {

                    // Without an identification phase, ValidateIllegalPacketsTermination_CFG
                    // judges termination from the capture using the Prop/4 message length, and
                    // only the Prop/4 sub-result is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Testcheck_PropEvent, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PropEvenType4));
                    qITest.AddTest(Testcheck_PropEvent);
                }
            }
            catch (Exception Ex)
            {
                // Any error ends validation early and goes only to the debug log, tagged with the
                // test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex);
            }

            return bRetVal;
        }
        /// <summary>
        /// To Add status message
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // A single expected element, the tester's Prop/4 packet, with the texts shown once it
            // is seen and while it is not yet seen.
            List<StatusMessageElement> MsgList = new List<StatusMessageElement>();
            StatusMessageElement iID = new StatusMessageElement(MsgType.PropEvenType4, false, 1);
            iID.strReceivedExpData = "Tester sent Prop/4 data packet.";
            iID.strNotreceivedExpData = "Tester yet to send Prop/4 data packet, please adjust the coil!";
            MsgList.Add(iID);
            int PkgCycle = 1;


            StatusMessage StatMsg = new StatusMessage(MsgList, PkgCycle);
            return StatMsg;
        }
        #endregion
    }
}
