/*
 * Runs and judges a medium-power test case that checks how the base station answers the tester's
 * SRQ/en packets during negotiation. ExecuteTestcase starts the case, waits until a Specific
 * Request is seen as listed by AddStatusMsgs, and stores the capture. ValidateTest reads the first
 * stored capture and finds a calibration phase that holds a Received Power packet, then the
 * negotiation phase before it. For each SpecificRequest whose TxBit decodes to 0 it looks up the
 * response, and it records whether at least two responses were logged.
 */
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both public methods dereference testCase without a null check, so the caller must set it
    /// beforehand.
    /// </summary>
    class TD_8_4_19_TEST_PTX_CPX_POW_S11_SRQ_036 : QITestCases.iTestCase
    {
        #region [ Private Memebers ]
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read at index 0 by ValidateTest; an empty list is reported
        /// as a failed capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region [ Public Memebers ]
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
        #endregion

        #region [ Constructors ]
        /// <summary>
        /// Consructor    
        /// </summary>
        public TD_8_4_19_TEST_PTX_CPX_POW_S11_SRQ_036()
        {
            //Instantiate the Config object and store in client property
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        #endregion

        #region [ Public Functions ]
        /// <summary>
        /// Public Method to execute the test
        /// </summary>
        /// <returns>whether executed successfully or not</returns>
        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase returns C_FALSE, and results go through
            // testCase.TestResultObject.
            bool _bTestCaseSts = C_FALSE;

            // Call the start service before the test begins.
            m_ObjComm.Start_Service(testCase.TestId);

            // No tester packet loop is loaded before the case starts here. An unselected case
            // stores no capture, so ValidateTest later records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Function to handle different test cases on given debug state
                m_ObjComm.StartTestCase_V_1_3((int)TestCaseIDs.TD_8_4_19_TEST_PTX_CPX_POW_S11_SRQ_036,
                                     CoilType.MediumPower_CoilTypeDefinition, SectionID.PowerTransfer, false,
                                     true);

                //Start listening the messages from device under test
                m_ObjComm.Pol_UserInteractions(TestAction.StartListening);

                // Adds a delay of time to make rest of the step to wait
                m_ObjComm.WaitFor(500, null, false, 0, null, false);

                //Periodically check the validity of the captured message
                m_ObjComm.Pol_UserInteractions(TestAction.CheckValidity, CoilType.MediumPower_CoilTypeDefinition);

                // Waits for BSUT to transition to expected phase by checking for validity of the messages.
                m_ObjComm.waitforvalidMsgs(10, 180, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stored whatever waitforvalidMsgs found, because its outcome is not checked.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MediumPower_CoilTypeDefinition));
            }

            // Call the stop service once the test is finished.
            m_ObjComm.Stop_Service(testCase.TestId);

            return _bTestCaseSts;
        }

        /// <summary>
        /// Once received the events from the lower layers via events, the received packets are validated in here
        /// </summary>
        /// <returns>Returns true on success or false in failure</returns>
        public bool ValidateTest()
        {
            bool _bValidateTestSts = C_FALSE;

            // Manual mode leaves the result object untouched and returns C_FALSE.
            if (!IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates the QI data packets and sets the test result.
                    _bValidateTestSts = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    //Update the final Validation results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //Update the final Validation results.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return _bValidateTestSts;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never reassigned, so this overload returns C_FALSE and reports only through qITest.
            bool bTestResult = C_FALSE;
            try
            {

                #region [Start of validation]
                // Q_Phase is result 1. Q1 (result 2) and T1 (result 3) are added only once a
                // negotiation phase is found.
                QITestResult Q_Phase = new QITestResult($"TD_8_4_19 : Verify RP packet", 1);
                QITestResult Q1 = new QITestResult($"TD_8_4_19 : Verify SRQ/en Responses", 2);
                #endregion End of validation

                // Holds the calibration phase matched with ReceivedPower. Its index anchors the
                // search for the negotiation phase below.
                var qIpwrxferphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Calibration, 0, 0, MsgType.ReceivedPower);

                if (qIpwrxferphase != null)
                {
                    Q_Phase.UpdateTestResult(TestResult.PASS);
                    // Reports the start time of the first ReceivedPower packet in that phase.
                    Q_Phase.UpdateTestDesc("Tester sent RP data packet at " + FormatTime(qIpwrxferphase.qIMsgs.Find(x => x.msgType == MsgType.ReceivedPower).dStartTime,Units.MSEC),-1);
                    qITest.AddTest(Q_Phase);

                    // Looks up a negotiation phase before the calibration phase, located from the
                    // calibration phase's index.
                    var qIneg = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qIpwrxferphase.index);

                    if (qIneg != null)
                    {
                        var SRQPkts = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIneg.qIMsgs, MsgType.SpecificRequest);
                        QITestResult T1 = new QITestResult($"TD_8_4_19 : Verify Response patterns of SRQ/en packet", 3);
                        // Tlist collects the requests whose TxBit is 0, and checklist collects
                        // their responses. A response is added only after its request, so Tlist is
                        // non-empty whenever checklist is.
                        List<QIMsg> Tlist = new List<QIMsg>();

                        List<QIMsg> checklist = new List<QIMsg>();

                        for(int i=0;i< SRQPkts.Count;i++)
                        {
                            var TxBit = m_ObjComm.objhelper.GetQIdecodedElement(SRQPkts[i].iMsgElements, MsgDecodedEnum.TxBitVal);
                            // Requests with any other TxBit value are skipped entirely and counted
                            // in neither list.
                            if (TxBit.DecodedVal == 0)
                            {
                                Tlist.Add(SRQPkts[i]);

                                // The response is searched only among the negotiation phase's
                                // messages.
                                var Resp = m_ObjComm.objhelper.GetQImessageResponse(qIneg.qIMsgs, SRQPkts[i], MsgDecodedEnum.MsgType);

                                if (Resp != null)
                                {
                                    checklist.Add(Resp);
                                    T1.UpdateTestDesc("Response observed for SRQ packet at " + FormatTime(SRQPkts[i].dStartTime, Units.MSEC) + " is " + Resp.msgType.ToString(), -1);
                                    // An ACK records PASS and any other response type records
                                    // NOT_EXECUTED. T1 is one shared result, so its result and
                                    // description are updated once per request.
                                    if (Resp?.msgType == MsgType.ACK)
                                        T1.UpdateTestResult(TestResult.PASS);
                                    else
                                        T1.UpdateTestResult(TestResult.NOT_EXECUTED);
                                    Map_TestResult_Index_Timing(T1, Resp.GlobalPktIndex, Resp.dStartTime, Resp.dStopTime);
                                }
                                else
                                {
                                    // A request with no response also records PASS, and T1 is then
                                    // linked to the request's own timing.
                                    T1.UpdateTestResult(TestResult.PASS);
                                    T1.UpdateTestDesc("No response is observed for SRQ/en data packet at " + FormatTime(SRQPkts[i].dStartTime, Units.MSEC),-1);
                                    Map_TestResult_Index_Timing(T1, SRQPkts[i].GlobalPktIndex, SRQPkts[i].dStartTime, SRQPkts[i].dStopTime);
                                }
                            }
                        }
                        qITest.AddTest(T1);

                        // Counts responses of any type, not only ACKs. Example: three TxBit-0
                        // requests with one response give NOT_EXECUTED, while two responses give
                        // PASS.
                        if (checklist.Count < 2) //2 is the max number of repetitions allowed. ACK is valid only if repetition is exceeded.
                            Q1.UpdateTestResult(TestResult.NOT_EXECUTED);
                        else
                            Q1.UpdateTestResult(TestResult.PASS);

                        // Adds GlobalPktIndex and Timings to report
                        if (checklist.Count > 0)
                            Map_TestResult_Index_Timing(Q1, Tlist.First().GlobalPktIndex, Tlist.First().dStartTime, Tlist.First().dStopTime);

                        // The request count and the response count go in as two separate
                        // description updates.
                        Q1.UpdateTestDesc("Tester sent " + Tlist.Count.ToString() + " SRQ/en packets.", -1);
                        Q1.UpdateTestDesc("TPR logged " + checklist.Count.ToString() + " response packets for SRQ/en packets.",-1);
                        qITest.AddTest(Q1);
                    }
                    else
                    {
                        // Q_Phase, already added as PASS, is set to FAIL and added again; T1 and
                        // Q1 are not added.
                        Q_Phase.UpdateTestDesc("BSUT could not able to enter into Negotiation Phase..", -1);
                        Q_Phase.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(Q_Phase);
                    }
                }
                else
                {
                    Q_Phase.UpdateTestDesc("BSUT could not able to enter into Calibration phase with atleast one RP packet..", -1);
                    Q_Phase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(Q_Phase);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining checks, keeps sub-results already added, and is
                // logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bTestResult;
        }
       
        /// <summary>
        /// Waits for a single element: a SpecificRequest matched on its RequestVal decoded field.
        /// The count 1 passed to StatusMessage matches the list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsgElements = new List<StatusMessageElement>();
            StatusMessageElement msgElement;

            msgElement = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.RequestVal);
            msgElement.strReceivedExpData = "Tester sent SRQ/en data packet.";
            msgElement.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            lstMsgElements.Add(msgElement);
            
            return new StatusMessage(lstMsgElements, 1);
        }
        #endregion
    }
}
