/*
 * Runs one compliance case in which the tester sends the WPID/lo packet produced by
 * EnumDecodeV_1_3 for Illegal_WPID_LO, and the transmitter's response is judged from the capture.
 * ExecuteTestcase sends it through the shared tester link and performs the start, wait and stop
 * actions. It then waits using the status message from AddStatusMsgs and stores the capture.
 * ValidateTest finds the identification phase and then a configuration phase holding WPID/lo. It
 * compares the packet's manufacturer code and CRC with the same fixed values as the WPID/hi case,
 * checks the Ext bit of the Identification packet, and measures T_terminate to an I_out packet of
 * a power transfer phase. ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case is to test if PTx is able to detect the WPID/lo packet.
    /// All the data received by PTX will be in the format of reciveddata {84,0, 52,-3,23,87,0}
    /// index 0 is Messagecode
    /// index 2 is Length
    /// index 3 is Data to be sentdata
    /// Started on (10-10-2018)
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_030 : iTestCase
    {
        #region Public Variables

        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every tester
        /// command and capture goes through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Left null by the constructor; it must be assigned through testCase before execution or
        /// validation, since both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;


        /// <summary>
        /// One capture is appended per selected run, and validation reads only the entry at index
        /// 0.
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
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_030 class
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_030()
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
            // The service is opened with the test id first and closed at the end, selected or not.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected case sends and captures nothing, so, with an empty list, automatic
            // validation reports MESSAGE_IS_MISSING.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> EncodedData = new List<byte>();
                // The complete frame for the WPID/lo case comes from EnumDecodeV_1_3, so no
                // payload is built here.
                EncodedData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_LO);

                // Starts the case at the 15 W power level on the primary coil with this frame as
                // the data to send; the other arguments are fixed.
                ObjComm.StartTestCase_V_1_3((int)CommonPowerLevel.dcDselPower15W, CoilType.dcPrimaryCoil, SectionID.TPSSectionID, false, true,
                                      EncodedData, false, -1, true, 0, false);
                // The start action, a wait of 500 and the stop action run in this order before the
                // capture is taken.
                ObjComm.Pol_UserInteractions(TestAction.Ystart, CoilType.dcPrimaryCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Ystop, CoilType.dcPrimaryCoil);
                // Waits for the expected messages using the one-minute delay, the firmware update
                // count and the WPID/lo status message from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,
                                             AddStatusMsgs());
                // The messages from Getupdatedmsgs become the capture that validation reads,
                // tagged with no compliance subtest and the primary coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.dcPrimaryCoil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; the result lives in TestResultObject and its sub-results.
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
                    // After the sub-results are added, the current TestResult is passed back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // With no capture at all, MESSAGE_IS_MISSING is set with a hint to check the
                    // setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// To Validate Test
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {                
                // Three numbered sub-results are created up front; only those the capture lets the
                // code reach are added, and the return value stays false on every path.
                QITestResult Test = new QITestResult("TD_8_2_6 : Verify WPID/lo packet", 1);
                QITestResult Testcheck_ExtBit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Testcheck_Terminatedetection = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                #region To retrieve start time of WPID packet

                // The identification phase is found from the start of the capture; its index
                // starts the configuration phase search and its Identification packet feeds the
                // Ext bit check.
                QIPhaseControl ExpectedConfigphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_phase, 0, 1);
                if (ExpectedConfigphase != null)
                {
                    // WPID/lo is looked for in the configuration phase, starting at the
                    // identification phase index.
                    QIPhaseControl ExpectedWPIDphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Config_phase, ExpectedConfigphase.index, 1, MsgType.WirelessPowerIDPacketLSB);
                    if (ExpectedWPIDphase != null)
                    {
                        // Msg_PropEvt holds the WPID/lo packet here and is the start point for
                        // T_terminate.
                        QIMsg Msg_PropEvt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedWPIDphase, MsgType.WirelessPowerIDPacketLSB, 1);
                        if (Msg_PropEvt != null)
                        {
                            // Links the sub-result to the packet's global index and its start and
                            // stop times.
                            ModuleHelper.Map_TestResult_Index_Timing(Test, Msg_PropEvt.GlobalPktIndex, Msg_PropEvt.dStartTime, Msg_PropEvt.dStopTime);
                            #region for wpid verification
                            // The manufacturer code and the CRC are read from the decoded elements
                            // of the WPID/lo packet.
                            QIMsgElement QiEnumerator_1 = ObjComm.objhelper.GetQIdecodedElement(Msg_PropEvt.iMsgElements, MsgDecodedEnum.Power_Transmitter_Manufacturer_Code);
                            QIMsgElement QiEnumerator_2 = ObjComm.objhelper.GetQIdecodedElement(Msg_PropEvt.iMsgElements, MsgDecodedEnum.CRC);
                            // PASS needs both values to equal the fixed expected values, the same
                            // ones the WPID/hi case uses; otherwise MESSAGE_IS_MISSING is set.
                            // Either way the observed values are written to the description.
                            if (QiEnumerator_1.ParamValue == 0X238EA1 && QiEnumerator_2.ParamValue == 0X53C6)
                            {
                                Test.UpdateTestResult(TestResult.PASS);
                                Test.UpdateTestDesc("Tester sent WPID data packet is " + QiEnumerator_1.ParamValue + " at " + ModuleHelper.FormatTime(Msg_PropEvt.dStartTime, Units.SEC), -1);
                                Test.UpdateTestDesc("Tester sent WPID packet With CRC value " + QiEnumerator_2.ParamValue, -1);
                                qITest.AddTest(Test);
                            }
                            else
                            {
                                Test.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                                Test.UpdateTestDesc("Tester sent WPID data packet is " + QiEnumerator_1.ParamValue + " at " + ModuleHelper.FormatTime(Msg_PropEvt.dStartTime, Units.SEC), -1);
                                Test.UpdateTestDesc("Tester sent WPID packet With CRC value " + QiEnumerator_2.ParamValue, -1);
                                qITest.AddTest(Test);
                            }
                            #endregion
                            // The Identification packet comes from the identification phase, not
                            // from the WPID phase.
                            QIMsg Msg_Id_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedConfigphase, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(Testcheck_ExtBit, Msg_Id_packet, 1);
                            qITest.AddTest(Testcheck_ExtBit);

                            // The power transfer phase search starts at the WPID phase index, and
                            // T_terminate is measured from the WPID/lo packet to an I_out packet
                            // of the phase found.
                            QIPhaseControl actualterminatephase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_phase, ExpectedWPIDphase.index, 1);
                            if (actualterminatephase != null)
                            {
                                QIMsg Ioutterminatephase = ObjComm.objhelper.GetExpectedPacketfromPhase(actualterminatephase, MsgType.I_out, 1);
                                ObjComm.objhelper.GetT_terminate(Testcheck_Terminatedetection, Ioutterminatephase, Msg_PropEvt);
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

                            // The phase was found but no WPID/lo packet was taken from it, so only
                            // the first sub-result is added, as MESSAGE_IS_MISSING.
                            Test.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                            Test.UpdateTestDesc("Tester unable to send WPID/lo packet, Verify the setup and rerun", -1);
                            qITest.AddTest(Test);
                        }
                    }
                    else
                    {
                        // When no configuration phase holds WPID/lo, termination is judged from
                        // the captured packets using the WPID/lo length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Test, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketLSB));
                        qITest.AddTest(Test);
                    }
                }
                else
                {
                    // Without an identification phase, no configuration phase or termination check
                    // is attempted.
                    Test.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    Test.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(Test);
                }
                #endregion
            }
            catch (Exception Ex)
            {
                // Errors stop validation and go only to the debug log with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + Ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// To Add Status Messages
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> MsgList = new List<StatusMessageElement>();
            // A single expected element, the tester's WPID/lo packet, with texts for when it is
            // seen and when it is not yet seen.
            StatusMessageElement iID = new StatusMessageElement(MsgType.WirelessPowerIDPacketLSB, false, 1);
            iID.strReceivedExpData = "Tester sent WPID/lo data packet.";
            iID.strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!";
            MsgList.Add(iID);
            int PkgCycle = 1;


            StatusMessage StatMsg = new StatusMessage(MsgList, PkgCycle);
            return StatMsg;
        }
        #endregion
    }
}
