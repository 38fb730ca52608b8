/*
 * Runs one tester session that sends a GRQ packet carrying the extra byte 0x30 and then judges the
 * packet and its reply from the captured messages. ExecuteTestcase starts the service and, when
 * the test is selected, appends the byte to the GRQ bytes, starts the test case, has the user
 * remove and replace the coil, and waits for the status condition from AddStatusMsgs. It then
 * stores the capture as one QIvalidationhelper. ValidateTest has to come afterwards: it takes the
 * first stored helper and records up to two sub-results on the test's result object. The
 * communication object fetched in the constructor is shared by every step.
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
    /// Both ExecuteTestcase and ValidateTest read testCase, so it must be assigned before either
    /// one is called.
    /// </summary>
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002 : iTestCase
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
        /// Overwritten in the constructor by GetTesterCommCfgObject(false), so this null does not
        /// survive construction.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one helper per selected run of ExecuteTestcase. ValidateTest only looks at the
        /// first one.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of GRQ data request
        /// </summary>
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            //to store the validation helper, gets the required messages from the devicce
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// To execute the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002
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

            // If the test is not selected, no helper is stored, and ValidateTest outside manual
            // mode then reports the capture as incomplete.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> ADQIPkt = new List<byte>();

                // The list from the line above is discarded in favour of the bytes EnumDecodeV_1_3
                // returns for GRQ. The byte 0x30 is appended to those bytes.
                ADQIPkt = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);

                ADQIPkt.Add((byte)0x30);

                // The byte list is handed over here with 30, STANDARD and Section_9, so it must
                // already hold the appended byte.
                ObjComm.StartTestCase_V_1_3(30, CoilType.STANDARD, SectionID.Section_9, false, true, ADQIPkt);

                /// Do the comple POL
                ObjComm.Pol_UserInteractions(TestAction.Remove_right, CoilType.A5);

                // A 500 pause separates removing the coil as A5 from putting it back as STANDARD.
                // The two steps must stay in this order.
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Replace_right, CoilType.STANDARD);

                // Waits until a Shared message with a Status element arrives, or the two-minute
                // delay runs out. Reading the capture only after this wait gives the full message
                // list.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // This helper, tagged NONE and STANDARD, is the one ValidateTest reads from index
                // 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.STANDARD));
            }
            // Called on both paths so that every Start_Service above is matched.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return result;
        }

        /// <summary>
        /// To validate the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            // Manual mode skips all validation and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Sub-results come from the overload. The object's own TestResult is then
                    // passed back to UpdateTestResult.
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
        /// Validates the TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_002 testcase
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // test (order 1) reports the GRQ packet and test1 (order 2) its reply. When no
                // packet is found, only test is added.
                QITestResult test = new QITestResult("TD_8_3_30 : Verify GRQ/id packet", 1);
                QITestResult test1 = new QITestResult("TD_8_3_30 : Verify Response of GRQ/id packet", 2);
                #region AD -Phase

                QIMsg GrqMsg = null;/////to get GRQ/id packet

                // Walks the Shared messages in capture order. A candidate must decode
                // DI_Additional_Type to 0x30 and have a preceding strict APT_LPT_REQ that decodes
                // to 2. For example, a Shared message that decodes to 0x00 is skipped before the
                // backward lookup is made.
                List<QIMsg> qi_GRQmsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Shared);

                foreach (QIMsg GRQmsgs in qi_GRQmsgs)
                {
                    var AdditionalType = ObjComm.objhelper.GetQIdecodedElement(GRQmsgs.iMsgElements, MsgDecodedEnum.DI_Additional_Type);

                    // The null check makes a Shared message without a DI_Additional_Type element
                    // drop out instead of being read.
                    if (AdditionalType != null && AdditionalType.DecodedVal == 0x30)
                    {
                        // Despite its name, nextQI is found by searching backwards from this
                        // candidate's iMsgInd for a Strict APT_LPT_REQ.
                        QIMsg nextQI = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.APT_LPT_REQ, MsgCategory.Strict, 0, GRQmsgs.iMsgInd);

                        if (nextQI != null && nextQI.msgType == MsgType.APT_LPT_REQ)
                        {
                            var power_Target = ObjComm.objhelper.GetQIdecodedElement(nextQI.iMsgElements, MsgDecodedEnum.DI_Additional_Type);

                            if (power_Target != null && power_Target.DecodedVal == 2)
                            {
                                GrqMsg = GRQmsgs;

                                // The first qualifying packet wins, and the rest of the capture is
                                // ignored.
                                break;
                            }
                        }
                    }
                }
                ////////////checking the GRQ is Next immediate to SRQ/rep(SRQ+5) or not

                if (GrqMsg != null)
                {
                    // PASS depends only on finding the packet. The lookup below only changes which
                    // description is written.
                    test.UpdateTestResult(TestResult.PASS);
                    test.UpdateTestDesc("Tester sent GRQ/id data packet at " + ModuleHelper.FormatTime(GrqMsg.dStartTime));

                    // Repeats the backward search from the loop to choose the adjacency
                    // description.
                    QIMsg preDemandRstMsg1 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.APT_LPT_REQ, MsgCategory.Strict, 0, GrqMsg.iMsgInd);
                    if (preDemandRstMsg1.msgType == MsgType.APT_LPT_REQ)
                        test.UpdateTestDesc("GRQ/id data packet is sent next immediate to SRQ/rpr packet");
                    else
                        test.UpdateTestDesc("GRQ/id data packet is not sent next immediate to SRQ/rpr packet");


                    // Links this sub-result to the packet's global index and its start and stop
                    // times.
                    ModuleHelper.Map_TestResult_Index_Timing(test, GrqMsg.GlobalPktIndex, GrqMsg.dStartTime, GrqMsg.dStopTime);

                    qITest.AddTest(test);

                    if (GrqMsg != null)
                    {
                        // Finds the reply to GrqMsg in the full capture through the Status
                        // element.
                        QIMsg qR_SRQrsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GrqMsg, MsgDecodedEnum.Status);

                        if (qR_SRQrsp != null)
                        {
                            // Only ACK_Second_INT256 counts as PASS, and any other reply type is
                            // FAIL. No reply at all is treated as UserDefined.
                            if (qR_SRQrsp.msgType == MsgType.ACK_Second_INT256)
                                test1.UpdateTestResult(TestResult.PASS);
                            else
                                test1.UpdateTestResult(TestResult.FAIL);

                            test1.UpdateTestDesc("Response for GRQ/id packet is " + qR_SRQrsp.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(test1, qR_SRQrsp.GlobalPktIndex, qR_SRQrsp.dStartTime, qR_SRQrsp.dStopTime);
                        }
                        else
                        {
                            test1.UpdateTestResult(TestResult.UserDefined);
                            test1.UpdateTestDesc("No response was generated for GRQ/id packet");
                        }
                    }
                    else
                    {
                        test1.UpdateTestDesc("Tester unable to send GRQ/id packet ,Verify the setup and rerun");
                        test1.UpdateTestResult(TestResult.UserDefined);
                    }
                    qITest.AddTest(test1);
                }
                else
                {
                    // A missing packet is reported as UserDefined, not FAIL, and the reply check
                    // is never added.
                    test.UpdateTestDesc("Tester unable to send GRQ/id data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    test.UpdateTestResult(TestResult.UserDefined);
                    qITest.AddTest(test);
                }
            }
            #endregion
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Whatever was added to qITest before the
                // exception remains.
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

            // The single wait element: a Shared message keyed on Status, with texts for the
            // received and not-yet-received states.
            StatusMessageElement GRQ_1 = new StatusMessageElement(MsgType.Shared, false, 1, MsgDecodedEnum.Status);

            GRQ_1.strReceivedExpData = "Tester sent GRQ/ID data packet.";

            GRQ_1.strNotreceivedExpData = "Tester yet to send GRQ/ID data packet, please adjust the coil!";

            messageElements.Add(GRQ_1);

            return new StatusMessage(messageElements, 1);
        }

        #endregion
    }

}
