/*
 * Runs one negative compliance case in which the tester sends ADT/3e packets
 * (MsgType.AuxiliaryDataTransport_4) during the ping phase, then grades the captured traffic.
 * ExecuteTestcase configures the tester with payload 0x36, waits for messages and stores a single
 * QIvalidationhelper. ValidateTest reads that first helper and adds up to four numbered
 * sub-results to the case's result object: ADT packet seen, spacing of consecutive ADT packets,
 * T_terminate to a Pickup phase with a CFG packet, and absence of an SRQ/GP request in the
 * preceding Req phase. ExecuteTestcase must run first, or validation reports a capture failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
  internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_011 : iTestCase
  {
    #region Constructor
    /// <summary>
    /// Takes the tester communication object from QI_TesterCommCfg.GetTesterCommCfgObject and
    /// starts with an empty capture list, so validating before executing sees a count of zero.
    /// </summary>
    public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_011()
    {
      m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
      _qivalidation = new List<QIvalidationhelper>();
    }

    private QI_TesterCommCfg m_ObjComm = null;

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

    TestCaseDetails testObj = null;

    /// <summary>
    /// Captured message sets; ExecuteTestcase appends one per selected run and ValidateTest only
    /// ever reads the entry at index 0.
    /// </summary>
    List<QIvalidationhelper> _qivalidation = null;

    public List<QIvalidationhelper> qIvalidationhelpers
    {
      get { return _qivalidation; }
      set { _qivalidation = value; }
    }
    #endregion

    #region Test Case details
    /// <summary>
    /// Start_Service and Stop_Service bracket the run using the test id. When the case is not
    /// selected nothing is sent or captured and the list is left as it was. bStatus is never set,
    /// so this returns false and the outcome is carried by the result object.
    /// </summary>
    public bool ExecuteTestcase()
    {
      bool bStatus = false;
      ObjComm.Start_Service(testCase.TestId.ToString(), null);
      if (testCase.TestResultObject.m_IsSelected)
      {
        //         Configure Tester
        List<byte> PayloadData = new List<byte>() { 0x36 };
        // Payload is the byte 0x36 followed by whatever UpdatePayload returns for that same byte.
        PayloadData.AddRange(ObjComm.objhelper.UpdatePayload(0x36));
        // Clears tester state left by an earlier case before StartTestCase_V_1_3 loads this one.
        ObjComm.objTester.ClearPrevTestCase();
        // Starts in the load detection section with a MOVING_6_78 coil. The next call sets
        // packet-to-packet timing to 78 minus the ADT/3 packet length, e.g. a length of 20 leaves
        // 58.
        ObjComm.StartTestCase_V_1_3(5, CoilType.MOVING_6_78, SectionID.eLOAD_DETECTION, false, false, PayloadData);
        //Send ADT/3 packets for 1min
        ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_3_Pkt_length);
        // The operator aligns on the TPR_MP1 coil first, then after WaitFor(500) is asked to click
        // for calibration with the MOVING_6_78 coil.
        ObjComm.Pol_UserInteractions(TestAction.WaitForProperAlignmentandClick, CoilType.TPR_MP1);
        ObjComm.WaitFor(500);
        ObjComm.Pol_UserInteractions(TestAction.ClickForCalibration, CoilType.MOVING_6_78);
        //Capture Msg
        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
        // waitforvalidMsgs above is given the one-minute delay and the prompts from AddStatusMsgs;
        // the messages it collected are stored here as the helper ValidateTest reads.
        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MOVING_6_78));
      }
      ObjComm.Stop_Service(testCase.TestId.ToString(), null);
      return bStatus;
    }

    /// <summary>
    /// In manual mode nothing is graded and false is returned; otherwise an empty capture list
    /// fails the whole case with a setup message.
    /// </summary>
    public bool ValidateTest()
    {
      bool bStatus = false;
      if (!ModuleHelper.IsManualMode)
      {
        if (qIvalidationhelpers.Count > 0)
        {
          bStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
          // Writes the object's current TestResult back through UpdateTestResult once the
          // sub-results have been added.
          testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
        }
        else
        {
          testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
          testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
        }
      }
      return bStatus;
    }

    /// <summary>
    /// Everything depends on the first Ping phase: without it only the ADT result is added, as
    /// FAIL. With it, the ADT, consecutive-timing and T_terminate results are added only when an
    /// ADT/3e packet is found, while the SRQ result is added either way. Exceptions are only
    /// logged, so sub-results added before the throw remain.
    /// </summary>
    public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
    {
      bool bStatus = false;
      try
      {
        QITestResult qIADTPkt = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/3e packet", 1);
        QITestResult qIT_terminate = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
        QITestResult qISRQ = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
        QITestResult qIConsecutiveADT_3_pkt = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

        Phase_Type eSubtest1 = Phase_Type.Ping_Phase;
        // The Ping phase's index anchors the later lookups of the Pickup phase after it and the
        // Req phase before it.
        QIPhaseControl qiphasesubtest3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, eSubtest1);
        if (qiphasesubtest3 != null)
        {
          QIMsg qIMsgADT_3e = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphasesubtest3, MsgType.AuxiliaryDataTransport_4);
          if (qIMsgADT_3e != null)
          {
            qIADTPkt.UpdateTestResult(TestResult.PASS);
            qIADTPkt.UpdateTestDesc("Tester sent ADT/3e packet at " + ModuleHelper.FormatTime(qIMsgADT_3e.dStartTime));
            ModuleHelper.Map_TestResult_Index_Timing(qIADTPkt, qIMsgADT_3e.GlobalPktIndex, qIMsgADT_3e.dStartTime, qIMsgADT_3e.dStartTime);
            qITest.AddTest(qIADTPkt);

            //check again
            List<QIMsg> listAuxpackets = qiphasesubtest3.qIMsgs.FindAll(x => x.msgType == MsgType.AuxiliaryDataTransport_4);
            // Repeats the search over every ADT/3e packet in the phase: the last one becomes the
            // reference passed to GetT_terminate, the first sets the index and time shown for the
            // consecutive-packet result.
            if (listAuxpackets.Count > 0)
            {
              qIMsgADT_3e = listAuxpackets.Last();
              ModuleHelper.Map_TestResult_Index_Timing(qIConsecutiveADT_3_pkt, listAuxpackets.First().GlobalPktIndex, listAuxpackets.First().dStartTime, listAuxpackets.First().dStartTime);
            }
            else
              qIMsgADT_3e = null;

            ObjComm.objhelper.UpdateConsecutivePacketsDescription(qIConsecutiveADT_3_pkt, listAuxpackets);
            // The helper receives 60 and 20 as the limits for judging the ADT packet sequence.
            ObjComm.objhelper.ValidateConsecutivePacketTiming(qIConsecutiveADT_3_pkt, listAuxpackets, 60, 20);

            qITest.AddTest(qIConsecutiveADT_3_pkt);

            //Next Transition to Detach Phase
            QIPhaseControl qiphasedetach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Pickup, qiphasesubtest3.index, 1);
            // The lookup above asks for a Pickup phase after the Ping phase's index; if none
            // exists T_terminate fails with the detach message.
            if (qiphasedetach != null)
            {
              //Capture Negotiation

              //Get Negotation packet, below function helps you get req packet type from any qiphase object
              QIMsg Neg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphasedetach, MsgType.CFG_V20x);
              // A Pickup phase without a CFG packet gives FAIL.
              if (Neg == null)
              {
                qIT_terminate.UpdateTestDesc("CFG packet not found in the Pickup phase, T_terminate cannot be measured");
                qIT_terminate.UpdateTestResult(TestResult.FAIL);
              }
              else
              {
                // GetT_terminate receives the CFG packet and the last ADT/3e packet and sets
                // qIT_terminate; the check below can only overwrite that with FAIL.
                ObjComm.objhelper.GetT_terminate(qIT_terminate, Neg, qIMsgADT_3e);
                //Required to calculate Timing
                double dTerminate = Neg.dStartTime;

                /// if the packet type is going to be same always, we can hardcode like below
                //CF_2[1]    FOD  3Q has been seen from BSUT (in response of ADT-3o/3e) when there is FOD on BSUT
                QIMsg FwdPowerfree_ntf_QIMsgNAK = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false,
                  MsgType.Proprietary_CF2, MsgCategory.FDO_Proprietary, 0, Neg.iMsgInd);
                // The preceding lookup searches the whole capture, not only the Pickup phase, for
                // a Proprietary_CF2 message relative to the CFG packet's message index; if none is
                // found the time is null.
                double? dT_Minus1min = FwdPowerfree_ntf_QIMsgNAK?.dStartTime;

                // A null CF2 time makes the difference null and the comparison false, so no FAIL
                // is set and the null message is never dereferenced. Example: CF2 at 10.0 and CFG
                // at 75.0 give 65, which exceeds 60 and fails.
                double? dTflags_delta = dTerminate - dT_Minus1min;
                double T1_Min = 60;
                if (dTflags_delta > T1_Min)
                {
                  qIT_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                  qIT_terminate.UpdateTestResult(TestResult.FAIL);
                  ModuleHelper.Map_TestResult_Index_Timing(qIT_terminate, Neg.GlobalPktIndex, Neg.dStartTime, FwdPowerfree_ntf_QIMsgNAK.dStartTime);
                }
              }
              qITest.AddTest(qIT_terminate);
            }
            else
            {
              qIT_terminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
              // A missing Pickup phase gives FAIL.
              qIT_terminate.UpdateTestResult(TestResult.FAIL);
              qITest.AddTest(qIT_terminate);
            }

          }
          else
          {
            qIADTPkt.UpdateTestResult(TestResult.FAIL);
            qIADTPkt.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
            qITest.AddTest(qIADTPkt);
          }

          // Runs whenever the Ping phase exists, even if no ADT packet was found, and takes the
          // Req phase before it.
          QIPhaseControl qiphasesrq = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Req, qiphasesubtest3.index);

          if (qiphasesrq != null)
          {
            List<QIMsg> listsrqpackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphasesrq.qIMsgs, MsgType.CC_SRQ_V1x);
            QIMsg qIdatapacket = null;
            // Stops at the first SRQ packet whose PT_Request_CF_30 element decodes to 1, recording
            // its time on the SRQ result.
            foreach (QIMsg qIMsg in listsrqpackets)
            {
              QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.PT_Request_CF_30);
              if (qIMsgElement.DecodedVal == 1)
              {
                qIdatapacket = qIMsg;
                //updating the test log
                qISRQ.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qIdatapacket.dStartTime));
                ModuleHelper.Map_TestResult_Index_Timing(qISRQ, qIdatapacket.GlobalPktIndex, qIdatapacket.dStartTime, qIdatapacket.dStartTime);
                break;
              }
            }
            // validate
            if (qIdatapacket != null)
              qISRQ.UpdateTestResult(TestResult.FAIL);
            else
            {
              // Finding such a request fails the SRQ check; finding none passes it as replaced by
              // ADT packets.
              qISRQ.UpdateTestResult(TestResult.PASS);
              qISRQ.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
            }
          }
          else
          {
            // No Req phase before the Ping phase also counts as PASS.
            qISRQ.UpdateTestResult(TestResult.PASS);
            qISRQ.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
          }
          qITest.AddTest(qISRQ);
        }
        else
        {
          qIADTPkt.UpdateTestResult(TestResult.FAIL);
          qIADTPkt.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
          qITest.AddTest(qIADTPkt);
        }

      }
      catch (Exception ex)
      {
        // Only logs; qITest keeps the sub-results added before the exception and its own result is
        // not changed here.
        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG_ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
      }
      return bStatus;
    }

    /// <summary>
    /// Builds the one-element status list handed to waitforvalidMsgs: an expected
    /// AuxiliaryDataTransport_4 message, with the operator texts for when it is or is not yet seen.
    /// </summary>
    public StatusMessage AddStatusMsgs()
    {
      List<StatusMessageElement> objlisttype = new List<StatusMessageElement>();

      StatusMessageElement objStatusMessageElement0 = new StatusMessageElement(
          MsgType.AuxiliaryDataTransport_4,
          false, 1, MsgDecodedEnum.PT_UnknownValues, null)
      {
        strReceivedExpData = "Tester sent ADT/3e data packet.",
        strNotreceivedExpData = "Tester yet to send ADT/3e data packet, please adjust the coil!"
      };
      objlisttype.Add(objStatusMessageElement0);
      return new StatusMessage(objlisttype, 1);
    }
    #endregion
  }
}
