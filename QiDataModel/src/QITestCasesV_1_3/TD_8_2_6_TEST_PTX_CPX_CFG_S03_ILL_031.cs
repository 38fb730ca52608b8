/*
 * Runs one compliance case in which the tester sends an ADT/5e packet and the transmitter's
 * reaction is judged from the capture. ExecuteTestcase builds the frame from the ADT/5e type byte
 * plus a payload from UpdatePayload. It performs the start, wait and stop actions, waits using the
 * status message from AddStatusMsgs, and stores the capture. ValidateTest finds the identification
 * phase and then a configuration phase holding ADT/5e, and fills three sub-results: the ADT/5e
 * packet, the Ext bit of the Identification packet, and T_terminate up to an I_out packet of a
 * power transfer phase. ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case is to test if PTx is able to detect the ADT/5e packet sent in the configuration phase.
    /// All the data received by PTX will be in the format of reciveddata {84,0, 52,-3,23,87,0}
    /// index 0 is Messagecode
    /// index 2 is Length
    /// index 3 is Data to be sentdata
    /// Started on (10-10-2018)
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_031 : iTestCase
    {
        #region Public Variables

        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; all tester commands
        /// and captures go through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Left null by the constructor; it must be assigned through testCase before
        /// ExecuteTestcase or ValidateTest, since both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;


        /// <summary>
        /// One capture is appended per selected run, and only index 0 is validated.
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
        /// Constructor of TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_031 class
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_031()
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
            // The service is opened with the test id first and closed at the end, whether or not
            // the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected case sends and captures nothing, so, with an empty list, automatic
            // validation reports MESSAGE_IS_MISSING.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The helper supplies the ADT/5e payload for that type byte, and the frame puts
                // the same type byte first, followed by the payload.
                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADTEvenType5);
                List<byte> EncodedData = new List<byte>() { (byte)MsgType.ADTEvenType5 };
                EncodedData.AddRange(payload);
                // Starts the case at the 15 W power level on the primary coil with this frame as
                // the data to send; the other arguments are fixed.
                ObjComm.StartTestCase_V_1_3((int)CommonPowerLevel.dcDselPower15W, CoilType.dcPrimaryCoil, SectionID.TPSSectionID, false, true,
                                    EncodedData, false, -1, true, 0, false);
                // The start action, a wait of 500 and the stop action run in this order before
                // capturing.
                ObjComm.Pol_UserInteractions(TestAction.Ystart, CoilType.dcPrimaryCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Ystop, CoilType.dcPrimaryCoil);
                // Waits for the expected messages using the one-minute delay, the firmware update
                // count and the ADT/5e status message from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,
                  AddStatusMsgs());
                // The messages from Getupdatedmsgs become the capture read by validation, tagged
                // with no compliance subtest and the primary coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.dcPrimaryCoil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; the outcome is held in TestResultObject and its sub-results.
            return bRetVal;
        }

        /// <summary>
        /// To Validate Execute test case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // Manual mode skips judging and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, into the case's own TestResultObject.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the sub-results are added, the current TestResult is passed back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // With no capture, MESSAGE_IS_MISSING is set with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Adds to qITest as many of the three numbered sub-results as the capture allows. The
        /// sub-results added before an exception stay in qITest, and the return value stays false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {                
                QITestResult Testcheck_ADTEvent = new QITestResult("TD_8_2_6 : Verify ADT/5e packet", 1);
                QITestResult Testcheck_ExtBit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Testcheck_Terminatedetection = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);


                // The identification phase, found from the start of the capture, gives the start
                // index for the ADT/5e configuration phase search and the Identification packet
                // for the Ext bit check.
                QIPhaseControl ExpectedConfigphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_phase, 0, 1);
                if (ExpectedConfigphase != null)
                {
                    // A configuration phase containing ADT/5e is searched for, starting at the
                    // identification phase index.
                    QIPhaseControl ExpectedADTphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Config_phase, ExpectedConfigphase.index, 1, MsgType.ADTEvenType5);
                    if (ExpectedADTphase != null)
                    {
                        // Finding the ADT/5e packet is enough for PASS; its contents are not
                        // checked.
                        QIMsg Msg_ADTEvt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedADTphase, MsgType.ADTEvenType5, 1);
                        if (Msg_ADTEvt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(Testcheck_ADTEvent, Msg_ADTEvt.GlobalPktIndex, Msg_ADTEvt.dStartTime, Msg_ADTEvt.dStopTime);

                            Testcheck_ADTEvent.UpdateTestResult(TestResult.PASS);
                            Testcheck_ADTEvent.UpdateTestDesc("Tester sent ADT/5e data packet at " + ModuleHelper.FormatTime(Msg_ADTEvt.dStartTime, Units.SEC), -1);
                            qITest.AddTest(Testcheck_ADTEvent);


                            // The Identification packet comes from the identification phase, not
                            // from the ADT phase.
                            QIMsg Msg_Id_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedConfigphase, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(Testcheck_ExtBit, Msg_Id_packet, 1);
                            qITest.AddTest(Testcheck_ExtBit);

                            // The power transfer phase search starts at the ADT phase index, and
                            // T_terminate is measured from the ADT/5e packet to an I_out packet of
                            // that phase.
                            QIPhaseControl actualterminatephase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_phase, ExpectedADTphase.index, 1);
                            if (actualterminatephase != null)
                            {
                                QIMsg Ioutterminatephase = ObjComm.objhelper.GetExpectedPacketfromPhase(actualterminatephase, MsgType.I_out, 1);
                                ObjComm.objhelper.GetT_terminate(Testcheck_Terminatedetection, Ioutterminatephase, Msg_ADTEvt);
                                qITest.AddTest(Testcheck_Terminatedetection);
                            }
                            else
                            {
                                // No power transfer phase from that index, so T_terminate is set
                                // to FAIL.
                                Testcheck_Terminatedetection.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                Testcheck_Terminatedetection.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(Testcheck_Terminatedetection);
                            }
                        }
                        else
                        {
                            // The phase was found but no ADT/5e packet was taken from it, so only
                            // the first sub-result is added, as MESSAGE_IS_MISSING.
                            Testcheck_ADTEvent.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                            Testcheck_ADTEvent.UpdateTestDesc("Tester unable to send ADT/5e packet, Verify the setup and rerun", -1);
                            qITest.AddTest(Testcheck_ADTEvent);
                        }
                    }
                    else
                    {

                        // With no configuration phase holding ADT/5e, termination is judged from
                        // the capture using the ADT/5e message length, and only the first
                        // sub-result is added.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Testcheck_ADTEvent, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADTEvenType5));
                        qITest.AddTest(Testcheck_ADTEvent);
                    }
                }
                else
                {
                    // Without an identification phase, neither the configuration phase nor
                    // termination is examined.
                    Testcheck_ADTEvent.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    Testcheck_ADTEvent.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(Testcheck_ADTEvent);
                }
            }
            catch (Exception Ex)
            {
                // Any error ends validation and is only written to the debug log with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + Ex);
            }

            return bRetVal;
        }
        /// <summary>
        /// To Add status message
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> MsgList = new List<StatusMessageElement>();
            // A single expected element, the tester's ADT/5e packet, with texts shown once it is
            // seen and while it is not yet seen.
            StatusMessageElement iID = new StatusMessageElement(MsgType.ADTEvenType5, false, 1);
            iID.strReceivedExpData = "Tester sent ADT/5e data packet.";
            iID.strNotreceivedExpData = "Tester yet to send ADT/5e data packet, please adjust the coil!";
            MsgList.Add(iID);
            int PkgCycle = 1;


            StatusMessage StatMsg = new StatusMessage(MsgList, PkgCycle);
            return StatMsg;
        }
        #endregion
    }
}
