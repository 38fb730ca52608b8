/*
 * Runs one negotiation compliance case against the tester and rates the capture it produces.
 * ExecuteTestcase starts the tester service and, for a selected case, runs scenario 41. It then
 * walks the operator through detect and remove, waits on the status element from AddStatusMsgs,
 * and stores the capture in the validation list. ValidateTest must run afterwards: it reads the
 * first stored capture, locates the negotiation phase, and adds up to three subtests to the case's
 * result object. testCase must be assigned before either method runs, since both read it directly.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
   /// <summary>
   /// Test case 8.3.41: during negotiation the transmitter should acknowledge SRQ/en and never send
   /// an FOD/qf packet.
   /// </summary>
   internal class TD_8_3_41_TEST_PTX_CPX_NEG_S10_NAK_004 : QITestCases.iTestCase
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
      /// Starts empty in the constructor and gains one entry per selected execution. Validation
      /// reads only index 0, so captures from repeated runs are never rated.
      /// </summary>
      private List<QIvalidationhelper> _qivalidation = null;
      public TD_8_3_41_TEST_PTX_CPX_NEG_S10_NAK_004()
      {
         m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
         _qivalidation = new List<QIvalidationhelper>();
      }


      /// <summary>
      /// Always returns false; the verdict lives in TestResultObject. Start and stop are paired on
      /// both the selected and the deselected path.
      /// </summary>
      public bool ExecuteTestcase()
      {
         bool bRet = false;
         // The service starts whatever the selection flag, so a deselected case still opens and
         // closes it without adding a capture.
         ObjComm.Start_Service(testCase.TestId, null, false, 95);
         if (testCase.TestResultObject.m_IsSelected)
         {
            // Scenario number 41 selects this case's tester script, and no extra request bytes are
            // sent.
            ObjComm.StartTestCase_V_1_3(41, CoilType.AUTO, SectionID.S06, false, true);
            ObjComm.Pol_UserInteractions(TestAction.DETECT_1A, CoilType.TYPEA);
            ObjComm.WaitFor(500);
            ObjComm.Pol_UserInteractions(TestAction.REMOVE_1A, CoilType.AUTO);
            // Only one capture is stored, and ValidateTest reads index 0 of it.
            ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
            // Getupdatedmsgs is read only after waitforvalidMsgs returns, so the capture is taken
            // after the detect, pause and remove steps.
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.AUTO));
         }
         ObjComm.Stop_Service(testCase.TestId);
         return bRet;
      }

      public bool ValidateTest()
      {
         bool bRet = false;
         if (ModuleHelper.IsManualMode == false)
         {
             // With no capture (ExecuteTestcase not run, or the case deselected) the case is
             // marked undetermined instead of being validated.
             if (qIvalidationhelpers.Count > 0)
            {
               // The inner ValidateTest never changes its bRet, so this method returns false on
               // every path; the verdict lives only in TestResultObject.
               bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
               testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
               testCase.TestResultObject.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
               testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
            }
         }
         return bRet;
      }

      public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
      {
         bool bRet = false;
         try
         {
            QITestResult test1 = new QITestResult("TD_8_3_41 : Verify Negotiation Phase", 1);
            QITestResult test2 = new QITestResult("TD_8_3_41 : Verify Response of SRQ/en data packet", 2);
            QITestResult test3 = new QITestResult("TD_8_3_41 : Verify FOD/qf data packet", 3);
            QIPhaseControl NegoPhase = null;
            // Negotiation phase lookup order: the phase before a power-class negotiation phase,
            // then the flagged SRQ protocol-revision search, then the unflagged one. The first one
            // found wins.
            QIPhaseControl _phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWR_CLASS_NEGO, 0, 0, MsgType.POWR_CLASS_NEGO);
            // Once a power-class phase is found, the result of GetPreviousQIPhase is final. If no
            // earlier negotiation phase exists, NegoPhase stays null and the two SRQ searches
            // below are not tried.
            if (_phase != null)
               NegoPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, _phase.index);

            else if (ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
              MsgType.SRQ_NEGO, 0, MsgDecodedEnum.SRQ_PROTOCOL_REV, true) != null)
               NegoPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
             MsgType.SRQ_NEGO, 0, MsgDecodedEnum.SRQ_PROTOCOL_REV, true);

            else
               NegoPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
             MsgType.SRQ_NEGO, 0, MsgDecodedEnum.SRQ_PROTOCOL_REV);

            // Without a negotiation phase only test1 is added, as undetermined, so the report
            // carries one subtest instead of three.
            if (NegoPhase != null)
            {
               test1.UpdateTestResult(TestResult.PASS);
               qITest.AddTest(test1);
               // Both lookups are limited to the negotiation phase's messages. The SRQ/en response
               // below is searched in the whole capture, so a reply logged after the phase still
               // counts.
               QIMsg SRQEN = ObjComm.objhelper.GetExpectedQIMessage(NegoPhase.qIMsgs, MsgType.SRQ_NEGO, MsgDecodedEnum.SRQ_PROTOCOL_REV);
               // Unlike 8.3.42, this lookup passes no trailing argument, so any FOD_QF packet
               // carrying the current-parameter element in the phase counts.
               QIMsg qfpacket = ObjComm.objhelper.GetExpectedQIMessage(NegoPhase.qIMsgs, MsgType.FOD_QF, MsgDecodedEnum.FOD_PARAM_CUR);
               if (SRQEN != null)
               {
                  QIMsg responseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SRQEN, MsgDecodedEnum.MESSAGE_RESPONSE);
                  if (responseMsg != null)
                  {
                     // Anything other than ACK fails test2, so a NAK answer fails the case.
                     if (responseMsg.msgType == MsgType.ACK_REQ)
                        test2.UpdateTestResult(TestResult.PASS);
                     else
                        test2.UpdateTestResult(TestResult.FAIL);
                     // The description and timing are recorded for both pass and fail, giving the
                     // report the actual response type, for example NAK_REQ.
                     test2.UpdateTestDesc("Logged response for SRQ/en data packet is " + responseMsg.msgType);
                     ModuleHelper.Map_TestResult_Index_Timing(test2, responseMsg.GlobalPktIndex, responseMsg.dStartTime, responseMsg.dStopTime);
                  }
                  else
                  {
                     test2.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                     test2.UpdateTestDesc("No response is detected for SRQ/en data packet, Verify the set and rerun.");
                  }
               }
               else
               {
                  test2.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                  test2.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun.");
               }
               // test2 is added in all three of its outcomes, so when the phase is found the
               // report always holds three subtests in order 1, 2, 3.
               qITest.AddTest(test2);
               // The packet being present is reported as undetermined, not failed; its absence
               // passes test3.
               if (qfpacket != null) 
               {
                  test3.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
                  test3.UpdateTestDesc("Tester sent FOD/qf data packet at " + ModuleHelper.FormatTime(qfpacket.dStartTime));
                  ModuleHelper.Map_TestResult_Index_Timing(test3, qfpacket.GlobalPktIndex, qfpacket.dStartTime, qfpacket.dStopTime);
               }
               else
               {
                  test3.UpdateTestResult(TestResult.PASS);
                  test3.UpdateTestDesc("Tester haven't sent FOD/qf data packet.");
               }
               qITest.AddTest(test3);
            }
            else
            {
               test1.UpdateTestResult(TestResult.TEST_KNOWN_UNDEF);
               test1.UpdateTestDesc("Could not find SRQ/en packet");
               qITest.AddTest(test1);
            }

         }
         catch (Exception ee)
         {
            // Subtests added before the exception stay in qITest, so a failure partway through
            // leaves a partial report; false is returned as on every other path.
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE_ERROR, testCase.TestId + " --> ValidateTest()" + ee);
         }
         return bRet;
      }

      /// <summary>
      /// Watches for FOD_QF, where receiving it is the undesired outcome, hence the swapped texts.
      /// </summary>
      public StatusMessage AddStatusMsgs()
      {
         List<StatusMessageElement> msgList = new List<StatusMessageElement>();
         // This is the only element that waitforvalidMsgs in ExecuteTestcase watches during the
         // capture wait.
         StatusMessageElement SRQ_Nego = new StatusMessageElement(MsgType.FOD_QF, false, 1, MsgDecodedEnum.MESSAGE_RESPONSE);
         SRQ_Nego.strReceivedExpData = "Tester havent sent FOD/qf data packet.";
         SRQ_Nego.strNotreceivedExpData = "Tester sent FOD/qf data packet.";
         msgList.Add(SRQ_Nego);

         return new StatusMessage(msgList, 1);
      }
   }
}
