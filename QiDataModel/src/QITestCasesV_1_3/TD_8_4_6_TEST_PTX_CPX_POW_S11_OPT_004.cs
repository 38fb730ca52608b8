/*
 * Drives a tester to loop one Proprietary 0x28 packet at the BSUT during the power-transfer
 * section, captures the traffic, and grades it into three sub-results. ExecuteTestcase must run
 * first. It starts the service, loads the looping vector and starts the section. It then guides
 * the operator to place and remove the validation coil, waits for the messages described by
 * AddStatusMsgs, and stores the capture as a QIvalidationhelper. ValidateTest then reads that
 * stored capture to check the Control Error packet and the count, timing and header of the 0x28
 * packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Verify valid Proprietary/2e packet is accepted during power transfer phase
    /// </summary>
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_004 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry for each selected run, and ValidateTest reads only the
        /// first entry. If the list is empty, validation reports FAIL with a setup hint.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_004()
        {
            // Both members are set here, so the other methods can use ObjComm and the helper list
            // at once. The caller must still assign testCase first, because both public methods
            // read testCase.TestId and TestResultObject.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool result = false;
            // Start_Service and the Stop_Service call at the end run whether or not the test is
            // selected. An unselected test therefore still starts and stops the service but stores
            // no capture.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            // When the test is not selected, nothing is added to qIvalidationhelpers. A later
            // ValidateTest outside manual mode then takes the empty-list branch and marks the test
            // FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Proprietary/2e(0x28) Packet Vectors
                List<QiPacket> vectors = new List<QiPacket>();
                // 0x28 must match UpdatePayload, the MsgType.Proprietary_0x28 lookups and the header check
                // below.
                QiPacket vector1 = new QiPacket(5.000, 0, 0x28, 0, false, false);
                vector1.payload = new List<byte>();
                vector1.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x28));
                vector1.PreambleCount = 0;
                vector1.enableRandomPayload = true;
                vectors.Add(vector1);

                ObjComm.objTester.ClearPrevTestCase();

                //Set the packet vector
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.LoopingNonSync, vectors);

                // The tester is cleared and given the looping vector before the power-transfer
                // section starts. This puts the 0x28 packet in place when the section begins.
                ObjComm.StartTestCase_V_1_3(6, CoilType.WPC_Coil, SectionID.PowerTransfer
                    , false, false, null, false, -1
                    , true, 0, false, false, -1);
                //ask user to connect a valid load.
                ObjComm.Pol_UserInteractions(TestAction.ConnectValidationCoil, CoilType.WPC_Coil, true, true);

                ObjComm.WaitFor(500);

                // The coil is placed, a 500 wait runs, and then the coil is removed. Only after
                // that does waitforvalidMsgs wait for the Control Error and 0x28 messages listed
                // by AddStatusMsgs.
                ObjComm.Pol_UserInteractions(TestAction.RemoveValidationCoil, CoilType.WPC_Coil, true, true);
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Using the captured messages from Airflux,  initialize the QIvalidation helper
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            // The return value stays false here. The pass or fail outcome is decided later by
            // ValidateTest from the stored capture.
            return result;
        }

        /// <summary>
        /// This will start validating the messages
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;

            // In manual mode no result or description is written, and the method returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is graded, even if repeated runs appended
                    // more. The sub-results go into TestResultObject, whose TestResult is then
                    // passed back to UpdateTestResult.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return result;
        }

        /// <summary>
        /// Validation logic
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            // All three sub-results are built up front, but which ones reach qITest depends on how
            // far the checks get. All three are added once a Control Error packet is found;
            // otherwise only testResult2 is added.
            QITestResult testResult1 = new QITestResult("TD_8_4_6 : Verify Proprietary/2e Packet", 1);
            QITestResult testResult2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);
            QITestResult testResult3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            try
            {
                // Finds the power-transfer phase in the capture that is tied to Proprietary_0x28.
                // A null result takes the outer else branch and is reported under testResult2.
                QIPhaseControl Phase_3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase
                   , 0x00, 0, MsgType.Proprietary_0x28);
                if (Phase_3 != null)
                {
                    // Despite its name, this holds the first Control Error packet in the phase.
                    // Its dStartTime is the reference point for the 0x28 timing window below.
                    QIMsg Phase3_PropPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase_3, MsgType.ControlError, 1);
                    if (Phase3_PropPacket != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testResult2, Phase3_PropPacket.GlobalPktIndex, Phase3_PropPacket.dStartTime, Phase3_PropPacket.dStartTime);
                        testResult2.UpdateTestResult(TestResult.PASS);

                        List<QIMsg> similarpackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Phase_3.qIMsgs, MsgType.Proprietary_0x28);
                        // The packet count sets testResult1 first. For example, 4 packets give
                        // NORESULT, while 5 or more give PASS, with the index and time mapped to
                        // the first of them. The header check further down can overwrite this
                        // result.
                        if (similarpackets.Count >= 5)
                        {
                            testResult1.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(testResult1, similarpackets.First().GlobalPktIndex, similarpackets.First().dStartTime, similarpackets.First().dStartTime);
                        }
                        else testResult1.UpdateTestResult(TestResult.NORESULT);

                        testResult1.UpdateTestDesc("Tester sent " + similarpackets.Count + " PROP packets");
                        //Check first Prop packet timing
                        //Proprietary packet timing t_2pw[2(min),8(max)] - this will verify based on spec timing

                        QIMsg propPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase_3, MsgType.Proprietary_0x28, 1);
                        if (propPacket != null)
                        {
                            // Both ends of the window are exclusive. With the Control Error
                            // starting at 100, a 0x28 packet at 105 passes, but one at 102 or at
                            // 108 fails. The limits printed below use the same +2 and +8 offsets.
                            if (propPacket.dStartTime < Phase3_PropPacket.dStartTime + 8
                                && propPacket.dStartTime > Phase3_PropPacket.dStartTime + 2)
                                testResult3.UpdateTestResult(TestResult.PASS);
                            else
                                testResult3.UpdateTestResult(TestResult.FAIL);

                            testResult3.UpdateTestDesc("Tester sent Proprietary/2e packet at "
                                + ModuleHelper.FormatTime(propPacket.dStartTime, Units.MS) + " Limits[ "
                                + ModuleHelper.FormatTime(Phase3_PropPacket.dStartTime + 2, Units.MS) + "~"
                                + ModuleHelper.FormatTime(Phase3_PropPacket.dStartTime + 8, Units.MS) + " ]");

                            // Every 0x28 message in the phase, not only the first, is passed to
                            // the spacing check. That check also receives testResult3 after the
                            // window check has already set it.
                            List<QIMsg> listProp = Phase_3.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0x28);

                            //Validation for time between packets - 5 Sec wait after 2nd packet.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(testResult3, listProp, 5000, 3000);

                            //Packet Content validation
                            QIMsgElement msgContent = ObjComm.objhelper.GetQIdecodedElement(propPacket.iMsgElements, MsgDecodedEnum.MSG_HEADER);
                            // The header of the first 0x28 packet decides the final testResult1. A
                            // match gives PASS even with fewer than 5 packets, and a mismatch
                            // gives FAIL, replacing the count-based outcome and its description.
                            if (msgContent.ParamValue == 0x28)
                            {
                                testResult1.UpdateTestResult(TestResult.PASS);
                                testResult1.UpdateTestDesc("Tester sent " + propPacket.msgType.ToString()
                                    + " at " + ModuleHelper.FormatTime(propPacket.dStartTime, Units.MS));
                            }
                            else
                            {
                                testResult1.UpdateTestResult(TestResult.FAIL);
                                testResult1.UpdateTestDesc("Tester unable to send Prop 0x28 data packet");
                            }
                        }
                        else
                        {
                            // With no 0x28 packet in the phase, testResult3 fails and testResult1
                            // keeps the outcome from the count check.
                            testResult3.UpdateTestResult(TestResult.FAIL);
                            testResult3.UpdateTestDesc("Tester failed to send Proprietary Packet .");
                        }

                        //Add all the results from the test
                        qITest.AddTest(testResult1);
                        qITest.AddTest(testResult2);
                        qITest.AddTest(testResult3);
                    }
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.FAIL);
                        testResult2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(testResult2);
                    }
                }
                else
                {
                    // This branch runs when no power-transfer phase matching Proprietary_0x28 was
                    // found. Only testResult2 is recorded for it.
                    testResult2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Proprietary Packet .");
                    testResult2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testResult2);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed. Sub-results already
                // added to qITest stay there, and the rest are dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return result;
        }

        /// <summary>
        /// To add the Status message for progressview.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the expectation list that ExecuteTestcase hands to waitforvalidMsgs: a
            // Control Error element first, then a Proprietary_0x28 element. Each carries the
            // operator text for received and not-yet-received.
            List<StatusMessageElement> listofStatus = new List<StatusMessageElement>();

            StatusMessageElement Elem2 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ERRORCODE);
            Elem2.strReceivedExpData = "Tester establishes Communication with BSUT.";
            Elem2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listofStatus.Add(Elem2);

            // This MsgType has to agree with the 0x28 header byte in the vector. Otherwise the
            // wait would look for a packet the tester never sends.
            StatusMessageElement Elem3 = new StatusMessageElement(MsgType.Proprietary_0x28, false, 2, MsgDecodedEnum.ERRORCODE);
            Elem3.strReceivedExpData = "Tester sent Proprietary/2e data packet.";
            Elem3.strNotreceivedExpData = "Tester yet to send Proprietary/2e data packet, please adjust the coil!";
            listofStatus.Add(Elem3);

            StatusMessage objStatus = new StatusMessage(listofStatus, 2);
            return objStatus;
        }

    }
}
