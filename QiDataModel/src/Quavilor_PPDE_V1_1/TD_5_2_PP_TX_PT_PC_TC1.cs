/*
 * Runs one test case against the charger under test and then grades the captured traffic.
 * ExecuteTestcase starts the tester service and sets up the run. It then prompts the coil moves,
 * waits for the status elements built by AddStatusMsgs, and stores the capture as a
 * QIvalidationhelper. ValidateTest passes the first stored helper to ValidateTest1, which adds
 * sub-results in a fixed order: 5V regulation, the 500mA load step, the control error counts,
 * whether Request_PP_TX and Request_TX_Type were sent, and the replies to each. ExecuteTestcase
 * must run before ValidateTest, because the helper list starts empty and an empty list is graded
 * FAIL. The Request_TX_Type verdict depends on the operator's Yes/No answer given during
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
   internal class TD_5_2_PP_TX_PT_PC_TC1 : iTestCase
   {
      /// <summary>
      /// Tester communication object fetched once in the constructor; execution and validation both
      /// act through it and its objhelper.
      /// </summary>
      private QI_TesterCommCfg m_ObjComm = null;
      private TestCaseDetails testObj = null;
      /// <summary>
      /// ExecuteTestcase appends one helper per selected run, but ValidateTest reads only index 0,
      /// so entries from repeated runs are never graded.
      /// </summary>
      private List<QIvalidationhelper> _qivalidation = null;
      public TD_5_2_PP_TX_PT_PC_TC1()
      {
         m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
         _qivalidation = new List<QIvalidationhelper>();
      }

      #region properties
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
      #endregion properties

      #region Methods

      /// <summary>
      /// This method will Execute the test case
      /// </summary>
      /// <returns>bool</returns>
      public bool ExecuteTestcase()
      {
         bool retVal = false;
         // Start_Service runs even when the test is not selected, so that it always pairs with the
         // Stop_Service call below under the same test id.
         ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
         // For an unselected test nothing is captured and no helper is added, so a later
         // ValidateTest reports FAIL.
         if (this.testCase.TestResultObject.m_IsSelected)
         {

            ObjComm.startTestCaseQuavilorPpdeV110(2, CoilType.TxDUT, SectionID_PPDE_1_0.PartI, true, true, true);

            // Raises or lowers TX_COIL1, pauses 500 before placing the DUT, and only then waits
            // for traffic.
            ObjComm.Pol_UserInteractions(TestAction.UpDown, CoilType.TX_COIL1, true, true);
            ObjComm.WaitFor(500);
            ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.TxDUT, true, true);
            // Waits, bounded by the five-minute timing parameter, for the ConfigureId and
            // Proprietary_0x28 elements from AddStatusMsgs. The captured messages are taken only
            // after this call.
            ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
            // Snapshots everything captured so far into one helper tagged TxDUT with no compliance
            // subtest; ValidateTest1 later reads its phases, messages and assertion messages.
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TxDUT));

         }
         ObjComm.Stop_Service(this.testCase.TestId.ToString(), null, false);
         return retVal;
      }


      /// <summary>
      /// This method will Validate the test case
      /// </summary>
      /// <returns>bool</returns>
      public bool ValidateTest()
      {
         bool retVal = false;
         // An empty list means ExecuteTestcase never captured a run (not selected or not called).
         if (qIvalidationhelpers.Count > 0)
         {
            retVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
            // Re-applies the test's own aggregate result after ValidateTest1 has added its
            // sub-results to that same object.
            testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
         }
         else
         {
            testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
            testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
         }
         return retVal;
      }

      public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
      {
         bool retVal = false;
         try
         {

            // Each row gets a label and an index. A row is added to qITest only when its branch is
            // reached, so a run that stops early reports fewer rows.
            QITestResult testObjVreg = new QITestResult("TD_5_2 : Regulate to 5V", 1);
            QITestResult testObjLoad = new QITestResult("TD_5_2 : Switch load current to 500mA", 2);
            QITestResult testObjCos = new QITestResult("TD_5_2 : Verify 10 consequent control error packets", 3);
            QITestResult testObjPropReq = new QITestResult("TD_5_2 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
            QITestResult testObjRespMsg = new QITestResult("TD_5_2 : Verify 10 consequent control error packets", 9);
            QITestResult tObjTx_Type = new QITestResult("TD_5_2 : Verify Request_TX_Type(0x28 0x01 0x00)", 6);
            QITestResult tObjProp = new QITestResult("TD_5_2 : Verify PP_TX(0x02 0x01)", 8);
            QITestResult TObjTXType = new QITestResult("TD_5_2 : Verify TX_Type", 10);
            QITestResult tReceivedMsgsInRedSIgnatureLoad = new QITestResult("TD_5_2 : Verify if PP_Tx received before sending Request_PPTX", 11);

            // The Yes/No answer is used only for the Request_TX_Type verdict: Yes expects a
            // TX_Type or proprietary reply, and No expects no reply at all.
            DialogResult check= AppFrameWork.FWAppObj.FWHost.ShowMessage("Is BSUT is Quavilor wireless charger?", ModuleHelper.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly,true,null);

            // Looks for a power transfer phase that carries Proprietary_0x28 messages. When none
            // is found, only the regulation row is reported, as FAIL.
            QIPhaseControl PropData = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, MsgType.Proprietary_0x28);
            
            if (PropData != null)
            {

               // All later checks are nested under a PASS here, so a regulation failure ends
               // grading with a single row.
               ObjComm.objhelper.validateVR(testObjVreg, PropData.qIMsgs, 5, 5, true);

               qITest.AddTest(testObjVreg);
               if (testObjVreg.TestResult == TestResult.PASS)
               {
                  // 500 mA load current
                  AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.ConstantCurrent, -1);
                  // An exact 500mA load assertion is preferred; otherwise any constant-current
                  // step between 490 and 510 is accepted, e.g. 495mA.
                  if (asr500mA == null) asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.ConstantCurrent, -1);
                  if (asr500mA != null)
                  {
                     testObjLoad.UpdateTestResult(TestResult.PASS);
                     testObjLoad.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));
                     ModuleHelper.Map_TestResult_Index_Timing(testObjLoad, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                     qITest.AddTest(testObjLoad);
                     QIMsg PPTXMsg = null;
                     // Comm err 
                     QIMsg Prop280C = ObjComm.objhelper.GetExpectedQIMessage(PropData.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.Rx_START_PP_TX, 12);
                     if (Prop280C != null)
                     {
                        // Counts control error packets whose start falls between the load step and
                        // the request, both ends inclusive. For example, 12 packets pass and 9
                        // fail.
                        List<QIMsg> QListmsgs2 = PropData.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop280C.dStartTime && x.msgType == MsgType.ControlError);
                        if (QListmsgs2.Count >= 10)
                        {
                           testObjCos.UpdateTestResult(TestResult.PASS);
                           testObjCos.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX");
                           // The row's timing spans the first to the last control error packet in
                           // the window.
                           ModuleHelper.Map_TestResult_Index_Timing(testObjCos, QListmsgs2.First().GlobalPktIndex, QListmsgs2.First().dStartTime, QListmsgs2.Last().dStopTime);
                           qITest.AddTest(testObjCos);
                        }
                        else
                        {
                           testObjCos.UpdateTestResult(TestResult.FAIL);
                           testObjCos.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PP_TX");
                           qITest.AddTest(testObjCos);
                        }




                        testObjPropReq.UpdateTestResult(TestResult.PASS);
                        testObjPropReq.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop280C.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(testObjPropReq, Prop280C.GlobalPktIndex, Prop280C.dStartTime, Prop280C.dStopTime);
                        qITest.AddTest(testObjPropReq);
                        // PP_TX
                        PPTXMsg = ObjComm.objhelper.GetQImessageResponse_PPDE(PropData.qIMsgs, MsgType.Proprietary_0x28, Prop280C);


                        // Searches the whole capture, not just the phase, for a decoded PP_TX. An
                        // earlier PP_TX gives NA, a later one gives PASS, and none leaves the row
                        // out.
                        QIMsg PP_TX_Message = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs, MsgType.RxProprietary, MsgDecodedEnum.Proprietary12, -1);
                        if (PP_TX_Message != null)
                        {
                           if(PP_TX_Message.dStartTime < Prop280C.dStartTime)
                           {
                              tReceivedMsgsInRedSIgnatureLoad.UpdateTestResult(TestResult.NA);
                              tReceivedMsgsInRedSIgnatureLoad.UpdateTestDesc("Received PP_TX from BSUT, before Request_PP_TX is sent from Tester");
                           }
                           else
                           {
                              tReceivedMsgsInRedSIgnatureLoad.UpdateTestResult(TestResult.PASS);
                              tReceivedMsgsInRedSIgnatureLoad.UpdateTestDesc("Received PP_TX from BSUT, After sending Request_PP_TX from Tester");
                           }
                           qITest.AddTest(tReceivedMsgsInRedSIgnatureLoad);
                        }


                        
                        
                     }
                     else
                     {
                        testObjPropReq.UpdateTestResult(TestResult.FAIL);
                        testObjPropReq.UpdateTestDesc("Tester failed to Request_PP_TX, verify the setup and rerun.");
                        qITest.AddTest(testObjPropReq);
                     }

                     // Proprietary paclet  
                     QIMsg responceOfProp2801 = null;
                     // The Request_TX_Type packet is looked up by the same decoded type with a
                     // different selector.
                     QIMsg Prop2801 = ObjComm.objhelper.GetExpectedQIMessage(PropData.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.Rx_START_PP_TX, 1);
                     if (Prop2801 != null)
                     {
                        // The window runs from Request_PP_TX to Request_TX_Type, inclusive, and
                        // passes at 10 or more control errors.
                        List<QIMsg> QListmsgs4 = PropData.qIMsgs.FindAll(x => x.dStartTime >= Prop280C.dStartTime && x.dStartTime <= Prop2801.dStartTime && x.msgType == MsgType.ControlError);
                        if (QListmsgs4.Count >= 10)
                        {
                           testObjRespMsg.UpdateTestResult(TestResult.PASS);
                           testObjRespMsg.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                           ModuleHelper.Map_TestResult_Index_Timing(testObjRespMsg, QListmsgs4.First().GlobalPktIndex, QListmsgs4.First().dStartTime, QListmsgs4.Last().dStopTime);
                           qITest.AddTest(testObjRespMsg);
                        }
                        else
                        {
                           testObjRespMsg.UpdateTestResult(TestResult.FAIL);
                           testObjRespMsg.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                           qITest.AddTest(testObjRespMsg);
                        }

                        tObjTx_Type.UpdateTestResult(TestResult.PASS);
                        tObjTx_Type.UpdateTestDesc("Tester sent Request_TX_Type at " + ModuleHelper.FormatTime(Prop2801.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(tObjTx_Type, Prop2801.GlobalPktIndex, Prop2801.dStartTime, Prop2801.dStopTime);
                        qITest.AddTest(tObjTx_Type);

                        // This reply, or null, drives the Request_TX_Type verdict below.
                        responceOfProp2801 = ObjComm.objhelper.GetQImessageResponse_PPDE(PropData.qIMsgs, MsgType.Proprietary_0x28, Prop2801);
                     }
                     else
                     {
                        tObjTx_Type.UpdateTestResult(TestResult.FAIL);
                        tObjTx_Type.UpdateTestDesc("Tester failed to Request_TX_Type, verify the setup and rerun.");
                        qITest.AddTest(tObjTx_Type);
                     }



                     // Responce for Proprietary with PP_TX
                     if (PPTXMsg == null)
                     {
                        tObjProp.UpdateTestResult(TestResult.FAIL);
                        tObjProp.UpdateTestDesc("No Response is observed for Request_PP_TX");
                        
                     }
                     else
                     {
                        if (PPTXMsg.msgType == MsgType.RxProprietary)
                        {
                           tObjProp.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                           tObjProp.UpdateTestResult(TestResult.NA);
                        }
                        tObjProp.UpdateTestDesc(string.Format("Response observed for Request_PP_TX is {0} at {1}", PPTXMsg.msgType, ModuleHelper.FormatTime(PPTXMsg.dStartTime)));
                        ModuleHelper.Map_TestResult_Index_Timing(tObjProp, PPTXMsg.GlobalPktIndex, PPTXMsg.dStartTime, PPTXMsg.dStopTime);
                     }
                     qITest.AddTest(tObjProp);

                     //Response for Request_TX_Type responceOfProp2801

                     if (check == DialogResult.Yes)
                     {
                        if (responceOfProp2801 == null)
                        {
                           TObjTXType.UpdateTestResult(TestResult.FAIL);
                           TObjTXType.UpdateTestDesc("No Response is observed for Request_TX_Type");
                           
                        }
                        else
                        {
                           if (responceOfProp2801.msgType == MsgType.RxTxType || responceOfProp2801.msgType == MsgType.RxProprietary)
                           {
                              TObjTXType.UpdateTestResult(TestResult.PASS);

                           }
                           else
                           {
                              TObjTXType.UpdateTestResult(TestResult.NA);

                           }
                           TObjTXType.UpdateTestDesc(string.Format("Response observed for Request_TX_Type is {0} at {1}", responceOfProp2801.msgType, ModuleHelper.FormatTime(responceOfProp2801.dStartTime)));
                           ModuleHelper.Map_TestResult_Index_Timing(TObjTXType, responceOfProp2801.GlobalPktIndex, responceOfProp2801.dStartTime, responceOfProp2801.dStopTime);
                        }
                        qITest.AddTest(TObjTXType);
                     }
                     else
                     {
                        // No branch, with inverted verdicts: no reply gives PASS, a TX_Type or
                        // proprietary reply gives NA, and anything else gives FAIL.
                        if (responceOfProp2801 == null)
                        {
                           TObjTXType.UpdateTestResult(TestResult.PASS);
                           TObjTXType.UpdateTestDesc("No Response is observed for Request_TX_Type");

                        }
                        else
                        {
                           if (responceOfProp2801.msgType == MsgType.RxTxType || responceOfProp2801.msgType == MsgType.RxProprietary)
                           {
                              TObjTXType.UpdateTestResult(TestResult.NA);

                           }
                           else
                           {
                              TObjTXType.UpdateTestResult(TestResult.FAIL);

                           }
                           TObjTXType.UpdateTestDesc(string.Format("Response observed for Request_TX_Type is {0} at {1}", responceOfProp2801.msgType, ModuleHelper.FormatTime(responceOfProp2801.dStartTime)));
                           ModuleHelper.Map_TestResult_Index_Timing(TObjTXType, responceOfProp2801.GlobalPktIndex, responceOfProp2801.dStartTime, responceOfProp2801.dStopTime);
                        }
                        qITest.AddTest(TObjTXType);
                     }

                  }
                  else
                  {
                     // Without a load step no timing window exists, so no further rows are
                     // produced.
                     testObjLoad.UpdateTestResult(TestResult.FAIL);
                     testObjLoad.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                     qITest.AddTest(testObjLoad);
                  }
               }

            }
            else
            {

               // Testresult results
               testObjVreg.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.");
               // Reached when no matching phase exists; the failure is reported under the
               // regulation row.
               testObjVreg.UpdateTestResult(TestResult.FAIL);
               qITest.AddTest(testObjVreg);
            }

         }
         catch (Exception ex)
         {
            // Exceptions are only logged with the test id. Rows added before the throw stay in
            // qITest, and false is still returned.
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
         }
         return retVal;
      }
      /// <summary>
      /// Builds the two status elements watched during capture, ConfigureId and then
      /// Proprietary_0x28. Each carries operator texts for when it is seen and when it is not yet
      /// seen.
      /// </summary>
      public StatusMessage AddStatusMsgs()
      {
         List<StatusMessageElement> StatusmesList = new List<StatusMessageElement>();
         

         StatusMessageElement stmObj1 = new StatusMessageElement(MsgType.ConfigureId, false, 1, MsgDecodedEnum.NotApplicable);
         stmObj1.strReceivedExpData = "Tester established communication with BSUT.";
         stmObj1.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
         StatusmesList.Add(stmObj1);


         StatusMessageElement stmObj2 = new StatusMessageElement(MsgType.Proprietary_0x28, false, 2, MsgDecodedEnum.NotApplicable);
         stmObj2.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
         stmObj2.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
         StatusmesList.Add(stmObj2);
         

         return new StatusMessage(StatusmesList, 2);
      }

      #endregion Methods
   }
}
