/*
 * Runs one tester scenario and grades the captured log. The configuration payload is 0x28 followed
 * by the bytes UpdatePayload(0x28) returns. ExecuteTestcase opens the tester service, configures
 * the tester, prompts the operator, waits for a PROP_s9 message and stores the captured messages
 * in qIvalidationhelpers. ValidateTest grades the first stored capture: it picks the first PROP_s9
 * message that a CFG_S precedes, then grades that packet's response, where c_DRV passes.
 * ExecuteTestcase must run first; otherwise the case is marked INVALID for lack of captured
 * messages.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, because both read it
    /// without a null check.
    /// </summary>
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_030 : iTestCase
    {
        #region Properties
        /// <summary>
        /// Supplies TestId for the service calls and logs, m_IsSelected for the run decision, and
        /// the TestResultObject that receives the grading.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Set by the constructor from GetTesterCommCfgObject(false); every tester call and packet
        /// lookup goes through this object.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Every selected run appends a capture here, and grading looks only at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Private Members
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Members
        /// <summary>
        /// The helper list starts empty and not null, so the Count check in ValidateTest works
        /// before any run.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_030()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// The capture steps run only when the case is selected, between the Start_Service and
        /// Stop_Service calls. The return value stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false; ;

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {

                // The payload begins with 0x28, and UpdatePayload(0x28) supplies the bytes that
                // follow it.
                List<byte> PayloadCfg = new List<byte> { 0x28 };
                PayloadCfg.AddRange(ObjComm.objhelper.UpdatePayload(0x28));

                // Configuration has to come before the operator prompts so the tester uses this
                // payload once the DUT is in place.
                ObjComm.StartTestCase_V_1_3(09, CoilType.GIFW_A11, SectionID.VII8_3_9, false, true, PayloadCfg);

                // The operator places the DUT, then after WaitFor(500) adjusts the coil; the coil
                // types passed are A11 and GIFW_A11.
                ObjComm.Pol_UserInteractions(TestAction.PLACE_DUT, CoilType.A11, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.GIFW_A11, true, true);
                // Waits for the PROP_s9 condition from AddStatusMsgs or until the one-minute delay
                // ends, then stores what was captured whether or not the packet came.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper
                                        (ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE
                                        , CoilType.GIFW_A11));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bRet;

        }

        /// <summary>
        /// Manual mode skips grading and returns false. Otherwise the first capture is graded, or
        /// the case becomes INVALID when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // After grading adds its sub-results, the case result is written back through
                    // UpdateTestResult.
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;

        }

        /// <summary>
        /// Adds sub-results to qITest; exceptions are logged and swallowed, so partial results can
        /// remain and false is returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            try
            {
                QITestResult QITest_Req_Rsp1 = new QITestResult("TD_8_3_9 : Verify Proprietary/2e packet", 1);
                QITestResult QITest_Req_Rsp2 = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/2e packet", 2);
                QIMsg PropPkt = null;
                // Scans the PROP_s9 messages in log order and keeps the first one for which the
                // CFG_S/POWER_CONTROL lookup back from its index returns a CFG_S. For example, if
                // PROP_s9 messages sit at indexes 5 and 30 and only the one at 30 has a CFG_S
                // before it, PropPkt is the message at 30.
                List<QIMsg> LstPropPkt = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.PROP_s9);
                foreach (QIMsg PktObj in LstPropPkt)
                {
                    var QIPropPkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, PktObj.iMsgInd);
                    if (QIPropPkt != null && QIPropPkt.msgType == MsgType.CFG_S)
                    {
                        PropPkt = PktObj;
                        break;
                    }
                }

                // Finding the packet alone sets sub-result 1 to PASS; no payload field is decoded
                // here.
                if (PropPkt != null)//tester sent proprietary packet
                {
                    QITest_Req_Rsp1.UpdateTestResult(TestResult.PASS);
                    QITest_Req_Rsp1.UpdateTestDesc("Tester sent Proprietary/2e data packet at " + ModuleHelper.FormatTime(PropPkt.dStartTime, Units.MILLISEC_HHMMSSFFF));
                    // Repeats the loop's CFG_S lookup to add a description of whether the packet
                    // comes directly after CFG_S.
                    var QIPropPktPkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, PropPkt.iMsgInd);
                    if (QIPropPktPkt.msgType == MsgType.CFG_S)//Tester Sent proprietary packet right after cfg/S
                        QITest_Req_Rsp1.UpdateTestDesc("Proprietary/2e data packet is sent next immediate to CFG/ep packet");
                    else
                        QITest_Req_Rsp1.UpdateTestDesc("Proprietary/2e data packet is not sent next immediate to CFG/ep packet");

                    // Links sub-result 1 to the packet's global index and timing.
                    ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp1, PropPkt.GlobalPktIndex, PropPkt.dStartTime, PropPkt.dStopTime);
                    qITest.AddTest(QITest_Req_Rsp1);
                    //set info
                    if (PropPkt != null)
                    {
                        // Looks up the reply to PropPkt in the captured log, with
                        // PROPRIETARY_2o_0x29 as the key.
                        var QIPropsetInfoRsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, PropPkt, MsgDecodedEnum.PROPRIETARY_2o_0x29);
                        if (QIPropsetInfoRsp != null)
                        {
                            // Integer comparison with BV_DataMask: c_DRV gives PASS;
                            // c_ND_WITHOUT_CE, c_ND_WITH_CE or c_ND_WITH_CE_SRQOC gives FAIL; any
                            // other value gives INVALID.
                            if ((int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_DRV)//success criteria
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.PASS);
                            else if ((int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITHOUT_CE || (int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE || (int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE_SRQOC)
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.FAIL);
                            else
                                QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);

                            QITest_Req_Rsp2.UpdateTestDesc("Response for Proprietary/2e packet is " + QIPropsetInfoRsp.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp2, QIPropsetInfoRsp.GlobalPktIndex, QIPropsetInfoRsp.dStartTime, QIPropsetInfoRsp.dStopTime);
                        }
                        else
                        {
                            // A missing reply leaves the second sub-result INVALID with a setup
                            // hint.
                            QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
                            QITest_Req_Rsp2.UpdateTestDesc("No response was generated for Proprietary/2e packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        QITest_Req_Rsp2.UpdateTestDesc("Tester unable to send Proprietary/2e packet ,Verify the setup and rerun");
                        QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
                    }
                    qITest.AddTest(QITest_Req_Rsp2);
                }
                else
                {
                    // With no qualifying packet only sub-result 1 is recorded, as INVALID.
                    QITest_Req_Rsp1.UpdateTestDesc("Tester unable to send Proprietary/2e data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    QITest_Req_Rsp1.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(QITest_Req_Rsp1);
                }
            }

            catch (Exception ex)
            {
                // Logged with the TestId and then swallowed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.PROTOCOL, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;

        }

        /// <summary>
        /// Builds the condition waitforvalidMsgs waits on: one PROP_s9 message with
        /// PROPRIETARY_2o_0x29 decoded, plus the operator texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lstStatusItems = new List<StatusMessageElement>();

            StatusMessageElement msgItem = new StatusMessageElement(MsgType.PROP_s9, false, 1, MsgDecodedEnum.PROPRIETARY_2o_0x29);
            msgItem.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            msgItem.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            lstStatusItems.Add(msgItem);
            StatusMessage objStatusMessage = new StatusMessage(lstStatusItems, 1);
            return objStatusMessage;

        }


        #endregion
    }
}
