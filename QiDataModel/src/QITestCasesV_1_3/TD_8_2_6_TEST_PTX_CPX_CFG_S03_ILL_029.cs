/*
 * Runs one compliance case in which the tester sends the WPID/hi packet produced by
 * EnumDecodeV_1_3 for Illegal_WPID_HI, and the transmitter's response is judged from the capture.
 * ExecuteTestcase sends it through the shared tester link and performs the start, wait and stop
 * actions. It then waits using the status message from AddStatusMsgs and stores the capture.
 * ValidateTest finds the identification phase and then a configuration phase holding WPID/hi. It
 * compares that packet's manufacturer code and CRC with fixed values, checks the Ext bit of the
 * Identification packet, and measures T_terminate to an I_out packet of a power transfer phase.
 * Validation needs a prior ExecuteTestcase run.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case is to test if PTx is able to detect the WPID/hi packet.
    /// All the data received by PTX will be in the format of reciveddata {84,0, 52,-3,23,87,0}
    /// index 0 is Messagecode
    /// index 2 is Length
    /// index 3 is Data to be sentdata
    /// Started on (10-10-2018)
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_029 : iTestCase
    {
        #region Public Variables

        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; all sending,
        /// waiting and capturing goes through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Left null by the constructor; it must be assigned through testCase before execution or
        /// validation, since both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;


        /// <summary>
        /// One capture is appended per selected run, and ValidateTest reads only the entry at index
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
        /// Constructor of TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_029 class
        /// </summary>
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_029()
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
            // An unselected case sends and captures nothing, so, with no earlier capture,
            // validation in automatic mode reports MESSAGE_IS_MISSING.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> EncodedData = new List<byte>();
                // The whole frame for the WPID/hi case comes from EnumDecodeV_1_3, so no payload
                // is built here.
                EncodedData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_HI);
                                
                // Starts the case at the 15 W power level on the primary coil with this frame as
                // the data to send; the other arguments are fixed for the case.
                ObjComm.StartTestCase_V_1_3((int)CommonPowerLevel.dcDselPower15W, CoilType.dcPrimaryCoil, SectionID.TPSSectionID, false, true,
                                      EncodedData, false, -1, true, 0, false);
                // The start action, a wait of 500 and the stop action run in this order before
                // capturing.
                ObjComm.Pol_UserInteractions(TestAction.Ystart, CoilType.dcPrimaryCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Ystop, CoilType.dcPrimaryCoil);
                // Waits for the expected messages using the one-minute delay, the firmware update
                // count and the WPID/hi status message from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,
                                             AddStatusMsgs());
                // The messages from Getupdatedmsgs become the capture read by validation, tagged
                // with no compliance subtest and the primary coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.dcPrimaryCoil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false; the outcome is recorded in TestResultObject and its sub-results.
            return bRetVal;
        }

        /// <summary>
        /// To Validate Execute test case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // Manual mode skips judging entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, into the case's own TestResultObject.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the sub-results are added, the object's current TestResult is passed
                    // back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // An empty capture list gives MESSAGE_IS_MISSING with a hint to check the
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
                // Three numbered sub-results; only those that the capture lets the code reach are
                // added to qITest, and the return value stays false on every path.
                QITestResult Test_WPID = new QITestResult("TD_8_2_6 : Verify WPID/hi packet", 1);
                QITestResult Testcheck_ExtBit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Testcheck_Terminatedetection = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                #region To retrieve start time of WPID packet

                // The identification phase, looked up from the start of the capture, supplies both
                // the start index for the configuration phase search and the Identification packet
                // for the Ext bit check.
                QIPhaseControl ExpectedConfigphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_phase, 0, 1);
                if (ExpectedConfigphase != null)
                {
                    // WPID/hi is searched in the configuration phase starting at the
                    // identification phase index; if none is found, the else branch judges
                    // termination.
                    QIPhaseControl ExpectedWPIDphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Config_phase, ExpectedConfigphase.index, 1, MsgType.WirelessPowerIDPacketMSB);
                    if (ExpectedWPIDphase != null)
                    {
                        // Msg_PropEvt holds the WPID/hi packet here, and it is also the start
                        // point for the T_terminate measurement.
                        QIMsg Msg_PropEvt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedWPIDphase, MsgType.WirelessPowerIDPacketMSB, 1);
                        if (Msg_PropEvt != null)
                        {
                            // Links the WPID sub-result to the packet's global index and its start
                            // and stop times.
                            ModuleHelper.Map_TestResult_Index_Timing(Test_WPID, Msg_PropEvt.GlobalPktIndex, Msg_PropEvt.dStartTime, Msg_PropEvt.dStopTime);
                            #region for wpid verification
                            // The manufacturer code and the CRC are both read from the decoded
                            // elements of that WPID/hi packet.
                            QIMsgElement QiEnumerator_1 = ObjComm.objhelper.GetQIdecodedElement(Msg_PropEvt.iMsgElements, MsgDecodedEnum.Power_Transmitter_Manufacturer_Code);
                            QIMsgElement QiEnumerator_2 = ObjComm.objhelper.GetQIdecodedElement(Msg_PropEvt.iMsgElements, MsgDecodedEnum.CRC);
                            // Both values must equal the fixed expected values for PASS, and any
                            // mismatch gives MESSAGE_IS_MISSING; in both branches the observed
                            // code, start time and CRC are written to the description.
                            if (QiEnumerator_1.ParamValue == 0X238EA1 && QiEnumerator_2.ParamValue == 0X53C6)
                            {
                                Test_WPID.UpdateTestResult(TestResult.PASS);
                                Test_WPID.UpdateTestDesc("Tester sent WPID data packet is " + QiEnumerator_1.ParamValue + " at " + ModuleHelper.FormatTime(Msg_PropEvt.dStartTime, Units.SEC), -1);
                                Test_WPID.UpdateTestDesc("Tester sent WPID packet with CRC value " + QiEnumerator_2.ParamValue, -1);
                                qITest.AddTest(Test_WPID);
                            }
                            else
                            {
                                Test_WPID.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                                Test_WPID.UpdateTestDesc("Tester sent WPID data packet is " + QiEnumerator_1.ParamValue + " at " + ModuleHelper.FormatTime(Msg_PropEvt.dStartTime, Units.SEC), -1);
                                Test_WPID.UpdateTestDesc("Tester sent WPID packet With CRC value " + QiEnumerator_2.ParamValue, -1);
                                qITest.AddTest(Test_WPID);
                            }
                            #endregion
                            // The Identification packet is taken from the identification phase,
                            // not from the WPID phase.
                            QIMsg Msg_Id_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedConfigphase, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(Testcheck_ExtBit, Msg_Id_packet, 1);
                            qITest.AddTest(Testcheck_ExtBit);

                            // The power transfer phase search starts at the WPID phase index;
                            // T_terminate is measured between the WPID/hi packet and an I_out
                            // packet of the phase found.
                            QIPhaseControl actualterminatephase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_phase, ExpectedWPIDphase.index, 1);
                            if (actualterminatephase != null)
                            {
                                QIMsg Ioutterminatephase = ObjComm.objhelper.GetExpectedPacketfromPhase(actualterminatephase, MsgType.I_out, 1);
                                ObjComm.objhelper.GetT_terminate(Testcheck_Terminatedetection, Ioutterminatephase, Msg_PropEvt);
                                qITest.AddTest(Testcheck_Terminatedetection);
                            }
                            else
                            {
                                // No power transfer phase found from the WPID phase index, so
                                // T_terminate is set to FAIL.
                                Testcheck_Terminatedetection.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                                Testcheck_Terminatedetection.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(Testcheck_Terminatedetection);
                            }
                        }
                        else
                        {

                            // A phase was found but the WPID/hi packet was not taken from it, so
                            // only the WPID sub-result is added, as MESSAGE_IS_MISSING.
                            Test_WPID.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                            Test_WPID.UpdateTestDesc("Tester unable to send WPID/hi packet, Verify the setup and rerun", -1);
                            qITest.AddTest(Test_WPID);
                        }
                    }
                    else
                    {
                        // Uses the WPID/hi message length from EnumHelper, and only the WPID
                        // sub-result is added.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Test_WPID, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketMSB));
                        qITest.AddTest(Test_WPID);
                    }
                }
                else
                {
                    // Without an identification phase, neither the configuration phase nor
                    // termination is examined.
                    Test_WPID.UpdateTestResult(TestResult.MESSAGE_IS_MISSING);
                    Test_WPID.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(Test_WPID);
                }
                #endregion
            }
            catch (Exception Ex)
            {
                // Any error stops validation and is only written to the debug log with the test
                // id.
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
            // A single expected element, the tester's WPID/hi packet, with the texts shown once it
            // is seen and while it is not yet seen.
            StatusMessageElement iID = new StatusMessageElement(MsgType.WirelessPowerIDPacketMSB, false, 1);
            iID.strReceivedExpData = "Tester sent WPID/hi data packet.";
            iID.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            MsgList.Add(iID);
            int PkgCycle = 1;


            StatusMessage StatMsg = new StatusMessage(MsgList, PkgCycle);
            return StatMsg;
        }
        #endregion
    }
}
