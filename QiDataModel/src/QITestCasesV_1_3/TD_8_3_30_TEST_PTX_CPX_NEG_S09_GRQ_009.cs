/*
 * Picks a proprietary packet type that the device under test does not support, has the tester send
 * a general request carrying that packet's transmitter byte, and checks the response.
 * ExecuteTestcase stores the chosen type in unSupportedProp, which ValidateTest and AddStatusMsgs
 * later read, so it must run first. If no unsupported type is found, or its byte is 0, the test is
 * marked not started and nothing is captured. ValidateTest skips results already marked not
 * started. Otherwise it finds the general request that carries the byte and has a code-2 specific
 * request just before it, and adds two subtests: the packet and its response.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
   class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_009:iTestCase
   {
       QI_TesterCommCfg m_ObjComm = null;
       TestCaseDetails testObj = null;
       List<QIvalidationhelper> _qivalidation = null;
       /// <summary>
       /// TP_S9_PROP_MSGS acts as the "none found" value and is checked after the lookup in
       /// ExecuteTestcase.
       /// </summary>
       MsgType unSupportedProp = MsgType.TP_S9_PROP_MSGS;

       public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

       public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

       public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

       public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_009()
       {
           m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
           _qivalidation = new List<QIvalidationhelper>();
       }

       public bool ExecuteTestcase()
       {
           bool retVal = false;

            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Chooses against QIHelper.supportedProps; if nothing is found, the sentinel value
                // is returned and compared below.
                unSupportedProp = ObjComm.objhelper.getUnsupportedPropPacket(QIHelper.supportedProps);

                if (unSupportedProp != MsgType.TP_S9_PROP_MSGS)
                {
                    List<byte> MsgArray = new List<byte>();
                    MsgArray = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);
                    // A byte value of 0 is treated as having no byte to send, and the test is
                    // marked not started instead of being run.
                    if (ObjComm.objhelper.getTransmitterPropByte(unSupportedProp) != 0)
                    {
                        MsgArray.Add(ObjComm.objhelper.getTransmitterPropByte(unSupportedProp));
                        ObjComm.StartTestCase_V_1_3(30, CoilType.PRIMARY, SectionID.S9, false, true, MsgArray);

                        ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_1, CoilType.SECONDARY, true, true);
                        ObjComm.WaitFor(500);

                        ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_2, CoilType.PRIMARY, true, true);
                        // Uses the two-minute delay from the timing parameters. AddStatusMsgs
                        // reads unSupportedProp, which is already set at this point.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

                    }
                    else

                    {

                        testCase.TestResultObject.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                        testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets");
                    }
                }
                else
                {

                    testCase.TestResultObject.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                    testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets");

                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;
        }

       public bool ValidateTest()
       {
           bool retVal = false;

           if (ModuleHelper.IsManualMode == false)
           {
               // This keeps the not-started description set by ExecuteTestcase from being
               // overwritten by the capture message below.
               if (testCase.TestResultObject.TestResult != TestResult.TESTCASE_NOT_STARTED)
               {
                   if (qIvalidationhelpers.Count > 0)
                   {
                       retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                       testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                   }
                   else
                   {
                       testCase.TestResultObject.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                       testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                   }
               }
           }
           return retVal;
       }

       public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
       {
           bool retVal = false;

           try
           {

               QITestResult q360_1 = new QITestResult("TD_8_3_30 : Verify GRQ/Prop packet", 1);
               QITestResult q360_2 = new QITestResult("TD_8_3_30 : Verify Response of GRQ/Prop packet",2);
               QIMsg GRQProppkt = null;
               // Reads iMsgElements[0] of every general request, so one with no elements throws,
               // and the exception is logged by the catch below.
               var GRQProp = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == ObjComm.objhelper.getTransmitterPropByte(unSupportedProp));
               // Keeps the first match in list order whose previous PTX specific request has
               // request code 2; break stops the search there.
               foreach (QIMsg GRQ in GRQProp)
               {
                   QIMsg prevSrqRpr = null;
                   prevSrqRpr = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.PTX_Message, 0, GRQ.iMsgInd);
                   if (prevSrqRpr !=null &&  prevSrqRpr.msgType == MsgType.SpecificRequest)
                   {
                       QIMsgElement reqCode = ObjComm.objhelper.GetQIdecodedElement(prevSrqRpr.iMsgElements, MsgDecodedEnum.REQ_CODE);
                       if (reqCode != null && reqCode.DecodedVal == 2)
                       {
                           GRQProppkt = GRQ;
                           break;
                       }
                   }
               }
               if (GRQProppkt != null)
               {
                   q360_1.UpdateTestResult(TestResult.PASS);
                   q360_1.UpdateTestDesc("Tester sent GRQ/Prop data packet at " + ModuleHelper.FormatTime(GRQProppkt.dStartTime, Units.MICRO_S));
                   // The null check used in the loop is not repeated here. Subtest 1's timing
                   // below is mapped to this preceding specific request, not to the general
                   // request itself.
                   var prevSRQRPR = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SpecificRequest, MsgCategory.PTX_Message, 0, GRQProppkt.iMsgInd);
                   if (prevSRQRPR.msgType == MsgType.SpecificRequest)
                       q360_1.UpdateTestDesc("GRQ/Prop data packet is sent next immediate to SRQ/rpr packet");
                   else
                       q360_1.UpdateTestDesc("GRQ/Prop data packet is not sent next immediate to SRQ/rpr packet");

                   ModuleHelper.Map_TestResult_Index_Timing(q360_1, prevSRQRPR.GlobalPktIndex, prevSRQRPR.dStartTime, prevSRQRPR.dStopTime);

                   qITest.AddTest(q360_1);

                   if (GRQProppkt != null)
                   {
                       var GeneralResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GRQProppkt);

                       if (GeneralResponse != null)
                       {
                           // Only QI_UNSUPPORTED_PROP counts as a pass; any other response type
                           // fails.
                           if (GeneralResponse.msgType == MsgType.QI_UNSUPPORTED_PROP)

                               q360_2.UpdateTestResult(TestResult.PASS);
                           else
                               q360_2.UpdateTestResult(TestResult.FAIL);


                           q360_2.UpdateTestDesc("Response for GRQ/Prop packet is " + GeneralResponse.msgType.ToString());
                           ModuleHelper.Map_TestResult_Index_Timing(q360_2, GeneralResponse.GlobalPktIndex, GeneralResponse.dStartTime, GeneralResponse.dStopTime);
                       }
                       else
                       {
                           q360_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                           q360_2.UpdateTestDesc("No response was generated for GRQ/Prop packet");
                       }
                   }
                   else
                   {
                       q360_2.UpdateTestDesc("Tester unable to send GRQ/Prop packet ,Verify the setup and rerun");
                       q360_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                   }
                   // With a matching packet, both subtests are added; without one, only subtest 1
                   // is added.
                   qITest.AddTest(q360_2);
               }
               else
               {
                   // No general request matched both the byte and a code-2 specific request before
                   // it.
                   q360_1.UpdateTestDesc("Tester unable to send GRQ/Prop data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                   q360_1.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                   qITest.AddTest(q360_1);
               }





           }
           catch (Exception ex)
           {
               // The log entry is keyed by TestCaseEnum, and any subtests added before the
               // exception stay in qITest.
               FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestCaseEnum + " --> ValidateTest()" + ex);
           }

           return retVal;
       }

       /// <summary>
       /// The expected message type and both prompt strings come from unSupportedProp, so this must
       /// be called after ExecuteTestcase has chosen it.
       /// </summary>
       public StatusMessage AddStatusMsgs()
       {
           List<StatusMessageElement> statElem = new List<StatusMessageElement>();

           StatusMessageElement expected0 = new StatusMessageElement(unSupportedProp, false, 1);
           expected0.strReceivedExpData = "Tester sent " + unSupportedProp.ToString() + " data packet.";
           expected0.strNotreceivedExpData = "Tester yet to send " + unSupportedProp.ToString() + " data packet, please adjust the coil!";
           statElem.Add(expected0);

           return new StatusMessage(statElem, 1);
       }
   }
}
