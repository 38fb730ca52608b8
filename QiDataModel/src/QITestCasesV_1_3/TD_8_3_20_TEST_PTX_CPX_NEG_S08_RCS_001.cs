/*
 * Drives one tester run that injects a specific-request packet, built from the SRQ encoding plus
 * two extra bytes, and then checks the captured negotiation traffic. ExecuteTestcase starts the
 * service. Only for a selected test does it build and start the run, prompt two coil interactions,
 * wait for the expected status packet and store the captured messages as one QIvalidationhelper.
 * ValidateTest reads the first stored helper and appends up to three QITestResult subtests to the
 * test's result object: the phase was found, the inserted packet sequence, and the response.
 * ExecuteTestcase must run first, because the validation list is filled only there and an empty
 * list gives a not-started result.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
   /// <summary>
   /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, because both
   /// dereference it without a null check.
   /// </summary>
   class TD_8_3_20_TEST_PTX_CPX_NEG_S08_RCS_001:iTestCase
   {
       /// <summary>
       /// Fetched in the constructor and used for the whole run, from starting the service to the
       /// helper lookups during validation.
       /// </summary>
       QI_TesterCommCfg m_ObjComm = null;
       TestCaseDetails testObj = null;
       /// <summary>
       /// Filled by ExecuteTestcase and read by ValidateTest, which only ever uses the entry at
       /// index 0.
       /// </summary>
       List<QIvalidationhelper> _qivalidation = null;

       public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

       public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

       public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

       public TD_8_3_20_TEST_PTX_CPX_NEG_S08_RCS_001()
       {
           m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
           _qivalidation = new List<QIvalidationhelper>();
       }

       public bool ExecuteTestcase()
       {
           bool retVal = false;

           // Start_Service runs before the selection check, so Stop_Service at the end pairs with
           // it even when the test is not selected.
           ObjComm.Start_Service(testCase.TestId);
           if (testCase.TestResultObject.m_IsSelected == true)
           {
               List<byte> MsgArray = new List<byte>();
               // The appended 0x06 matches the request code value 6 that ValidateTest later
               // searches for in the negotiation phase.
               MsgArray = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
               MsgArray.Add(0x06);
               MsgArray.Add(0x00);

               // The message must already be complete here, because this call is what sends it to
               // the tester.
               ObjComm.StartTestCase_V_1_3(20, CoilType.PRIMARY, SectionID.S9, false, true, MsgArray);

               // The secondary coil interaction comes first, then a pause, then the primary one;
               // the capture below is tagged with the primary coil.
               ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_1, CoilType.SECONDARY, true, true);
               ObjComm.WaitFor(500);

               ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_2, CoilType.PRIMARY, true, true);
               // Blocks until the status described by AddStatusMsgs is met or the wait ends; after
               // that, whatever messages were updated are captured.
               ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
               qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
           }
           ObjComm.Stop_Service(testCase.TestId);

           return retVal;
       }

       public bool ValidateTest()
       {
           bool retVal = false;

           // In manual mode no automatic validation happens, and the method returns false.
           if (ModuleHelper.IsManualMode == false)
           {
               if (qIvalidationhelpers.Count > 0)
               {
                   retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                   // Passes the result, as it stands after the subtests were added, back through
                   // UpdateTestResult.
                   testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

               }
               else
               {
                   testCase.TestResultObject.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                   testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
               }
           }
           return retVal;
       }

       public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
       {
           bool retVal = false;

           try
           {
               // Subtests are numbered 1 to 3. Subtest 1 is added only here at the top level, and
               // subtests 2 and 3 are added only when the phase is found.
               QITestResult q341_1 = new QITestResult("TD_8_3_20 : Verify Negotiation Phase", 1);
               QITestResult q341_2 = new QITestResult("TD_8_3_20 : Verify inserted SRQ/rcs packet", 2);
               QITestResult q341_3 = new QITestResult("TD_8_3_20 : Verify the Response of SRQ/rcs packet", 3);

               // Looks for a negotiation phase that holds a specific request with REQ_CODE 6. A
               // null result marks subtest 1 not started, and nothing else is added.
               var QiNegotiationPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 6, MsgDecodedEnum.REQ_CODE);
                if (QiNegotiationPhase != null)
               {
                   q341_1.UpdateTestResult(TestResult.PASS);
                   qITest.AddTest(q341_1);

                   QIMsg SrqWPT = null;

                   // Both a general request with code 49 and a specific request with code 4 must
                   // be present before the sequence check goes on. Otherwise subtest 2 is added as
                   // not started and subtest 3 is skipped.
                   QIMsg SpecificRequest = ObjComm.objhelper.GetExpectedQIMessage(QiNegotiationPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.REQ_CODE, 49);
                   QIMsg srqCap = ObjComm.objhelper.GetExpectedQIMessage(QiNegotiationPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.REQ_CODE, 4);

                   if (SpecificRequest != null)
                   {
                       if (srqCap != null)
                       {
                           // Takes the message that comes right after the general request found
                           // above.
                           QIMsg SRQ = ObjComm.objhelper.GetImmediateQImsg(QiNegotiationPhase.qIMsgs, SpecificRequest, true, MsgDecodedEnum.REQ_CODE);
                           if (SRQ !=null && SRQ.msgType == MsgType.SpecificRequest)
                           {
                               QIMsgElement reqCode = ObjComm.objhelper.GetQIdecodedElement(SRQ.iMsgElements, MsgDecodedEnum.REQ_CODE);

                               // SrqWPT is set only when this code equals SRQ_RC_SHUTDOWN_6, and
                               // it is what lets subtest 3 check a response.
                               if (reqCode.DecodedVal == (int)ReqCode.SRQ_RC_SHUTDOWN_6)
                               {

                                   SrqWPT = SRQ;
                                   q341_2.UpdateTestResult(TestResult.PASS);
                                   q341_2.UpdateTestDesc("SRQ/rcs is sent next immediate to GRQ packet");

                                   // If the next message is missing or is not a specific request,
                                   // subtest 2 keeps the PASS set just above.
                                   var RCS_RCS = ObjComm.objhelper.GetImmediateQImsg(QiNegotiationPhase.qIMsgs, SrqWPT, true, MsgDecodedEnum.REQ_CODE);
                                   if (RCS_RCS !=null && RCS_RCS.msgType == MsgType.SpecificRequest)
                                   {
                                       QIMsgElement Re_code = ObjComm.objhelper.GetQIdecodedElement(RCS_RCS.iMsgElements, MsgDecodedEnum.REQ_CODE);
                                       // Subtest 2's index and timing point to this following
                                       // packet, not to the inserted one.
                                       ModuleHelper.Map_TestResult_Index_Timing(q341_2, RCS_RCS.GlobalPktIndex, RCS_RCS.dStartTime, RCS_RCS.dStopTime);
                                       if (Re_code.DecodedVal == (int)ReqCode.CAP_REQ_CODE_4)
                                       {
                                           q341_2.UpdateTestResult(TestResult.PASS);
                                           q341_2.UpdateTestDesc("SRQ/rp is sent next immediate to SRQ/RCS packet");
                                       }
                                       else
                                       {
                                           q341_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                           q341_2.UpdateTestDesc("SRQ/rp is not sent next immediate to SRQ/RCS packet");
                                       }

                                   }

                               }
                               else
                               {
                                   q341_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                   q341_2.UpdateTestDesc("SRQ/rcs is not sent next immediate to GRQ packet");
                               }
                           }
                           else
                           {
                               q341_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                               // This branch runs when SRQ is null or not an SRQ. In the null case
                               // the description reports that no packet was sent, and the
                               // remaining steps still run.
                               q341_2.UpdateTestDesc("Tester sent " + (SRQ != null ? SRQ.msgType.ToString() : "no packet") + " as next immediate to SRQ/en packet");
                           }

                               // Every branch that reaches this line adds subtest 2 here.
                               qITest.AddTest(q341_2);
                           if (SrqWPT != null)
                           {
                               // The response is looked up in the helper's full message list, not
                               // only in the negotiation phase's messages.
                               var GeneralResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqWPT);
                               if (GeneralResponse != null)
                               {
                                   // PRX_END_SESSION passes and the three named responses fail.
                                   // Any other type sets no result here, but its name is still
                                   // written to the description.
                                   if (GeneralResponse.msgType == MsgType.PRX_END_SESSION)
                                       q341_3.UpdateTestResult(TestResult.PASS);
                                   else if (GeneralResponse.msgType == MsgType.QI_EXCEEDED_POWERTX_CAP || GeneralResponse.msgType == MsgType.QI_SRQ_RP_AFTER_NCAP || GeneralResponse.msgType == MsgType.QI_REQ_NOT_SUPPORTED)
                                       q341_3.UpdateTestResult(TestResult.FAIL);
                                   q341_3.UpdateTestDesc("Response for SRQ/rcs packet is " + GeneralResponse.msgType.ToString());
                                   ModuleHelper.Map_TestResult_Index_Timing(q341_3, GeneralResponse.GlobalPktIndex, GeneralResponse.dStartTime, GeneralResponse.dStopTime);
                               }
                               else
                               {
                                   q341_3.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                   q341_3.UpdateTestDesc("No response was generated for SRQ/rcs packet, verify the setup and rerun");
                               }
                           }
                           else
                           {
                               // Reached when the follower of the general request was not a
                               // specific request with SRQ_RC_SHUTDOWN_6.
                               q341_3.UpdateTestDesc("Tester unable to send SRQ/rcs packet ,Verify the setup and rerun");
                               q341_3.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                           }
                           qITest.AddTest(q341_3);
                       }
                       else
                       {
                           q341_2.UpdateTestDesc("Tester unable to send SRQ/RP packet, Verify the setup and rerun");
                           q341_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                           qITest.AddTest(q341_2);

                       }
                   }

                   else
                   {
                       q341_2.UpdateTestDesc("Tester unable to send General request packet,Verify the set up and rerun");
                       q341_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                       qITest.AddTest(q341_2);
                   }

               }
               else
               {
                   q341_1.UpdateTestDesc("Could not find SRQ/rcs packet");
                   q341_1.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                   qITest.AddTest(q341_1);

               }
           }

           catch (Exception ex)
           {
               // After an exception, any subtests already added stay in qITest, and the method
               // returns false.
               FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId + " --> ValidateTest()" + ex);
           }


           return retVal;
       }

       /// <summary>
       /// Builds a single status element for a specific request. Its two strings are the messages
       /// shown while the wait in ExecuteTestcase is or is not satisfied.
       /// </summary>
       public StatusMessage AddStatusMsgs()
       {
           List<StatusMessageElement> statElem = new List<StatusMessageElement>();

           StatusMessageElement expected0 = new StatusMessageElement(MsgType.SpecificRequest, false, 1);
           expected0.strReceivedExpData = "Tester sent SRQ/RCS data packet.";
           expected0.strNotreceivedExpData = "Tester yet to send SRQ/RCS data packet, please adjust the coil!";
           statElem.Add(expected0);


           return new StatusMessage(statElem, 1);
       }
   }
}
