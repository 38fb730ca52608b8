/*
 * Runs one tester session with the low power coil and then judges the traffic it captured.
 * ExecuteTestcase brackets the run with Start_Service and Stop_Service, waits for the alert
 * conditions built by AddStatusMsgs, and stores the updated messages as a QIvalidationhelper in
 * the shared list. ValidateTest reads the first entry of that list, so ExecuteTestcase must run
 * first. The two-argument overload finds a power transfer phase with CE/-60 packets and keeps the
 * packets after the first voltage regulation message that follows the 3.5 load entry. It then
 * records sub-results for the packet count and for the Uro/Vro voltage difference of up to five
 * packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// A caller sets testCase, then calls ExecuteTestcase and ValidateTest in that order, since
    /// validation reads what execution stored.
    /// </summary>
    class TD_8_4_20_TEST_PTX_CPX_POW_S12_TELDENO_001 : iTestCase
    {
        #region Instance Variables
        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every hardware call
        /// and message helper goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Starts empty; ExecuteTestcase appends one helper per selected run, and ValidateTest
        /// reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        public TD_8_4_20_TEST_PTX_CPX_POW_S12_TELDENO_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Methods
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

        /// <summary>
        /// The service start and stop and the resistive load switch-off run whether or not the test
        /// is selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            ObjComm.Start_Service(testCase.TestId);

            // When the test is not selected, nothing is added to the list, so a later ValidateTest
            // outside manual mode records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {

                CoilType CoilTypeselected = CoilType.LowpowerCoil;

                ObjComm.StartTestCase_V_1_3(20, CoilTypeselected, SectionID.StandardSection, false, true, null, false, -1);

                ObjComm.objTester.ResistiveLoadSwitching(true);
                // The operator adjusts the coil, then proceeds after a 500 wait; the message wait
                // below relies on this order.
                ObjComm.Pol_UserInteractions(TestAction.AdjustedCoil, CoilType.LowpowerCoil, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Proceed, CoilTypeselected, true);

                // Waits on the status messages from AddStatusMsgs; the capture on the next lines
                // runs once this call returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //Get All the updated msgs from alert control
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilTypeselected));
            }
            ObjComm.objTester.ResistiveLoadSwitching(false);
            ObjComm.Stop_Service(testCase.TestId);

            return bRetVal;
        }
        /// <summary>
        /// Validates the test.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // In manual mode the result is left untouched and false is returned.
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is judged; the overload adds sub-results to
                    // TestResultObject, and the next line reapplies its overall result.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, so the result is
                    // forced to FAIL with a hint to rerun.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Adds sub-results to qITest instead of returning them; an exception is logged and
        /// swallowed, and sub-results added before it stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_4_20 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_20 : Verify CE/-60 Packets", 2);

                #region Verify Power Transfer Phase with CE/-60

                // Picks the power transfer phase that holds a CE packet decoded as -60; null leads
                // to the "could not enter" failure at the end.
                QIPhaseControl selectedphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, -60, MsgDecodedEnum.ControlError);
                List<QIMsg> phase_qIMsgs;
                if (selectedphase != null)
                {
                    // Looks up the load entry for 3.5 among the FW assertion messages; without it,
                    // or without a later voltage regulation message, qITest1 fails.
                    var firstLoad = ObjComm.objhelper.getEloadValue(qIvalidationhelper.FWassersionMsgs, 3.5, 2);
                    phase_qIMsgs = selectedphase.qIMsgs;
                    if (firstLoad != null)
                    {
                        // Find returns the first match in list order, so the window starts at the
                        // earliest voltage regulation message after that load.
                        var VoltageRegulationAfter35R = qIvalidationhelper.FWassersionMsgs.Find(x => x.msgType == MsgType.VoltageRegulation && x.dStartTime > firstLoad.dStartTime);
                        if (VoltageRegulationAfter35R != null)
                        {
                            // Only packets starting after that message count, so CE/-60 packets
                            // sent before it are ignored by the count and the measurements.
                            phase_qIMsgs = selectedphase.qIMsgs.FindAll(x => x.dStartTime > VoltageRegulationAfter35R.dStartTime);
                            #region  Get the combinations of Voltage difference and "-60" CE packets
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITest1);
                            #region Get 5 CE patterns for this test- User defined count
                            // Requests up to 5 CE packets valued -60; qITest2 passes at 5 or more,
                            // so 3 found gives FAIL with "Tester sent 3 CE packets".
                            List<QIMsg> ceMsgstoTest = ObjComm.objhelper.GetCEMsgswithExpectedValues(phase_qIMsgs, selectedphase.qIMsgs[0].iMsgInd, new List<int> { -60 }, 5);
                            //need atleast 5 packets
                            if (ceMsgstoTest.Count >= 5)
                                qITest2.UpdateTestResult(TestResult.PASS);
                            else
                                qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest2.UpdateTestDesc("Tester sent " + ceMsgstoTest.Count.ToString() + " CE packets with -60 value");

                            // The timing link uses the first counted packet and is skipped on an
                            // empty list, where First would throw.
                            if (ceMsgstoTest.Count > 0)
                                ModuleHelper.Map_TestResult_Index_Timing(qITest2, ceMsgstoTest.First().GlobalPktIndex,
                                    ceMsgstoTest.First().dStartTime, ceMsgstoTest.First().dStopTime);
                            qITest.AddTest(qITest2);

                            #endregion

                            QITestResult qITest3Vro = null, qITest4Voltdiff = null, qITest3Uro = null;
                            int count = 0;
                            // Stops one short of the end because each measurement reads packet
                            // i+1; a -60 packet that is last in the list is never measured.
                            for (int i = 0; i < phase_qIMsgs.Count - 1; i++)
                            {
                                if (count == 5)
                                    break;
                                var decodedElementCE = ObjComm.objhelper.GetQIdecodedElement(phase_qIMsgs[i].iMsgElements, MsgDecodedEnum.ControlError);
                                // The null-conditional makes a packet without a decoded control
                                // error element compare as not -60 instead of throwing.
                                if (decodedElementCE?.DecodedVal == -60)
                                {
                                    count++;
                                    #region Uro, Vro measurements of "-60" CE packet
                                    qITest3Uro = new QITestResult("TD_8_4_20 : Measure Voltage Uro" + count, 3);
                                    qITest3Vro = new QITestResult("TD_8_4_20 : Measure Voltage Vro" + count, 5);
                                    qITest4Voltdiff = new QITestResult("TD_8_4_20 : Verify the Voltage difference Uro" + count + " - Vro" + count, 4);

                                    // Uro is averaged 0.0265 after the -60 packet stops and Vro
                                    // 0.01 before the next packet starts, both with the same first
                                    // argument.
                                    var Uro_10v = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, phase_qIMsgs[i].dStopTime + 0.0265, 0.0001);
                                    var Vro_10v = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, phase_qIMsgs[i + 1].dStartTime - 0.01, 0.0001);

                                    // Both measurement results are set to PASS unconditionally;
                                    // their descriptions carry the voltages read.
                                    qITest3Uro.UpdateTestResult(TestResult.PASS);
                                    qITest3Vro.UpdateTestResult(TestResult.PASS);
                                    qITest3Uro.UpdateTestDesc("Measured Uro" + count + " is " + ModuleHelper.FormatVolt(Uro_10v, Units.Actual) + " at "
                                        + ModuleHelper.FormatTime(phase_qIMsgs[i].dStopTime + 0.0265, Units.Actual));

                                    qITest3Vro.UpdateTestDesc("Measured Vro" + count + " is " + ModuleHelper.FormatVolt(Vro_10v, Units.Actual) + " at "
                                       + ModuleHelper.FormatTime(phase_qIMsgs[i + 1].dStartTime - 0.01, Units.Actual));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3Vro, phase_qIMsgs[i].GlobalPktIndex, phase_qIMsgs[i].dStartTime, phase_qIMsgs[i].dStopTime);

                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3Uro, phase_qIMsgs[i].GlobalPktIndex, phase_qIMsgs[i].dStartTime, phase_qIMsgs[i].dStopTime);

                                    // Each voltage is rounded to three decimals before
                                    // subtracting: Uro 5.1234 and Vro 5.0456 give 0.077, which is
                                    // within 0.1 and so PASS, while a gap above 0.1 gives INFO,
                                    // not FAIL.
                                    double valdiff_actual = Math.Abs(Math.Round(Uro_10v, 3) - Math.Round(Vro_10v, 3)); //Expected 0.1: defference between 10v-5v  in actual
                                    if (valdiff_actual > 0.1)
                                        qITest4Voltdiff.UpdateTestResult(TestResult.INFO);
                                    else
                                        qITest4Voltdiff.UpdateTestResult(TestResult.PASS);

                                    ModuleHelper.Map_TestResult_Index_Timing(qITest4Voltdiff, phase_qIMsgs[i].GlobalPktIndex, phase_qIMsgs[i].dStartTime, phase_qIMsgs[i].dStopTime);

                                    // The difference is multiplied by 1000 before formatting, so
                                    // 0.077 is shown as 77.
                                    qITest4Voltdiff.UpdateTestDesc("Measured Voltage difference Uro" + count + " - Vro" + count + " is " + ModuleHelper.FormatVolt(valdiff_actual * 1000, Units.Dimensionless));
                                    #endregion
                                    // Each measured packet adds three sub-results in this order,
                                    // so five packets add fifteen.
                                    qITest.AddTest(qITest3Vro);
                                    qITest.AddTest(qITest3Uro);
                                    qITest.AddTest(qITest4Voltdiff);
                                }
                            }

                            #endregion
                        }
                        else
                        {
                            // Reached when the load entry was found but no voltage regulation
                            // message follows it.
                            qITest1.UpdateTestResult(TestResult.FAIL);
                            qITest1.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                            qITest.AddTest(qITest1);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.FAIL);
                        qITest1.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    qITest1.UpdateTestResult(TestResult.FAIL);
                    qITest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with CE -60.");
                    qITest.AddTest(qITest1);
                }
                #endregion

            }
            catch (Exception ex)
            {
                // The error goes only to the debug log, and false is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds the two alert conditions that ExecuteTestcase waits on; each carries text for the
        /// received and not-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            // First condition: a control error message decoded by its proprietary subtype, ordered
            // 1.
            StatusMessageElement key1_1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ProprietarySubtype);
            key1_1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            key1_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(key1_1);
            // Second condition, ordered 2: a control error packet decoded as -60, the value
            // ValidateTest later counts.
            StatusMessageElement key1_2 = new StatusMessageElement(MsgType.ControlError, false, 2, MsgDecodedEnum.ControlError, -60);
            key1_2.strReceivedExpData = "Tester sent CE/-60 data packet.";
            key1_2.strNotreceivedExpData = "Tester yet to send CE/-60 data packet, please adjust the coil!";
            statusMessageElements.Add(key1_2);
            // The value 2 passed here equals the number of elements added.
            return new StatusMessage(statusMessageElements, 2);
        }
        #endregion

    }
}
