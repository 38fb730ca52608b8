/*
 * Runs one Qi test step against the BSUT and grades it. ExecuteTestcase picks one random reserved
 * packet type and has the tester loop it with random payload. It then drives a remove-and-place of
 * the PRMRY_COIL_DUT coil and stores the captured message log in qIvalidationhelpers. The chosen
 * type is kept in randomReservedPacket for AddStatusMsgs, so it must be chosen before the status
 * list is built. ValidateTest later grades the first capture into up to three numbered
 * sub-results: the Control Error packet, the count of reserved packets, and when the first
 * reserved packet starts relative to the Control Error packet.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;


namespace QiDataModel.QITestCasesV_1_3
{

    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both dereference it
    /// without a null check.
    /// </summary>
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_018 : iTestCase
    {
        #region Data Members
        // Test case object
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplies TestId for service start and stop, and the TestResultObject whose m_IsSelected
        /// gates execution and which receives the graded sub-results.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, but validation reads only index 0,
        /// so repeated runs without clearing keep grading the first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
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
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        #region Constructor
        /// <summary>
        /// Starting with an empty capture list means ValidateTest before any run records FAIL
        /// outside manual mode instead of throwing.
        /// </summary>
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_018()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods
        // Method to execute test
        
        List<MsgType> randomReservedPacket = new List<MsgType>();
        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the test is selected; only
        /// a selected test sends packets and captures messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Stored in the field because AddStatusMsgs, called below, reads its first
                // element, and First() throws if the list is empty.
                randomReservedPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // Builds one packet from the chosen type and fills its payload from UpdatePayload
                // for that same type; preamble count 0 and both random-payload flags are then set.
                QiPacket objrandom = new QiPacket(5, 0, (byte)randomReservedPacket.First(), (byte)0, false, false);
                objrandom.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReservedPacket.First()));
                objrandom.PreambleCount = 0;
                objrandom.enableRandomPayload = true;
                objrandom.enableRandomReservedPayload = true;
                List<QiPacket> lstsendpak = new List<QiPacket>();
                lstsendpak.Add(objrandom);

                // The previous test case is cleared before the single-packet list is handed to
                // LoopPacketwithTimer with FOD_ENABLED.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.FOD_ENABLED, lstsendpak);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PRMRY_COIL_DUT);
                // The remove, 500 wait and place steps run in that order, after
                // StartTestCase_V_1_3 and before messages are awaited.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.PRMRY_COIL_DUT);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PRMRY_COIL_DUT);
                // Blocks in waitforvalidMsgs with the two-entry status list; the captured messages
                // are then wrapped with ComplianceSubtestEnum.NONE and the coil type for grading.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRMRY_COIL_DUT));

            }
            // Runs for unselected tests too, matching the Start_Service call above.
            ObjComm.Stop_Service(testCase.TestId);

            return bStatus;
        }

        //Method to Validate the test
        public bool ValidateTest()
        {

            bool bStatus = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's own current TestResult back to UpdateTestResult
                    // after the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list, as after an unselected or never-run test, is recorded
                    // as FAIL with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc($"Could not capture complete messages, verify setup and re-run", -1);
                }
            }


            return bStatus;
        }

        /// <summary>
        /// Grades one capture into sub-results numbered 1 to 3 and adds to qITest only those the
        /// checks reach.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;
            QITestResult externalCondPacketResult1 = new QITestResult(string.Format("TD_8_4_6 : Verify Reserved Packet"), 1);
            QITestResult externalCondPacketResult2 = new QITestResult(string.Format("TD_8_4_6 : Verify Control Error Packet"), 2);
            QITestResult externalCondpacketresult3 = new QITestResult($"TD_8_4_6 : Measure timing of Reserved packet ", 3);


            // Exceptions are logged with the test id and swallowed; because AddTest comes last in
            // each branch, an exception midway leaves qITest without this call's sub-results.
            try
            {
                //mandtory packet
                QIPhaseControl qiphasectrl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, (MsgType)0xFF33);


                // A null phase means no Power_Transfer_Phase capture was found; only sub-result 2
                // is then added, as FAIL.
                if (qiphasectrl != null)
                {
                    // Matching on the MsgType name containing "Reserved" counts every reserved
                    // type, not only the one chosen in ExecuteTestcase.
                    var reservedMsgs = qiphasectrl.qIMsgs.FindAll(x => x.msgType.ToString().Contains("Reserved"));
                    var lstexpectedpkts = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphasectrl, MsgType.ControlError);
                    // Without a Control Error packet only sub-result 2 is added, as FAIL, and
                    // sub-results 1 and 3 are dropped.
                    if (lstexpectedpkts != null)
                    {

                        // Ties sub-result 2 to the Control Error packet's index, using its start
                        // time as both start and end.
                        ModuleHelper.Map_TestResult_Index_Timing(externalCondPacketResult2, lstexpectedpkts.GlobalPktIndex, lstexpectedpkts.dStartTime, lstexpectedpkts.dStartTime);
                        externalCondPacketResult2.UpdateTestResult(TestResult.PASS);


                        // Sub-result 1 needs at least 5 reserved packets; with 4 or fewer it gets
                        // default(TestResult), the enum's zero value, and the count goes into its
                        // description either way.
                        if (reservedMsgs.Count >= 5)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(externalCondPacketResult1, reservedMsgs.First().GlobalPktIndex, reservedMsgs.First().dStartTime, reservedMsgs.First().dStartTime);
                            externalCondPacketResult1.UpdateTestResult(TestResult.PASS);

                        }
                        else
                        {
                            externalCondPacketResult1.UpdateTestResult(default(TestResult));

                        }

                        externalCondPacketResult1.UpdateTestDesc($"Tester sent {reservedMsgs.Count.ToString()} Reserved packets");

                        if (reservedMsgs.Count > 0)
                        {
                            // The first reserved packet must start strictly between the Control
                            // Error start plus 2 and plus 8, in dStartTime's units; a Control
                            // Error at 100 gives the open window 102 to 108, so 105 passes while
                            // 102 or 108 fails.
                            if (reservedMsgs.First().dStartTime < lstexpectedpkts.dStartTime + 8 && reservedMsgs.First().dStartTime > lstexpectedpkts.dStartTime + 2)
                            {
                                externalCondpacketresult3.UpdateTestResult(TestResult.PASS);

                            }
                            else
                            {
                                externalCondpacketresult3.UpdateTestResult(TestResult.FAIL);

                            }
                            externalCondpacketresult3.UpdateTestDesc($"Tester sent Reserved packet at {ModuleHelper.FormatTime(reservedMsgs.First().dStartTime, Units.MILLISECOND)} " + $"Limits[ " + $"{ ModuleHelper.FormatTime(lstexpectedpkts.dStartTime + 2, Units.MILLISECOND)}" + $"~{ ModuleHelper.FormatTime(lstexpectedpkts.dStartTime + 8, Units.MILLISECOND)} ]");

                            // Consecutive-packet timing is checked on sub-result 3 after the
                            // window check, over all reserved packets.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(externalCondpacketresult3, reservedMsgs);

                        }
                        else
                        {
                            // With no reserved packets sub-result 3 fails directly, skipping the
                            // window and consecutive checks.
                            externalCondpacketresult3.UpdateTestResult(TestResult.FAIL);
                            externalCondpacketresult3.UpdateTestDesc($"Tester failed to send Reserved Packet .");

                        }
                        // All three are added, in order 1, 2, 3, only on the path where the
                        // Control Error packet was found.
                        qITest.AddTest(externalCondPacketResult1);
                        qITest.AddTest(externalCondPacketResult2);
                        qITest.AddTest(externalCondpacketresult3);

                    }


                    else
                    {
                        externalCondPacketResult2.UpdateTestResult(TestResult.FAIL);
                        externalCondPacketResult2.UpdateTestDesc($"Tester failed to send Control error Packet .");
                        qITest.AddTest(externalCondPacketResult2);
                    }
                }
                else
                {
                    externalCondPacketResult2.UpdateTestDesc($"BSUT could not enter into Power transfer phase with 5 Random Reserved Packets packets.");
                    externalCondPacketResult2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(externalCondPacketResult2);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, $"{testCase.TestId} --> ValidateTest()" + ex);
            }

            return bStatus;
        }
        /// <summary>
        /// Builds the two-entry list waitforvalidMsgs watches: Control Error first, then the chosen
        /// reserved type, each with texts for received and not yet received; it must run after
        /// randomReservedPacket is filled, since First() throws on an empty list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Status messages
            List<StatusMessageElement> statusmsglist = new List<StatusMessageElement>();
            StatusMessageElement comm_established = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ANY);
            comm_established.strReceivedExpData = "Tester establishes Communication with BSUT.";
            comm_established.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            statusmsglist.Add(comm_established);

            StatusMessageElement receiveMSGPing = new StatusMessageElement(randomReservedPacket.First(), false, 2, MsgDecodedEnum.ANY);
            receiveMSGPing.strReceivedExpData = String.Format("Tester sent {0} data packet.", randomReservedPacket.First());
            receiveMSGPing.strNotreceivedExpData = String.Format("Tester yet to send {0} data packet, please adjust the coil!", randomReservedPacket.First());

            statusmsglist.Add(receiveMSGPing);
            return new StatusMessage(statusmsglist, 2);
        }
        #endregion
    }
}
