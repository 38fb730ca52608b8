/*
 * Runs one tester session that sends a GRQ packet carrying the extra byte 0x00, then checks the
 * captured messages for that packet and for the reply to it. ExecuteTestcase starts the service
 * and, only when the test is selected, builds the packet bytes, starts the test case, has the user
 * remove and replace the coil, and waits for the status condition from AddStatusMsgs. It then
 * stores the capture as one QIvalidationhelper. ValidateTest must run after that: it reads the
 * first stored helper and adds up to two sub-results to the test's result object. Both steps use
 * the one communication object fetched in the constructor.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, because both read TestId,
    /// TestResultObject or TestCaseEnum through it.
    /// </summary>
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001 : iTestCase
    {
        #region Properties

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

        /// <summary>
        /// The constructor replaces this with the object from GetTesterCommCfgObject(false), so the
        /// null here only lasts until construction ends.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run of ExecuteTestcase adds one entry, but ValidateTest only ever reads
        /// the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of GRQ data request
        /// </summary>
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            //to store the validation helper, gets the required messages from the devicce
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// To execute the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            /// 1. Initial procedure
            /// 2. Start test
            /// 3. Put Tester in the well-defined free-space
            /// 4. Run the Driver 
            /// 5. Get new Active Tx
            /// 6. Acquire QI Packets
            /// 7. Stop Test
            /// 8. Data analysis:Validate the Test
            /// 9. Clean up procedure

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            // When the test is not selected, nothing is sent and no helper is stored, so a later
            // ValidateTest outside manual mode reports UserDefined with the capture message.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> ADQIPkt = new List<byte>();

                // The empty list created above is replaced by the bytes EnumDecodeV_1_3 returns
                // for GRQ, and 0x00 is appended to that returned list.
                ADQIPkt = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);

                ADQIPkt.Add(0x00);

                // The byte list has to be complete before this call, because this is where it is
                // passed on, together with 30, STANDARD and Section_9.
                ObjComm.StartTestCase_V_1_3(30, CoilType.STANDARD, SectionID.Section_9, false, true, ADQIPkt);

                /// Do the comple POL
                ObjComm.Pol_UserInteractions(TestAction.Remove_right, CoilType.A5);

                // Pause between the two user steps. The coil is first removed as A5 and then put
                // back as STANDARD, and the steps must run in that order.
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Replace_right, CoilType.STANDARD);

                // Blocks until the Shared element built by AddStatusMsgs is seen or the two-minute
                // delay runs out. The messages are read only after this returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is tagged with subtest NONE and coil STANDARD. This is the helper
                // that ValidateTest later takes from index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.STANDARD));
            }
            // Runs whether or not the test was selected, so it is always paired with the
            // Start_Service call above.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return result;
        }

        /// <summary>
        /// To validate the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is validated and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overload has already added its sub-results to TestResultObject. Its
                    // overall TestResult is then passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UserDefined);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }

        /// <summary>
        /// Validates the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_001 testcase
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // test2 (order 1) covers the GRQ packet itself and test1 (order 2) covers the
                // response to it. test1 is added only when a matching packet is found.
                QITestResult test2 = new QITestResult("TD_8_3_30 : Verify GRQ/null packet", 1);
                QITestResult test1 = new QITestResult("TD_8_3_30 : Verify Response of GRQ/null packet", 2);
                #region AD -Phase

                QIMsg GrqMsg = null;/////to get GRQ/null packet

                // Scans the Shared messages in capture order. It keeps the first one whose
                // DI_Additional_Type decodes to 0x00 and whose preceding strict APT_LPT_REQ
                // decodes to 2. For example, a Shared 0x00 message preceded by an APT_LPT_REQ that
                // decodes to 5 is skipped.
                List<QIMsg> qi_GRQMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Shared);

                foreach (QIMsg GRQMsgs in qi_GRQMsgs)
                {
                    var AdditionalType = ObjComm.objhelper.GetQIdecodedElement(GRQMsgs.iMsgElements, MsgDecodedEnum.DI_Additional_Type);

                    if (AdditionalType.DecodedVal == 0x00)
                    {
                        // Looks backwards from this message's iMsgInd for a Strict APT_LPT_REQ. A
                        // null result, or a message of another type, skips this candidate.
                        QIMsg APT = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.APT_LPT_REQ, MsgCategory.Strict, 0, GRQMsgs.iMsgInd);

                        if (APT != null && APT.msgType == MsgType.APT_LPT_REQ)
                        {
                            var power_Target = ObjComm.objhelper.GetQIdecodedElement(APT.iMsgElements, MsgDecodedEnum.DI_Additional_Type);

                            if (power_Target != null && power_Target.DecodedVal == 2)
                            {
                                GrqMsg = GRQMsgs;

                                // Stopping here keeps the earliest match, so later GRQ packets in
                                // the capture have no effect.
                                break;
                            }
                        }
                    }
                }
                ////////////checking the GRQ is Next immediate to SRQ/rep(SRQ+5) or not

                if (GrqMsg != null)
                {
                    // Finding the packet is enough for PASS. The lookup below only chooses which
                    // description text to add and does not change the result.
                    test2.UpdateTestResult(TestResult.PASS);
                    test2.UpdateTestDesc("Tester sent GRQ/null data packet at " + ModuleHelper.FormatTime(GrqMsg.dStartTime));

                    // The same backward lookup used in the search loop. Here it only selects the
                    // adjacency description.
                    QIMsg pre_APT = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.APT_LPT_REQ, MsgCategory.Strict, 0, GrqMsg.iMsgInd);

                    if (pre_APT.msgType == MsgType.APT_LPT_REQ)
                        test2.UpdateTestDesc("GRQ/null data packet is sent next immediate to SRQ/rpr packet");
                    else
                        test2.UpdateTestDesc("GRQ/null data packet is not sent next immediate to SRQ/rpr packet");


                    // Ties this sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(test2, GrqMsg.GlobalPktIndex, GrqMsg.dStartTime, GrqMsg.dStopTime);

                    qITest.AddTest(test2);

                    if (GrqMsg != null)
                    {
                        // Looks up the reply to GrqMsg in the full capture, using its Status
                        // element.
                        QIMsg qR_SRQrsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GrqMsg, MsgDecodedEnum.Status);

                        if (qR_SRQrsp != null)
                        {
                            // Only ACK_First_INT256 passes and any other reply type fails. A
                            // missing reply goes to the UserDefined branch below instead.
                            if (qR_SRQrsp.msgType == MsgType.ACK_First_INT256)
                                test1.UpdateTestResult(TestResult.PASS);
                            else
                                test1.UpdateTestResult(TestResult.FAIL);

                            test1.UpdateTestDesc("Response for GRQ/null packet is " + qR_SRQrsp.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(test1, qR_SRQrsp.GlobalPktIndex, qR_SRQrsp.dStartTime, qR_SRQrsp.dStopTime);
                        }
                        else
                        {
                            test1.UpdateTestResult(TestResult.UserDefined);
                            test1.UpdateTestDesc("No response was generated for GRQ/null packet");
                        }
                    }
                    else
                    {
                        test1.UpdateTestDesc("Tester unable to send GRQ/null packet ,Verify the setup and rerun");
                        test1.UpdateTestResult(TestResult.UserDefined);
                    }
                    qITest.AddTest(test1);
                }
                else
                {
                    // With no matching packet, only test2 is added, and it is marked UserDefined
                    // rather than FAIL.
                    test2.UpdateTestDesc("Tester unable to send GRQ/null data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    test2.UpdateTestResult(TestResult.UserDefined);
                    qITest.AddTest(test2);
                }
            }
            #endregion
            catch (Exception ex)
            {
                // Any exception is written to the debug log and not rethrown. Sub-results added to
                // qITest before the exception stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// To add the status message
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messageElements = new List<StatusMessageElement>();

            // Builds the wait condition for ExecuteTestcase: one element for a Shared message
            // keyed on Status. The two texts give the status for the received and not-yet-received
            // cases.
            StatusMessageElement GRQ_1 = new StatusMessageElement(MsgType.Shared, false, 1, MsgDecodedEnum.Status);

            GRQ_1.strReceivedExpData = "Tester sent GRQ/null data packet.";

            GRQ_1.strNotreceivedExpData = "Tester yet to send GRQ/null data packet, please adjust the coil!";

            messageElements.Add(GRQ_1);

            return new StatusMessage(messageElements, 1);
        }

        #endregion
    }

}
