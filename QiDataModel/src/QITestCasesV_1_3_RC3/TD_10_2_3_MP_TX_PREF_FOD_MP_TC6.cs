/*
 * Runs a foreign-object-heating test on a base station with the Extended profile, then checks the
 * FOD packets the tester sent during negotiation. ExecuteTestcase asks the operator to set up the
 * probes and the object, then calls RUN_Load repeatedly until it reports a final outcome. Between
 * runs the load current in MaxLoad steps down by 50 after each cool-down. Each run opens a capture
 * named from the test ID plus the icount run counter. ValidateTest renames the last capture and
 * checks the FOD packet values against the coil's Q factor and resonance frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
  /// <summary>
  /// Test case driven through the iTestCase members: the test case, comm configuration and
  /// validation helper list are exposed as settable properties.
  /// </summary>
  public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC6 : iTestCase
  {
    #region global_variable
    private QI_TesterCommCfg m_ObjComm = null;
    private TestCaseDetails testObj = null;
    private List<QIvalidationhelper> _qivalidation = null;
    /// <summary>
    /// Load current in mA for the next run; RUN_Load lowers it by 50 after each cool-down and
    /// finishes once it drops below 400.
    /// </summary>
    private int MaxLoad = 1000;
    /// <summary>
    /// Run counter appended to the test ID to name each capture, so RUN_Load and ValidateTest must
    /// use the same value.
    /// </summary>
    private int icount = 0;
    #endregion


    #region Constructor and Variables
    public TD_10_2_3_MP_TX_PREF_FOD_MP_TC6()
    {
      m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
      _qivalidation = new List<QIvalidationhelper>();
    }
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

    #endregion

    #region Execute_Validate_TestCases

    /// <summary>
    /// This method will execute the test case.
    /// </summary>
    public bool ExecuteTestcase()
    {
      bool blnRes = false;
      // Only the Extended profile runs the test; any other profile is recorded as not applicable
      // without contacting the tester.
      if (QIHelper._dutProfile == DutProfile.Extended)
      {
        // Temperature streaming must be on before RUN_Load, which treats a disabled stream as a
        // setup failure.
        FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
        QIHelper.IsFODTestEnabled = true;
        FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
          ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly,
                     true, null, false);
        if (testCase.TestResultObject.m_IsSelected)
        {
          WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please place RFO#3 in between TPR#7 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
          if (reply.ResponseButton == ResponseButton.OK)
          {
            ModuleHelper.IsSkip_testCase = false;
            // RUN_Load returns false only after a cool-down the operator confirmed, so the loop
            // repeats at the lowered load until a final result or an abort.
            while (true)
            {
              if (RUN_Load(testCase.TestResultObject, CoilType.TPR_7, 80))
                break;
            }
            // Messages gathered across the runs are stored as the first helper, which ValidateTest
            // reads through index 0.
            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR1));
          }
        }
        // Streaming is switched off on every path of the Extended branch, including when the test
        // is not selected or the prompt is not answered with OK.
        FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
      }
      else
      {
        testObj.TestResultObject.UpdateTestResult(TestResult.NA);
        testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
      }
      return blnRes;



    }

    /// <summary>
    /// Runs one load step and returns true when the test outcome is final, false when the load was
    /// lowered and another run is needed. The capture is started before the thermomux check, and
    /// each final branch stops it under the same name.
    /// </summary>
    public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
    {
      bool blnRes = false;

      // Incremented first so this run's capture name is unique and matches the Stop_Service calls
      // below.
      icount++;
      List<MeasurementChannels> channels = new List<MeasurementChannels>() { MeasurementChannels.DP, MeasurementChannels.DM, MeasurementChannels.PWR, MeasurementChannels.PWRRCV, MeasurementChannels.FO, MeasurementChannels.FORCV };
      ObjComm.Start_Service(testCase.TestId + icount.ToString(), channels, true, 495);
      // Both streaming and live thermomux data are needed; without them the run ends as a setup
      // failure.
      if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
      {
        ObjComm.objTester.ClearPrevTestCase();
        ObjComm.objTester.CoilSelection(CoilType.TPR_7, true);
        ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
        ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
        // Cleared after ExecuteTestcase set it, so the flag is true during the operator prompts
        // and false during the run.
        QIHelper.IsFODTestEnabled = false;
        // Makes the data manager track the peak temperature, which is read and switched off after
        // the wait below.
        FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
        ObjComm.StartTestCase_V_1_3(3, CoilType.TPR_7, SectionID.A5, true, false);
        // Load resistance derived from the current, e.g. MaxLoad 1000 gives 5000, MaxLoad 950
        // gives 5263 after the int cast, MaxLoad 350 gives 14285.
        ObjComm.objTester.FullLoadResistance(true, (int)((5000.0 / MaxLoad) * 1000.0));

        // Blocks for up to ten minutes with maxtemp as the temperature limit; the flags checked
        // below may be raised by the helper during this wait.
        bool isFODResult = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
        // Peak temperature of this run, kept in a one-element list so Max() below returns it.
        double tempval = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
        List<double> igbtTemperature = new List<double>();
        FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
        igbtTemperature.Add(tempval);

        QITestResult qnew = new QITestResult("FOD Temperature check");
        ModuleHelper.IsTestcasesavin = false;
        // An over-temperature stop takes priority over every other outcome; the flag is reset so
        // later runs start clean.
        if (ModuleHelper.fodReachedMaxTemp)
        {
          ModuleHelper.fodReachedMaxTemp = false;
          ObjComm.Stop_Service(testCase.TestId + icount.ToString());
          qITestResult.UpdateTestResult(TestResult.FAIL);
          qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)");
          return true;
        }

        #region DigitalPingMaxRetryExceeds
        else if (ModuleHelper.DigitalPingMaxRetry)
        {
          ModuleHelper.DigitalPingMaxRetry = false;
          ObjComm.Stop_Service(testCase.TestId + icount.ToString());
          qITestResult.TestResult = TestResult.NA;
          qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
          return true;
        }
        #endregion DigitalPingMaxRetryExceeds
        else if (isFODResult)
        {
          #region TestCase Passed and result shown in last from 500mA to 1000mA
          // Only the final step records the temperature; at 1000 with steps of 50, the run at 400
          // still cools down and the run at 350 finishes.
          if (MaxLoad < 400)
          {
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            double actualMaxTemp = igbtTemperature.Max();
            if (actualMaxTemp <= maxtemp)
            {
              qnew.UpdateTestResult(TestResult.NA);
              qnew.UpdateTestDesc("FO reached Max temperature of :" + actualMaxTemp.ToString("##.###") + " °C" + ", Spec Limit is [ <" + maxtemp + " °C]");
            }
            else
            {
              qnew.UpdateTestResult(TestResult.FAIL);
              qnew.UpdateTestDesc("FO reached Max temperature of :" + actualMaxTemp.ToString("##.###") + " °C" + " , Spec Limit is [ <" + maxtemp + " °C]");
            }
            qITestResult.AddTest(qnew);
            blnRes = true;
            return blnRes;
          }
          #endregion TestCase Passed and result shown in last from 500mA to 1000mA
          #region TestCase Passed and result shown in 1000mA
          else
          {
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            DialogResult res = DialogResult.None;

            // MaxLoad is shown to the operator as the current at which power was removed.
            res = CoolDownFOD(MaxLoad);
            // OK lowers the load and falls through to return false, so ExecuteTestcase runs again;
            // Cancel records an abort and ends the loop.
            if (res == DialogResult.OK)
              MaxLoad -= 50;
            else
            {
              qnew.UpdateTestResult(TestResult.CompliancyNotapplicable);
              qnew.UpdateTestDesc("Test aborted !");
              qITestResult.AddTest(qnew);
              blnRes = true;
              return blnRes;
            }
          }
          #endregion
        }
        else
        {
          // No FOD result: the run still counts as reaching power transfer if configuration-phase
          // FSK messages were captured or a TX timeout was immediately followed by an RX timeout.
          ObjComm.Stop_Service(testCase.TestId + icount.ToString());
          var filteredMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.FSK_Message && x.phaseType == Phase_Type.Configuration);
          QIMsg qiTimeoutMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.TX_Timeout);
          bool recivieTimeout = false;
          if (qiTimeoutMsg != null)
          {
            var res = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, qiTimeoutMsg, false, MsgDecodedEnum.FSK_Packet_Code);
            if (res?.msgType == MsgType.RX_Timeout)
              recivieTimeout = true;
          }
          if (filteredMsgs.Count > 0 || recivieTimeout)
          {
            double actualMaxTemp = igbtTemperature.Max();
            if (actualMaxTemp <= maxtemp)
            {
              qnew.UpdateTestResult(TestResult.NA);
              qnew.UpdateTestDesc("FO reached Max temperature of :" + actualMaxTemp.ToString("##.###") + " °C" + ", Spec Limit is [ <" + maxtemp + " °C]");
            }
            else
            {
              qnew.UpdateTestResult(TestResult.FAIL);
              qnew.UpdateTestDesc("FO reached Max temperature of :" + actualMaxTemp.ToString("##.###") + " °C" + " , Spec Limit is [ <" + maxtemp + " °C]");
            }

          }
          else
          {
            AssersionMsg aser;
            // A coil-not-aligned assertion from the tester makes the failure a compliance fail;
            // otherwise the entry is marked NA.
            aser = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.Coil_Not_Aligned.ToString());
            if (aser != null)
              qnew.UpdateTestResult(TestResult.CompliancyFail);
            else
              qnew.UpdateTestResult(TestResult.NA);
            qnew.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
          }
          qITestResult.AddTest(qnew);
          blnRes = true;
          return blnRes;


        }
      }
      else
      {
        // A missing thermomux stream is final, so the loop in ExecuteTestcase stops instead of
        // retrying.
        blnRes = true;

        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
        qITestResult.UpdateTestResult(TestResult.CompliancyFail);
        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
        return blnRes;
      }
      return blnRes;

    }

    /// <summary>
    /// Asks the operator to let the object cool before the next load step; OK continues and Cancel
    /// skips the rest of the test. The thermomux is re-enabled first if its data stopped.
    /// </summary>
    public DialogResult CoolDownFOD(double cutOffCurrent)
    {
      DialogResult result = DialogResult.Cancel;
      if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
        ObjComm.objTester.ConfigureThermoMux(true);
      result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA "
         + "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
         ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
      return result;
    }

    /// <summary>
    /// Status shown while waiting in RUN_Load: one expected FSK packet, with the texts to display
    /// once communication with the base station is seen or while it is still missing.
    /// </summary>
    public StatusMessage AddStatusMsgs()
    {
      List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
      StatusMessageElement recProp = new StatusMessageElement(MsgType.FSK_Message, false, 1, MsgDecodedEnum.FSK_Packet_Code);
      recProp.strReceivedExpData = "Tester established Communication with BSUT.";
      recProp.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
      statusMessages.Add(recProp);
      return new StatusMessage(statusMessages, 1);
    }

    /// <summary>
    /// Renames the last run's capture, named with the final icount, back to the plain test ID;
    /// errors are only logged, and the method returns false.
    /// </summary>
    public bool ValidateTest()
    {
      bool blnRes = false;
      try
      {
        ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
      }
      catch (Exception ex)
      {
        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors, testCase.TestId + " -> ValidateTest()" + ex);
      }
      return blnRes;
    }

    /// <summary>
    /// Checks the FOD packets from negotiation phase 0 of the given helper's phase data, but
    /// decides whether any messages exist from the first stored helper. The result goes into a
    /// single FOD sub-result added to itest.
    /// </summary>
    public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
    {
      bool blnRes = false;
      List<QIMsg> name = qIvalidationhelpers[0].qIMsgs;
      QITestResult fodTest = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
      QIProtocolTimeParams timimg = new QIProtocolTimeParams();
      if (name.Count > 0)
      {
        // Reference values for TPR_7 against which the packet values are compared.
        double fodVal = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_7);
        double rfVal = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_7);

        #region Config0 PhaseValidation
        QIPhaseControl qIPhase0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0,
                                          MsgType.Prop);
        if (qIPhase0 != null)
        {
          List<QIMsg> fods = new List<QIMsg>();
          // Separate lookups for the last packet of FOD type 0 and type 1, so either may be
          // missing without the other.
          QIMsg fod0 = (ObjComm.objhelper.GetExpectedLastQIMessage(qIPhase0.qIMsgs, MsgType.TX_Timeout, MsgDecodedEnum.FOD_Type, 0, -1));
          QIMsg fod1 = (ObjComm.objhelper.GetExpectedLastQIMessage(qIPhase0.qIMsgs, MsgType.TX_Timeout, MsgDecodedEnum.FOD_Type, 1, -1));
          if (fod0 != null)
            fods.Add(fod0);
          if (fod1 != null)
            fods.Add(fod1);
          if (fods.Count > 0)
          {
            foreach (QIMsg item in fods)
            {
              QIMsgElement fodel = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FOD_Type);
              // Type 0 carries the Q-factor value, type 1 the resonance-frequency value; any other
              // type leaves fodTest unchanged.
              if (fodel?.DecodedVal == 0)
              {
                // Expected value is the Q factor lowered by 10 percent and rounded, e.g. 50 gives
                // 45, accepting 44 through 46.
                var fodvalint = ObjComm.objhelper.nearestNumberToDouble(fodVal - (fodVal * 10 / 100));
                QIMsgElement qmsce = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FOD_QF_Value);
                // If the value element is missing, both lifted comparisons are false, so the
                // packet is marked NA rather than failed.
                if ((qmsce?.DecodedVal < fodvalint - 1) || (qmsce?.DecodedVal > fodvalint + 1))
                  fodTest.UpdateTestResult(TestResult.CompliancyFail);
                else
                  fodTest.UpdateTestResult(TestResult.NA);
                fodTest.UpdateTestDesc("Tester set FOD/QF value to " + qmsce?.DecodedVal.ToString("#0.##"));
              }
              else if (fodel?.DecodedVal == 1)
              {
                // Expected value is the resonance frequency raised by 2 percent and rounded, e.g.
                // 100 gives 102, accepting 101 through 103.
                int rfvalint = ObjComm.objhelper.nearestNumberToDouble(rfVal + (rfVal * 2 / 100));
                QIMsgElement qmsce = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FOD_QF_Value);
                if ((qmsce?.DecodedVal < rfvalint - 1) || (qmsce?.DecodedVal > rfvalint + 1))
                  fodTest.UpdateTestResult(TestResult.CompliancyFail);
                else
                  fodTest.UpdateTestResult(TestResult.NA);
                fodTest.UpdateTestDesc("Tester set FOD/RF value to " + qmsce?.DecodedVal.ToString("#0.##"));
              }
            }
          }
          else
          {
            fodTest.UpdateTestResult(TestResult.CompliancyFail);
            fodTest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
          }
        }
        else
        {
          fodTest.UpdateTestResult(TestResult.CompliancyFail);
          fodTest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
        }
        #endregion

        itest.AddTest(fodTest);

      }
      else
      {
        fodTest.UpdateTestResult(TestResult.CompliancyFail);
        fodTest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

        itest.AddTest(fodTest);
      }
      return blnRes;
    }

    #endregion

  }
}
