/*
 * Runs and grades one Qi tester compliance case in which the tester answers a base station's
 * Digital Ping with a captured sequence of proprietary 0x28, Signal Strength and proprietary 0x29
 * packets. ExecuteTestcase starts the service and a PPING_2 performance run, has the charging
 * surface removed and placed again, then either prompts the operator (manual mode) or waits for
 * the expected Signal Strength message, and stores the captured messages as a QIvalidationhelper.
 * ValidateSubtest2 turns that capture into four sub-results under the case result: 40 ms response
 * timing, 11-bit preamble, the Signal Strength checksum and the Tpingterm4 AC signal interval. In
 * manual mode ExecuteTestcase grades at once and sets m_bManualValidated; otherwise ValidateTest
 * does the grading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using System.Threading;
using Newtonsoft.Json;
namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_4_Test6a : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Set only in manual mode after a successful placement, once ExecuteTestcase has graded
        /// the capture; ValidateTest reads it.
        /// </summary>
        bool m_bManualValidated = false;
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
        public TD_5_3_2_4_Test6a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            try
            {
                // Stop_Service at the end of the method is still reached when the steps below
                // throw, because the catch block only logs.
                ObjComm.Start_Service(testObj.TestId);
                var msg = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                var xmsg = "Update Measured Tpingterm1 Time ";
                double DTpingterm1 = 0;
                // Cleared on each run so a flag left from an earlier manual run cannot stop a
                // later automatic run from being graded.
                m_bManualValidated = false;
                // An unselected case drives and captures nothing, so qIvalidationhelpers stays
                // empty and ValidateTest reports an OBSERVATION.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    msg = "Monitor Picoscope application and measure Tpingterm2 Time interval from header byte of Signal Strength to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values.";
                    xmsg = "Update Measured Tpingterm2 Time ";
                        DTpingterm1 = 0;

                        // Removal, a 500 ms pause and placement happen in this order; only the
                        // placement call's result, dwait, gates the prompt or wait step and the
                        // manual grading below.
                        ObjComm.StartTestCase((int)TestMode.PERFORMANCE, (int)Compliance_Test.PPING_2, CoilType.PRIMARY, false, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE_CHARGING_SURFACE, CoilType.PRIMARY);
                        ObjComm.WaitFor(500);
                        bool dwait = ObjComm.Pol_UserInteractions(TestAction.PLACE_CHARGING_SURFACE, CoilType.PRIMARY);
                       
                        if (dwait)
                        {
                        // Manual mode shows the measurement instructions to the operator;
                        // automatic mode instead waits, with the two-minute delay parameter, for
                        // the Signal Strength message that AddStatusMsgs6a describes.
                        if (ModuleHelper.IsManualMode)
                            FWAppObj.FWHost.ShowMessage(msg + xmsg, testObj.TestCaseEnum.ToString(),
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                        else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs6a());
                        // A skip chosen during the prompt or wait is stored as USER_SKIPPED, which
                        // ValidateTest later turns into SKIPPED instead of grading.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.USER_SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                        // The capture is stored even when placement failed, so ValidateTest grades
                        // whatever was captured rather than reporting that nothing was captured.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));

                    if (ModuleHelper.IsManualMode && dwait)
                    {
                        QITestResult res = testCase.TestResultObject;
                        // Manual mode validates here right after the prompt; ValidateTest then
                        // does not validate the same helper again.
                        ValidateSubtest2(res, qIvalidationhelpers[0], DTpingterm1);
                        m_bManualValidated = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the service is still stopped and the
                // method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ExecuteTest()" + ex);
            }

            this.ObjComm.Stop_Service(testObj.TestId);
            return bRetVal;
        }

        /// <summary>
        /// Grades the first stored capture unless the run was skipped or manual mode already graded
        /// it; with no capture at all the case result itself becomes an OBSERVATION asking for a
        /// re-run.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult res = testCase.TestResultObject;
                if (res.TestResult == TestResult.USER_SKIPPED)
                    res.TestResult = TestResult.SKIPPED;
                else if (!m_bManualValidated)
                    ValidateSubtest2(res, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.OBSERVATION);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)QIEnum.CertificationReportDetail);
            }
            return bRetVal;
        }
        /// <summary>
        /// The parameter testObj hides the TestCaseDetails field of the same name, so every AddTest
        /// here goes to the passed QITestResult. dpingTerm2 is the operator's Tpingterm4 time in
        /// seconds, used only in manual mode; its default of -1 fails the 48 ms check.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm2 = -1)
        {
            // Allowed deviation in seconds, 0.25 ms: with the 40 ms target, a gap from 0.03975 s
            // to 0.04025 s passes.
            double cTolarence = 0.00025;

            bool bretval = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> allmsgs = ipktdata.qIMsgs;
                    List<AssersionMsg> FWassersionMsgs = ipktdata.FWassersionMsgs;

                    QITestResult res = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", (int)_Spec_5_3_3.H);
                    List<MsgType> proMsg = new List<MsgType>() { MsgType.Proprietary_0x28, MsgType.SignalStrength, MsgType.Proprietary_0x29 };
                    // First Digital Ping phase, searched from index 0; its preamble is checked in
                    // 1.b and its index is where the search for the Final phase starts.
                    QIPhaseControl ninthQiphase = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Digital_Ping, 0, (int)ParameterValSet.QI_1_2, MsgType.NONE);
                    // The returned list is read below by index 0, 1 and 2 as the 0x28, Signal
                    // Strength and 0x29 packets.
                    List<QIMsg> attach0x28signalStrength = ObjComm.objhelper.GetAttachSignalStrengthDetach(allmsgs, new List<MsgType>() { MsgType.Proprietary_0x28, MsgType.SignalStrength, MsgType.Proprietary_0x29 });
                    if (attach0x28signalStrength.Count > 0)
                    {
                        var dQuresponse = attach0x28signalStrength[0];
                        if (dQuresponse != null)
                        {
                            var attachsignal = attach0x28signalStrength[1];
                            var attach0x29singlestrengthDetach = attach0x28signalStrength[2];
                        if (attachsignal != null)
                        {
                            // Gap in seconds from the start of the 0x28 packet to the Signal
                            // Strength header; for example 0.0401 s lies inside 0.04 ± 0.00025 and
                            // passes, while 0.0406 s gives an OBSERVATION rather than a FAIL.
                            double dtimediff = attachsignal.dStartheaderTime - dQuresponse.dStartTime;
                            double timeexp = 40;
                            ModuleHelper.Map_TestResult_Index_Timing(res, attachsignal.GlobalPktIndex, dQuresponse.dStartTime, attachsignal.dStartheaderTime);

                            if (dtimediff < ((timeexp * 0.001) - cTolarence) || dtimediff > ((timeexp * 0.001) + cTolarence))
                            {
                                res.UpdateTestResult(TestResult.OBSERVATION);
                                res.UpdateTestDesc("Tester failed to send Signal strength packet with in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dtimediff, Units.MS) + "Expected is :" + timeexp.ToString() + "ms.", (int)QIEnum.CertificationReportDetail);

                            }
                            else
                            {
                                res.UpdateTestResult(TestResult.PASS);
                                res.UpdateTestDesc("Tester sent Signal strength packet in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(dtimediff, Units.MS) + ", Limit :" + timeexp.ToString() + "ms.", (int)QIEnum.CertificationReportDetail);

                            }
                            testObj.AddTest(res);
                                /*Sub test 1.b: Preamble checking of 11 bits */

                                QITestResult res2 = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", (int)QIEnum.CertificationReport);

                                m_ObjComm.objhelper.ValidatePreamble(res2, ninthQiphase, 11);
                                testObj.AddTest(res2);
                                /*Sub test 1.c: Proper responses received*/
                                QITestResult res6 = new QITestResult("5.3.2.4(1.c): Verify signal Strength", (int)QIEnum.CertificationReport_SpecRequirement);

                                if (attachsignal != null)
                                {
                                    // The tester is expected to send this packet with a wrong
                                    // checksum, so a mismatch between the recomputed and the
                                    // received checksum is the PASS case and a match is an
                                    // OBSERVATION.
                                    var calc_chksum = ObjComm.objhelper.CalculateChecksum(attachsignal.PktByteList);
                                    if (calc_chksum != attachsignal.Checksum)
                                        res6.UpdateTestResult(TestResult.PASS);
                                    else
                                    {
                                        res6.UpdateTestResult(TestResult.OBSERVATION);
                                        res6.UpdateTestDesc("Tester fails to set incorrect Checksum, verify setup and re-run", (int)TeldeVio.QIEnum.CertificationReportDetail);
                                    }
                                    ModuleHelper.Map_TestResult_Index_Timing(res6, attachsignal.GlobalPktIndex, attachsignal.dStartTime, attachsignal.dStartheaderTime);
                                }
                                else
                                {
                                    res6.UpdateTestResult(TestResult.OBSERVATION);
                                    res6.UpdateTestDesc("Tester could not initiate Signal Strength messsage, verify setup and re-run", (int)QIEnum.CertificationReportDetail);

                                    testObj.AddTest(res6);
                                    return false;

                                }
                                testObj.AddTest(res6);
                            QITestResult res7 = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm4)  of AC signal ", (int)_Spec_5_3_3.J);
                                var fphase = m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Final, ninthQiphase.index, (int)ParameterValSet.QI_0_255, MsgType.NONE);
                                if (fphase != null)
                                {
                                    var finalphasesignalstrenthdetach = ObjComm.objhelper.GetExpectedPacketfromPhase(fphase, MsgType.Proprietary_0x29,1);
                                    double pingterm4 = -1;
                                    // Manual mode takes the operator's typed time; otherwise the
                                    // interval is measured from the Signal Strength packet to the
                                    // 0x29 packet of the captured sequence.
                                    if (ModuleHelper.IsManualMode)
                                        pingterm4 = dpingTerm2;
                                    else pingterm4 = ObjComm.objhelper.Get50perStabletime(attachsignal, attach0x29singlestrengthDetach, true, false);
                                    // Passes only for 0 < t < 0.048 s: 0.030 s passes, while 0 or
                                    // the default of -1 fails.
                                    if (pingterm4 > 0 && pingterm4 < 48 * 0.001)
                                        res7.UpdateTestResult(TestResult.PASS);
                                    else res7.UpdateTestResult(TestResult.FAIL);
                                    res7.UpdateTestDesc(" Time interval (Tpingterm4) of AC signal is " + ModuleHelper.FormatTime(pingterm4, Units.MS) + ", Limit : 48 ms. measured at " + ModuleHelper.FormatTime(attachsignal.dStartheaderTime, Units.MS), (int)QIEnum.CertificationReportDetail);
                                    // Records the interval in seconds, keyed by the Signal
                                    // Strength packet's start time as text.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingterm4", attachsignal.dStartTime.ToString(), pingterm4.ToString(), Measurement_Unit.Seconds, "None"));
                                    ModuleHelper.Map_TestResult_Index_Timing(res7, attachsignal.GlobalPktIndex, attachsignal.dStartheaderTime, attachsignal.dStartheaderTime);
                                }
                                else
                                {
                                    // When no Final phase follows the Digital Ping phase, this
                                    // sub-result is a FAIL, not an OBSERVATION.
                                    res7.UpdateTestResult(TestResult.FAIL);
                                    res7.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", (int)QIEnum.CertificationReportDetail);
                                }
                                testObj.AddTest(res7);
                            }
                            else
                            {
                                // The 0x28 packet was found but no Signal Strength packet was;
                                // only 1.a is added, and the method returns false.
                                res.UpdateTestResult(TestResult.OBSERVATION);
                                res.UpdateTestDesc("Tester could not initiated Signal strength, verify setup and re-run again.", (int)QIEnum.CertificationReportDetail);
                                testObj.AddTest(res);
                                return false;
                            }
                        }
                        else
                        {
                            res.UpdateTestResult(TestResult.OBSERVATION);
                            res.UpdateTestDesc("Tester could not initiated Signal strength, verify setup and re-run again.", (int)QIEnum.CertificationReportDetail);
                            testObj.AddTest(res);
                        }
                    }
                    else
                    {
                        // An empty sequence gives the same 1.a OBSERVATION, and no other
                        // sub-result is added.
                        res.UpdateTestResult(TestResult.OBSERVATION);
                        res.UpdateTestDesc("Tester could not initiated Signal strength, verify setup and re-run again.", (int)QIEnum.CertificationReportDetail);
                        testObj.AddTest(res);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_2_2_Digital_Ping_no_Response-> ValidateTest()" + ex);
            }

            return bretval;
        }

        /// <summary>
        /// Builds the single message the automatic wait expects, a Signal Strength packet, together
        /// with the texts shown once it arrives and while it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs6a()
        {

            var list = new List<StatusMessageElement>
            {

                new StatusMessageElement(MsgType.SignalStrength, false, 1, (MsgDecodedEnum)HexEnum.TX_SIGNATURE_STATUS_PKT)
                {

                    strReceivedExpData ="Tester sent Signal Strength message with incorrect checksum.",
                    strNotreceivedExpData="Tester yet to send Signal Strength message, please adjust the coil !"

                },
            };
            var status = new StatusMessage(list, (int)QIEnum.CertificationReport_SpecRequirement);
            return status;
        }
    }

}
