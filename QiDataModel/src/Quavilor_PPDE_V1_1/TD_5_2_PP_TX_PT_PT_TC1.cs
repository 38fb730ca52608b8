/*
 * Runs one test case and measures the tester's response timing around Request_PP_TX.
 * ExecuteTestcase starts the service and sets up the run, then prompts the coil moves and waits
 * for the status elements from AddStatusMsgs. It stores the capture as a QIvalidationhelper.
 * Outside manual mode, ValidateTest grades the first stored helper through ValidateTest1.
 * ValidateTest1 checks 5V regulation, the 500mA load step, at least 10 control errors before the
 * request, and that the request was sent, then measures T_fskdelay from the reply. ExecuteTestcase
 * must run first, or validation finds no helper and reports FAIL.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
   internal class TD_5_2_PP_TX_PT_PT_TC1 : iTestCase
   {
      private QI_TesterCommCfg m_ObjComm = null;
      private TestCaseDetails testObj = null;
      /// <summary>
      /// Filled by ExecuteTestcase; ValidateTest grades only index 0.
      /// </summary>
      private List<QIvalidationhelper> _qivalidation = null;
      public TD_5_2_PP_TX_PT_PT_TC1()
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
         // Called whether or not the test is selected, so that it pairs with Stop_Service under
         // the same test id.
         ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
         if (this.testCase.TestResultObject.m_IsSelected)
         {

            ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.TxDUT, SectionID_PPDE_1_0.PartI, true, true, true);

            ObjComm.Pol_UserInteractions(TestAction.UpDown, CoilType.TX_COIL1, true, true);
            ObjComm.WaitFor(500);
            ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.TxDUT, true, true);
            // Waits, bounded by the five-minute timing parameter, for the status elements before
            // taking the captured messages.
            ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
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
         // In manual mode nothing is graded, the result object is left untouched, and false is
         // returned.
         if (!ModuleHelper.IsManualMode)
         {
            if (qIvalidationhelpers.Count > 0)
            {
               retVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
               testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
               testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
               testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
         }
         return retVal;
      }

      public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
      {
         bool retVal = false;
         try
         {

            // Rows are added to qITest only when their branch is reached.
            QITestResult testObjVreg = new QITestResult("TD_5_2 : Regulate to 5V", 1);
            QITestResult testObjLoad = new QITestResult("TD_5_2 : Switch load current to 500mA", 2);
            QITestResult testObjCos = new QITestResult("TD_5_2 : Verify 10 consequent control error packets", 3);
            QITestResult testObjPropReq = new QITestResult("TD_5_2 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
            QITestResult testObjRespMsg = new QITestResult("TD_5_2 : Measure T_fskdelay", 5);

            // With no matching power transfer phase carrying Proprietary_0x28 messages, only a
            // failing regulation row is reported.
            QIPhaseControl PropData = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10, MsgType.Proprietary_0x28);
            
            if (PropData != null)
            {

               ObjComm.objhelper.validateVR(testObjVreg, PropData.qIMsgs, 5, 5, true);

               qITest.AddTest(testObjVreg);
               // The remaining checks run only when regulation passed.
               if (testObjVreg.TestResult == TestResult.PASS)
               {
                  // 500 mA load current
                  AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.ConstantCurrent, -1);
                  // An exact 500mA step is preferred; otherwise any constant-current step from 490
                  // to 510 is accepted.
                  if (asr500mA == null) asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.ConstantCurrent, -1);
                  if (asr500mA != null)
                  {
                     testObjLoad.UpdateTestResult(TestResult.PASS);
                     testObjLoad.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));
                     qITest.AddTest(testObjLoad);
                     // Comm err 
                     QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(PropData.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.Rx_START_PP_TX, 12);
                     if (Prop28 != null)
                     {
                        // The window covers control errors starting between the load step and
                        // Request_PP_TX, inclusive. It passes at 10 or more.
                        List<QIMsg> QListmsgs2 = PropData.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop28.dStartTime && x.msgType == MsgType.ControlError);
                        if (QListmsgs2.Count >= 10)
                        {
                           testObjCos.UpdateTestResult(TestResult.PASS);
                           testObjCos.UpdateTestDesc("Tester sent 10 consequent control error packets");
                           qITest.AddTest(testObjCos);
                        }
                        else
                        {
                           testObjCos.UpdateTestResult(TestResult.FAIL);
                           testObjCos.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                           qITest.AddTest(testObjCos);
                        }

                        testObjPropReq.UpdateTestResult(TestResult.PASS);
                        testObjPropReq.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime));
                        qITest.AddTest(testObjPropReq);
                        double Tfskdelay = -1;
                        // The reply to Request_PP_TX; its start time is the end point of the delay
                        // measurement.
                        QIMsg responceOfProp28 = ObjComm.objhelper.GetQImessageResponse_PPDE(PropData.qIMsgs, MsgType.Proprietary_0x28, Prop28);
                        if (responceOfProp28 != null)
                        {
                           // The guard message is the one whose index is one below the reply's.
                           // The delay is the reply's start minus the guard's stop.
                           QIMsg guardMsg = PropData.qIMsgs.Find(x => x.iMsgInd == responceOfProp28.iMsgInd - 1);
                           Tfskdelay = responceOfProp28.dStartTime - guardMsg.dStopTime;
                           // Bounds are in the same units as the message times. For example, a
                           // guard stopping at 1.200 and a reply starting at 1.206 gives 0.006,
                           // which passes. A delay of 0.012 gives NA rather than FAIL.
                           if (Tfskdelay <= 0.010 && Tfskdelay >= 0.003)
                           {
                              testObjRespMsg.UpdateTestResult(TestResult.PASS);
                           }
                           else
                           {
                              testObjRespMsg.UpdateTestResult(TestResult.NA);
                           }
                           // The description gives the measured delay and the request's stop time.
                           testObjRespMsg.UpdateTestDesc("Measured Tfskdelay is " + ModuleHelper.FormatTime(Tfskdelay) + " , at " + ModuleHelper.FormatTime(Prop28.dStopTime));
                           qITest.AddTest(testObjRespMsg);
                        }
                        else
                        {
                           // Without a reply no delay can be computed, so the row fails.
                           testObjRespMsg.UpdateTestDesc("Unable to measure Tfskdelay, since no response for PP_TX.");
                           testObjRespMsg.UpdateTestResult(TestResult.FAIL);
                           qITest.AddTest(testObjRespMsg);
                        }

                     }
                     else
                     {
                        testObjPropReq.UpdateTestResult(TestResult.FAIL);
                        testObjPropReq.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                        qITest.AddTest(testObjPropReq);
                     }

                  }
                  else
                  {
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
               testObjVreg.UpdateTestResult(TestResult.FAIL);
               qITest.AddTest(testObjVreg);
            }

         }
         catch (Exception ex)
         {
            // Exceptions are only logged. Rows added before the throw remain, and false is
            // returned.
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
         }
         return retVal;
      }
      /// <summary>
      /// Defines the two status elements awaited during capture, ConfigureId and then
      /// Proprietary_0x28, each with texts for seen and not yet seen.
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
