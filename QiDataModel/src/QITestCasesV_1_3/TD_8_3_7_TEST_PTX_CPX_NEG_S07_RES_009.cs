/*
 * Runs test case 7 with an extra protocol payload, then checks how the tester follows up an SRQ
 * packet in the negotiation phase. ExecuteTestcase builds bytes from EnumDecodeV_1_3(SRQ) plus two
 * appended values and passes them to StartTestCase_V_1_3. It then simulates detect and removal,
 * waits on AddStatusMsgs, and stores one message snapshot. ValidateTest grades the first snapshot:
 * it finds a negotiation phase, then an SRQ packet, and checks the message next to it. That
 * message must be an SRQ_NEGO whose SRQ_PROTOCOL_REV decodes to 6, and only then is its response
 * graded. ExecuteTestcase must run first, or validation reports TEST_KNOWN_UNDEF.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
   internal class TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_009 : QITestCases.iTestCase
   {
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
      QI_TesterCommCfg m_ObjComm = null;

      private TestCaseDetails testObj = null;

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
      /// Starts empty; only index 0 is read by ValidateTest.
      /// </summary>
      private List<QIvalidationhelper> _qivalidation = null;
      public TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_009()
      {
         m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
         _qivalidation = new List<QIvalidationhelper>();
      }

      public bool ExecuteTestcase()
      {
         bool bRet = false;
         // The service is keyed by TestId converted to a string; Stop_Service must get the same
         // key.
         ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
         if(testCase.TestResultObject.m_IsSelected)
         {
            // The new list is replaced by EnumDecodeV_1_3's return value, so 6 and 17 go onto the
            // returned list.
            List<byte> bProtocolVer = new List<byte>();
            bProtocolVer = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
            // This 6 is the same value ValidateTest later demands in the SRQ_PROTOCOL_REV element
            // of the follow-up SRQ packet.
            bProtocolVer.Add(6);
            bProtocolVer.Add(17);
            ObjComm.StartTestCase_V_1_3(7, CoilType.AUTO, SectionID.S06, false, true, bProtocolVer);
            ObjComm.Pol_UserInteractions(TestAction.DETECT_1A, CoilType.TYPEA);
            ObjComm.WaitFor(500);
            ObjComm.Pol_UserInteractions(TestAction.REMOVE_1A, CoilType.AUTO);
            // Waits on the status from AddStatusMsgs, counting from the current iFWmsupdateCount.
            ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.AUTO));


         }
         ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
      }

      public bool ValidateTest()
      {
         bool bRet = false;
         // Nothing is graded in manual mode.
         if (ModuleHelper.IsManualMode == false)
         {
            if (qIvalidationhelpers.Count > 0)
            {
               bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
               // Re-applies the object's own TestResult once the sub-tests have been added.
               testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
         }
         else
            {
               testCase.TestResultObject.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
               testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
         }

         }      
         return bRet;
      }

		public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
		{
			bool bRet = false;
         try
         {
            QITestResult test1 = new QITestResult("TD_8_3_7 : Verify Negotiation Phase", 1);
            QITestResult test2 = new QITestResult("TD_8_3_7 : Verify SRQ packet", 2);
            QITestResult test3 = new QITestResult("TD_8_3_7 : Verify the Response of SRQ packet", 3);

            // The phase must hold an SRQ_NEGO message carrying SRQ_COMMON_MSG; without one only
            // test1 is recorded, as TEST_KNOWN_UNDEF.
            QIPhaseControl NegPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,
            Phase_Type.Negotiation_Phase, MsgType.SRQ_NEGO, 0, MsgDecodedEnum.SRQ_COMMON_MSG);
				if (NegPhase != null)
				{
					test1.UpdateTestResult(TestResult.PASS);
					qITest.AddTest(test1);
               QIMsg SRQmsg = null;
               QIMsg immediateSRQMsg = null;
               // Takes an SRQ_NEGO message with SRQ_PROTOCOL_REV, passing 2 as the extra lookup
               // argument.
               SRQmsg = ObjComm.objhelper.GetExpectedQIMessage(NegPhase.qIMsgs, MsgType.SRQ_NEGO, MsgDecodedEnum.SRQ_PROTOCOL_REV, 2);
					if (SRQmsg != null)
					{
                  // GetImmediateQImsg, with flag true, picks the message adjacent to SRQmsg in the
                  // phase; test2 passes only if that message is SRQ_NEGO with a decoded value of
                  // 6.
                  QIMsg immediateMsg = ObjComm.objhelper.GetImmediateQImsg(NegPhase.qIMsgs,SRQmsg,true, MsgDecodedEnum.SRQ_PROTOCOL_REV);
                  if(immediateMsg!= null && immediateMsg.msgType == MsgType.SRQ_NEGO)
                  {
                     QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(immediateMsg.iMsgElements, MsgDecodedEnum.SRQ_PROTOCOL_REV);
                     if(element.DecodedVal == 6)
                     {
                        // immediateSRQMsg is set only on this path, and it alone gates whether
                        // test3 looks for a response.
                        immediateSRQMsg = immediateMsg;
                        test2.UpdateTestResult(TestResult.PASS);

                        test2.UpdateTestDesc("Tester sent SRQ/rcs data packet at " + ModuleHelper.FormatTime(immediateSRQMsg.dStartTime));
                        test2.UpdateTestDesc("SRQ/rcs is sent next immediate to SRQ/rpr packet");

                        ModuleHelper.Map_TestResult_Index_Timing(test2, immediateSRQMsg.GlobalPktIndex, immediateSRQMsg.dStartTime, immediateSRQMsg.dStartTime);

                     }
                     else {
                        test2.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                        test2.UpdateTestDesc("SRQ/rcs is not sent next immediate to SRQ/rpr packet");
                     }
                  }
                  else
                  {
                     test2.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                     test2.UpdateTestDesc("SRQ/rcs is not sent next immediate to SRQ/rpr packet");
                  }

                     qITest.AddTest(test2);

                     if(immediateSRQMsg != null)
                     {
                        // The response is searched in the whole captured list, not only in the
                        // phase.
                        QIMsg responseMSg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs,immediateSRQMsg,MsgDecodedEnum.MESSAGE_RESPONSE);
                        if (responseMSg != null)
                        {
                           // ACK_REQ passes, and NAK_REQ, NONE and REPEAT_PREVIOUS_RESPONSE fail.
                           // Any other type leaves test3's result unchanged but still writes the
                           // description.
                           if (responseMSg.msgType == MsgType.ACK_REQ)
								      test3.UpdateTestResult(TestResult.PASS);
							      else if (responseMSg.msgType == MsgType.NAK_REQ || responseMSg.msgType == MsgType.NONE || responseMSg.msgType == MsgType.REPEAT_PREVIOUS_RESPONSE)
								      test3.UpdateTestResult(TestResult.FAIL);
							      test3.UpdateTestDesc("Response for SRQ/rcs packet is " + responseMSg.msgType);
							      ModuleHelper.Map_TestResult_Index_Timing(test3, responseMSg.GlobalPktIndex, responseMSg.dStartTime, responseMSg.dStartTime);

                        }
                        else {
							      test3.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
							      test3.UpdateTestDesc("No response was generated for SRQ/rcs packet, verify the setup and rerun");
						      }

                     }
                     else
                     {
                        // Also reached when an adjacent SRQ message existed but its value was not
                        // 6, so test3 is undefined whenever test2 did not pass.
                        test3.UpdateTestDesc("Tester unable to send SRQ/rcs packet ,Verify the setup and rerun");
                        test3.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                     }
                     qITest.AddTest(test3);
                  }
					else
					{
						// Without the SRQ packet, test2 is recorded and test3 is left out.
						test2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
						test2.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
						qITest.AddTest(test2);
					}

				}
				else
				{
					test1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packet,Verify the setup and rerun");
					test1.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
					qITest.AddTest(test1);
				}
            
         }
         catch (Exception ee)
         {
            // This error log is keyed by TestCaseEnum, not TestId.
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE_ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ee);
         }

         return bRet;
		}

      public StatusMessage AddStatusMsgs()
      {
         List<StatusMessageElement> msgList = new List<StatusMessageElement>();

         // The single watched element is an SRQ_NEGO matched against MESSAGE_RESPONSE; the strings
         // below are shown to the user while waiting.
         StatusMessageElement SRQ_Nego = new StatusMessageElement(MsgType.SRQ_NEGO, false, 1, MsgDecodedEnum.MESSAGE_RESPONSE, null);
         SRQ_Nego.strReceivedExpData = "Tester sent SRQ/RCS data packet.";
         SRQ_Nego.strNotreceivedExpData = "Tester yet to send SRQ/RCS data packet, please adjust the coil!";
         msgList.Add(SRQ_Nego);

         return new StatusMessage(msgList, 1);
      }
   }
}
