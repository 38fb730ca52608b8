/*
 * Runs and judges a medium-power test case that checks the mode field of the tester's Received
 * Power (RP) packets in the power transfer phase, and how the base station responds to them.
 * ExecuteTestcase waits up to the configured two-minute delay for a Control Error and an RP packet
 * in mode AfterCalIdentandConfig, then stores the capture. ValidateTest reads the first capture,
 * describes every RP packet's mode and collects those in mode AfterCalIdentandConfig. It then adds
 * one numbered sub-result per collected packet, judging the response that follows it.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both public methods dereference testCase without a null check, so the caller must set it
    /// first.
    /// </summary>
    class TD_8_4_25_TEST_PTX_CPX_POW_S13_CAL_001 : QITestCases.iTestCase
    {
        #region [ Private Memebers ]
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends the capture here and ValidateTest reads index 0; an empty list
        /// is reported as a failed capture.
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
        public TD_8_4_25_TEST_PTX_CPX_POW_S13_CAL_001()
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
            // Never reassigned, so the method returns C_FALSE, and results travel through
            // testCase.TestResultObject.
            bool _bTestCaseSts = C_FALSE;

            // Call the start service before the test begins.
            m_ObjComm.Start_Service(testCase.TestId);

            // When the case is not selected, only the start and stop services run and nothing is
            // stored.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Function to handle different test cases on given debug state
                m_ObjComm.StartTestCase_V_1_3((int)TestCaseIDs.TD_8_4_25_TEST_PTX_CPX_POW_S13_CAL_001,
                    CoilType.MediumPower_CoilTypeDefinition, SectionID.PowerTransfer, true, true);

                //Start listening the messages from device under test
                m_ObjComm.Pol_UserInteractions(TestAction.StartListening);

                // Adds a delay of time to make rest of the step to wait
                m_ObjComm.WaitFor(500, null, false, 0, null, false);

                //Periodically check the validity of the captured message
                m_ObjComm.Pol_UserInteractions(TestAction.CheckValidity, CoilType.MediumPower_CoilTypeDefinition);

                // Waits for BSUT to transition to expected phase by checking for validity of the messages.
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stored whatever waitforvalidMsgs found, because its outcome is not checked;
                // ValidateTest makes the decision.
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

            // Manual mode writes nothing and returns C_FALSE.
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

        /// <summary>
        /// Returns C_FALSE on every path, and results are added to qITest as sub-results.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bTestResult = C_FALSE;

            try
            {
                #region [Start of validation]
                QITestResult Q_Phase = new QITestResult($"TD_8_4_25 : Verify Power Transfer Phase", 1);
                QITestResult Q_SRP0 = new QITestResult($"TD_8_4_25 : Verify RP/0 packets", 2);
                // Starts null and is replaced with a fresh result for each collected RP/0 packet
                // in the loop below.
                QITestResult Q_Response = null;
                #endregion End of validation

                // Null means no power transfer phase matched with ReceivedPower, and only the
                // failed phase result is recorded.
                var qIpwrxferphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ReceivedPower);

                if(qIpwrxferphase != null)
                {
                    Q_Phase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(Q_Phase);

                    List<QIMsg> Qilist = new List<QIMsg>();

                    // Takes every RP packet in the phase whatever its mode; the mode is filtered
                    // in the loop.
                    var FoundRP = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIpwrxferphase.qIMsgs, MsgType.ReceivedPower);

                    foreach (var item in FoundRP)
                    {
                        var RPval = m_ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.ModeVal);
                        // The decoded value is compared as a double against the enum cast to
                        // double. Only packets in mode AfterCalIdentandConfig are collected,
                        // though every packet still gets a description line.
                        if (RPval.DecodedVal == (double)ModeFieldValues.AfterCalIdentandConfig) { Qilist.Add(item); }
                        // A packet in mode AfterNegotiation or ReCalAfterPowerTransfer sets FAIL,
                        // and the count check below then updates the same result again.
                        if (RPval.DecodedVal == (double)ModeFieldValues.AfterNegotiation || RPval.DecodedVal == (double)ModeFieldValues.ReCalAfterPowerTransfer ) 
                            Q_SRP0.UpdateTestResult(TestResult.FAIL);
                        Q_SRP0.UpdateTestDesc("Tester sent RP packet with mode " + RPval.DecodedVal.ToString() + " at " + FormatTime(item.dStartTime, Units.MSEC), -1);
                    }

                    // Example: six collected packets give NOT_EXECUTED, while five, or none at
                    // all, give PASS.
                    if (Qilist.Count > 5) // Since we can have 5 - 8 RP/0 packets we need to accomodate.
                        Q_SRP0.UpdateTestResult(TestResult.NOT_EXECUTED);
                    else
                        Q_SRP0.UpdateTestResult(TestResult.PASS);

                    // The report span runs from the first collected packet's start to the last
                    // one's stop, and it is skipped when nothing was collected.
                    if (Qilist.Count > 0)
                        Map_TestResult_Index_Timing(Q_SRP0, Qilist.First().GlobalPktIndex, Qilist.First().dStartTime, Qilist.Last().dStopTime);

                    Q_SRP0.UpdateTestDesc("Tester sent " + Qilist.Count.ToString() + " RP/0 packets", -1);

                    qITest.AddTest(Q_SRP0);

                    QIMsg result = null;
                    // Numbers the response sub-results from 1. Three collected packets give names
                    // ending "- 1", "- 2" and "- 3", all with id 3.
                    int index = 1;

                    foreach (var item in Qilist )
                    {
                    
                        // The response is searched among the power transfer phase's messages only.
                        result = m_ObjComm.objhelper.GetQImessageResponse(qIpwrxferphase.qIMsgs, item, MsgDecodedEnum.MsgType);
                        Q_Response = new QITestResult($"TD_8_4_25 : Verify responses of RP/0 packets - {index++}", 3);
                        if (result != null)
                        {
                            // An ACK, EPP_ATN, NAK or ND response records NOT_EXECUTED, and any
                            // other response type records PASS.
                            if ( result?.msgType == MsgType.ACK || result?.msgType == MsgType.EPP_ATN ||
                                 result?.msgType == MsgType.NAK || result?.msgType == MsgType.ND )
                                Q_Response.UpdateTestResult(TestResult.NOT_EXECUTED);
                            else
                                Q_Response.UpdateTestResult(TestResult.PASS);

                            Q_Response.UpdateTestDesc("Response received for RP/0 packet at " + FormatTime(item.dStartTime, Units.MSEC) + " is " + result.msgType.ToString(), -1);
                            Map_TestResult_Index_Timing(Q_Response, result.GlobalPktIndex, result.dStartTime, result.dStopTime);
                        }
                        else
                        {
                            // No response counts as PASS, and no timing is mapped because there is
                            // no response packet to link.
                            Q_Response.UpdateTestResult(TestResult.PASS);
                            Q_Response.UpdateTestDesc("No response received for RP/0 packet at " + FormatTime(item.dStartTime, Units.MSEC), -1);
                        }
                        qITest.AddTest(Q_Response);
                    }
                    
                }
                else
                {
                    // No RP/0 checks run in this branch, so the report holds only the failed phase
                    // result.
                    Q_Phase.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase..", -1);
                    Q_Phase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(Q_Phase);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the checks, keeps sub-results already added, and is logged
                // with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return bTestResult;
        }

        /// <summary>
        /// Waits first for a Control Error, then for an RP packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsgElements = new List<StatusMessageElement>();
            StatusMessageElement msgElement;

            msgElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgType);
            msgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstMsgElements.Add(msgElement);

            // This element is also keyed on ModeVal with the value AfterCalIdentandConfig, so only
            // an RP packet in that mode satisfies it. The 2 passed below matches the two elements.
            msgElement = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.ModeVal, (int)ModeFieldValues.AfterCalIdentandConfig);
            msgElement.strReceivedExpData = "Tester sent RP/0 data packet.";
            msgElement.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            lstMsgElements.Add(msgElement);

            return new StatusMessage(lstMsgElements, 2);
        }
        #endregion
    }
}
