/*
 * Runs a power transfer check in which a Proprietary_0x29 packet is sent, then grades the captured
 * messages. ExecuteTestcase starts the service and, when the test is selected, starts the power
 * transfer phase with the bytes EnumDecodeV_1_3 returns for Illegal_PROP_2o. It then cycles the
 * coil through ping and back and waits on the status messages from AddStatusMsgs. The capture is
 * stored in qIvalidationhelpers, which ValidateTest() reads later, so ExecuteTestcase must run
 * first. The overload adds numbered sub-results for the phase, the 0x29 packet, four passes over
 * the RP/CE/PROP sequence and the response to each packet.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_026</summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_026 : iTestCase
    {
        #region Fields
        /// <summary>m_ObjComm</summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>testObj</summary>
        TestCaseDetails testObj = null;
        /// <summary>_qivalidation</summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion Fields

        /// <summary>Setting test case parameters</summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        
        /// <summary>Setting Qi_TestResult Object</summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        
        /// <summary>Setting Qi_Corelation Object List</summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        ///  Constructor
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_026()
        {
            // The helper list starts empty. ExecuteTestcase is the only code here that fills it,
            // and ValidateTest reads only its first entry.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>ExecuteTestcase</summary>
        /// <returns>bool</returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // The service is started and stopped with the same test id. The stop call runs whether
            // or not the test is selected.
            ObjComm.Start_Service(testCase.TestId);
            // When the test is not selected, nothing is captured or stored, and ValidateTest later
            // falls into its FAIL branch for an empty list.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> non13enumbytes = new List<byte>();
                // Replaces the empty list with the bytes for Illegal_PROP_2o. These bytes are
                // handed to StartTestCase_V_1_3 as its last argument.
                non13enumbytes = ObjComm.EnumDecodeV_1_3((AdditionalTestcasesEnum_V_1_3.Illegal_PROP_2o));
                // The start call, the coil restore and the stored helper all receive this same
                // coilType.
                CoilType coilType = (CoilType)6;
                ObjComm.StartTestCase_V_1_3((int)Phase_Type.Power_Transfer_Phase, coilType, SectionID.Main, true, true, non13enumbytes);
                // Changes the coil to COIL_AT_PING, waits through WaitFor(500), then restores
                // coilType. All three steps finish before waitforvalidMsgs begins.
                ObjComm.Pol_UserInteractions(TestAction.CHANGE_IN_COIL, CoilType.COIL_AT_PING, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RESTORE_COIL, coilType, true, true);
                // Waits for the CE_00 and Proprietary_0x29 status elements, using the two-minute
                // delay from QITimingParameters and the current iFWmsupdateCount.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the capture with ComplianceSubtestEnum.NONE. Only the first stored helper
                // is validated, even if more are added.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetVal;
        }

        /// <summary>ValidateTest</summary>
        /// <returns>bool</returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // Manual mode skips all checks and returns false without changing the result object.
            if (!ModuleHelper.IsManualMode)
            {
                
                if(qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-results into TestResultObject. The next line
                    // passes that object's TestResult back to UpdateTestResult.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        /// <summary>ValidateTest</summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns>bool</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ValidateTest = false;
            try
            {
                // Sub-results are numbered 1 to 4. Numbers 3 and 4 are rebuilt in each loop pass,
                // so the instances made here are not added.
                QITestResult testResult1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult testResult2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x29 Packet", 2);
                QITestResult testResult3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult testResult4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x29 Packet", 4);
                // Finds the power transfer phase, passing CE_00. When it is null, only sub-result
                // 1 is added, as FAIL.
                QIPhaseControl pwrTranPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.CE_00);
                #region POWER TRANSFER 
                if(pwrTranPhase!=null)
                {
                    testResult1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testResult1);
                    // Searches the phase for Proprietary_0x29 with 1 as the last argument. When
                    // nothing is found, only sub-result 2 is added, as FAIL, and no sequence
                    // passes run.
                    QIMsg msgPROP = ObjComm.objhelper.GetExpectedPacketfromPhase(pwrTranPhase, MsgType.Proprietary_0x29, 1);
                    if(msgPROP != null)
                    {
                        #region Check for PROP_29 packet
                        testResult2.UpdateTestResult(TestResult.PASS);
                        testResult2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(msgPROP.dStartTime));
                        // Ties the sub-result to the packet's global index and its start and stop
                        // times. The same mapping is applied to each packet located below.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult2, msgPROP.GlobalPktIndex, msgPROP.dStartTime, msgPROP.dStopTime);
                        qITest.AddTest(testResult2);
                        #endregion Check for PROP_29 packet

                        #region Check for RP/0 CE PROP_29
                        // The order checked is RP_xx, CE_00, Proprietary_0x29. A returned list
                        // must hold exactly these 3 messages to be inspected.
                        List<MsgType> propRPsequence = new List<MsgType> { MsgType.RP_xx, MsgType.CE_00, MsgType.Proprietary_0x29 };
                        List<MsgType> missingItems = null;
                        int i = 0;
                        // Checks four occurrences of the sequence, i = 0 to 3; each pass adds its
                        // own sequence result, and a response result when a PROP_29 is found.
                        while (i < 4)
                        {
                            // Passes the pass number i and true with the phase messages and the
                            // sequence. missingItems comes back through the out parameter for this
                            // pass only.
                            List<QIMsg> missingRpProp = ObjComm.objhelper.GetQImsgSequencefromList(pwrTranPhase.qIMsgs, propRPsequence, out missingItems, i, true);
                            testResult3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            testResult4 = null;
                            // A null list makes the null-conditional comparison false, which sends
                            // it to the FAIL branch just like a short list does. For example, a
                            // list of 1 fails because 1 != 3.
                            if (missingRpProp?.Count == propRPsequence.Count)
                            {
                                if (missingRpProp[0].msgType == MsgType.RP_xx)
                                {
                                    // Reads the Control element of the leading RP packet. A
                                    // ParamValue of 0 passes as RP/0, and any other value is
                                    // reported using DecodedVal.
                                    QIMsgElement rp = ObjComm.objhelper.GetQIdecodedElement(missingRpProp[0].iMsgElements, MsgDecodedEnum.Control);
                                    if (rp.ParamValue == 0)
                                    {
                                        testResult3.UpdateTestResult(TestResult.PASS);
                                        testResult3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(missingRpProp.First().dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(testResult3, missingRpProp.First().GlobalPktIndex, missingRpProp.First().dStartTime, missingRpProp.First().dStopTime);
                                    }
                                    else
                                    {
                                        testResult3.UpdateTestResult(TestResult.FAIL);
                                        testResult3.UpdateTestDesc("Tester sent RP/" + rp.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(missingRpProp.First().dStartTime));
                                    }
                                }
                                // Two or more missing items give FAIL. With zero or one missing
                                // item the pass records PASS along with the first message's time
                                // and index.
                                if (missingItems.Count > 1)
                                {
                                    testResult3.UpdateTestResult(TestResult.FAIL);
                                    testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    testResult3.UpdateTestResult(TestResult.PASS);
                                    testResult3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(missingRpProp.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, missingRpProp.First().GlobalPktIndex, missingRpProp.First().dStartTime, missingRpProp.First().dStopTime);
                                }

                                #region PROPresponse
                                //after PROP_29 packet, BSUT response packets
                                QIMsg PROP28 = missingRpProp.Find(x => x.msgType == MsgType.Proprietary_0x29);
                                // PROP28 holds the Proprietary_0x29 packet taken from the found
                                // sequence. Without it, testResult4 remains null and no response
                                // result is added.
                                if (PROP28 != null)
                                {
                                    // Searches the phase messages for the response that comes
                                    // after PROP28, using PROP_x.
                                    QIMsg msgPROP28Response = ObjComm.objhelper.GetQImessageResponse(pwrTranPhase.qIMsgs, PROP28, MsgDecodedEnum.PROP_x);
                                    testResult4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x29 Packet", 4);
                                    if (msgPROP28Response != null)
                                    {
                                        // NAK_ff and ER_01 responses pass, while RP_xx and RP_06
                                        // responses become MANUAL_CHECK. The response type and its
                                        // start time go into the description.
                                        if (msgPROP28Response.msgType == MsgType.NAK_ff || msgPROP28Response.msgType == MsgType.ER_01)
                                            testResult4.UpdateTestResult(TestResult.PASS);
                                        else if (msgPROP28Response.msgType == MsgType.RP_xx || msgPROP28Response.msgType == MsgType.RP_06)
                                            testResult4.UpdateTestResult(TestResult.MANUAL_CHECK);
                                        testResult4.UpdateTestDesc("BSUT generated " + msgPROP28Response.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(msgPROP28Response.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(testResult4, msgPROP28Response.GlobalPktIndex, msgPROP28Response.dStartTime, msgPROP28Response.dStopTime);
                                    }
                                    else
                                    {
                                        // When no response is found the result is FAIL, and the
                                        // description is timed from the 0x29 packet itself.
                                        testResult4.UpdateTestResult(TestResult.FAIL);
                                        testResult4.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(PROP28.dStartTime));
                                    }

                                }
                                #endregion PROPresponse

                            }
                            else
                            {
                                testResult3.UpdateTestResult(TestResult.FAIL);
                                // The count in the text is i + 1 because i starts at 0. A failure
                                // in the first pass (i = 0) reads "for 1 time."
                                testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (i + 1).ToString() + " time.");
                            }
                            // The sequence result is added on every pass, and the response result
                            // only when one was created. Four passes therefore add four to eight
                            // sub-results.
                            qITest.AddTest(testResult3);
                            if (testResult4 != null)
                                qITest.AddTest(testResult4);
                            i += 1;
                        }
                        #endregion Check for RP/0 CE PROP
                    }
                    else
                    {
                        #region FAIL if PROP_29 packet not found
                        testResult2.UpdateTestResult(TestResult.FAIL);
                        testResult2.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(testResult2);
                        #endregion FAIL if PROP_29 packet not found
                    }
                }
                else
                {
                    #region FAIL if power tranfer phase not found
                    testResult1.UpdateTestResult(TestResult.FAIL);
                    testResult1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(testResult1);
                    #endregion FAIL if power tranfer phase not found
                }
                #endregion POWER TRANSFER 
            }
            catch (Exception ex)
            {

                // Exceptions are logged with the test id and not rethrown. Sub-results added
                // before the exception stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG_ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return ValidateTest;
        }

        /// <summary>AddStatusMsgs</summary>
        /// <returns>StatusMessage</returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the status list used by waitforvalidMsgs. It holds a CE_00 element and a
            // Proprietary_0x29 element, with 1 and 2 as their third arguments.
            List<StatusMessageElement> StatusMsgElementsList = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement = new StatusMessageElement(MsgType.CE_00, false, 1, MsgDecodedEnum.PROP_x);
            statusMsgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgElementsList.Add(statusMsgElement);

            // The received and not-received texts on this element describe the 0x29 packet. The
            // not-received text asks the user to adjust the coil.
            StatusMessageElement statusMsgElement1 = new StatusMessageElement(MsgType.Proprietary_0x29, false, 2, MsgDecodedEnum.PROP_x);
            statusMsgElement1.strReceivedExpData = "Tester sent Prop 0x29 data packet.";
            statusMsgElement1.strNotreceivedExpData = "Tester yet to send Prop 0x29, please adjust the coil!";
            StatusMsgElementsList.Add(statusMsgElement1);

            StatusMessage statusObject = new StatusMessage(StatusMsgElementsList);

            return statusObject;
        }
    }



}
