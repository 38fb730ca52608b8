/*
 * Runs one wireless-power compliance test case in two stages: ExecuteTestcase drives the tester
 * hardware and operator dialogs to capture message traces, and ValidateTest later grades those
 * traces. ExecuteTestcase does this only for PROFILE_0 devices. It starts the tester service, runs
 * each selected item of the test list in index order, and stores each capture together with its
 * subtest tag in the shared helper list. ValidateTest reads that list back, finds the result entry
 * with the same tag, and passes both to a ValidateSubtest method. That method searches the trace
 * for phases, the FOD status packet, its reply and the power-removal timing, and attaches graded
 * child results. ExecuteTestcase must therefore run before ValidateTest on the same instance,
 * while RUN_Test is a separate temperature check that keeps its own list of peaks across calls.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase. testCase must be assigned before ExecuteTestcase, because that method
    /// reads TestId and TestList from it directly and testObj starts out null.
    /// </summary>
    public class TD_5_4_3_3_FOD_before_power_transfer_MP_TX_FOD_BEFOREPOWER_FOD : iTestCase
    {
        /// <summary>
        /// Tester link used for every hardware call, and, through its objhelper, for every trace
        /// search in the ValidateSubtest methods. Assigning ObjComm replaces the instance that the
        /// constructor obtained.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase. It stays null until the property is assigned, so the test
        /// list cannot be read before then.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled only by ExecuteTestcase, which appends one entry per captured subtest, and read
        /// only by ValidateTest. Nothing in this class clears it, so a second run on the same
        /// instance adds to the earlier captures, and ValidateTest grades all of them.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { this.testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return this.m_ObjComm; } set { this.m_ObjComm = value; } }
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperatures, one added per handled RUN_Test call. The list lives as long as the
        /// instance, and nothing here removes entries, so every later verdict takes earlier peaks
        /// into account.
        /// </summary>
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Assigning null here makes the Count check in ValidateTest throw. The catch in
        /// ValidateTest only logs that exception, so the test result is left as it was.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return this._qivalidation; } set { this._qivalidation = value; } }

        /// <summary>
        /// Starts with an empty capture list, so ValidateTest reports ERROR if it runs before any
        /// subtest has been captured.
        /// </summary>
        public TD_5_4_3_3_FOD_before_power_transfer_MP_TX_FOD_BEFOREPOWER_FOD()
        {
            // The tester link is taken from a shared factory, so this case uses the same hardware
            // session as other cases.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Blocks for the whole run. Each selected subtest waits for its messages, some for up to
        /// ten minutes, and the present-object items also wait for the operator to confirm dialogs.
        /// Outcomes go into the helper list and the result objects; the returned flag is false on
        /// every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Coil for the current subtest. Each selected branch below assigns its own coil before
            // StartTestCase uses it.
            CoilType m_CoilType1;
            List<MeasurementChannels> chs;
            if (QIHelper._dutProfile == DutProfile.PROFILE_0)
            {
                // Items 6 and 7 need the TX, input and load measurement channels, with the true
                // flag and 495. Every other selection starts the service without channels, with
                // 95.
                if (testCase.TestResultObject.TestList[6].m_IsSelected || testCase.TestResultObject.TestList[7].m_IsSelected)
                {
                    chs = new List<MeasurementChannels>() { MeasurementChannels.TX1, MeasurementChannels.TX2, MeasurementChannels.TX3, MeasurementChannels.TX_IN, MeasurementChannels.LOAD_CURRENT, MeasurementChannels.LOAD_VOLTAGE };
                    ObjComm.Start_Service(testCase.TestId, chs, true, 495); // Start Test
                }
                else
                {
                    ObjComm.Start_Service(testCase.TestId, null, false, 95); // Start Test
                }
                // Default coil. Every branch below sets the coil again, so this value is never
                // passed on by a selected item.
                m_CoilType1 = CoilType.PTU_SPEC_277_MM;
                // Subtests are run only when the list has more than seven entries, because items 0
                // to 7 are read by index.
                if (testCase.TestResultObject.TestList.Count > 7)
                {
                    // Items are checked in index order, and any number of them can be selected in
                    // one run. Each selected item from 0 to 5 appends its capture in that order,
                    // so the helper list follows the order of the test list.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.PTU_SPEC_277_MM; // Take the spec 3 -277 MM Low power coil
                        ObjComm.objTester.ConfigureRefQ_Factor(false, 10); // Configure Ref-Q factor to 1.0
                        // The first argument is true in the absent-object cases and false in the
                        // present-object cases, alongside different offset values.
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, (int)(115));
                        // The coil that is on the station is removed, and after 500 ms the test
                        // coil is placed, so each absent-object case starts from a fresh
                        // placement.
                        ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.BSUT_SPEC_277_MM, true);
                        ObjComm.WaitFor(500, null, true);
                        ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, m_CoilType1, true);
                        // StartTestCase comes after the coil is placed and before the wait.
                        // Getupdatedmsgs is read only once the wait has returned, so the stored
                        // capture covers this start.
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 1, m_CoilType1);
                        // The absent-object cases wait up to two minutes for ten valid messages.
                        // The present-object cases below wait up to ten minutes because the
                        // operator positions the coil by hand.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The captured messages are stored with their subtest tag; ValidateTest
                        // later matches each tag to a result entry.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1, CoilType.BSUT_SPEC_277_MM));
                    }
                    // Alignment-coil version of item 0. It runs the same remove, wait and place
                    // sequence, and adds negotiateGuarenteedPowerbasedonPotentialPower(true),
                    // which the PTU-coil items do not call.
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.ALIGNMENT_10_DISK; // Take the Alignemnet Cool
                        ObjComm.objTester.ConfigureRefQ_Factor(false, 10); // Configure Ref-Q factor to 1.0
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, (int)(115));
                        ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                        ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.BSUT_SPEC_277_MM, true);
                        ObjComm.WaitFor(500, null, true);
                        ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, m_CoilType1, true);
                        // The coil argument here is the literal ALIGNMENT_10_DISK, which has the
                        // same value as m_CoilType1 set above.
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 1, CoilType.ALIGNMENT_10_DISK);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The TC1a tag routes this capture to ValidateSubtest2. As with every
                        // capture stored here, the coil recorded in the helper is
                        // BSUT_SPEC_277_MM, whichever coil was placed.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1a, CoilType.BSUT_SPEC_277_MM));
                    }

                    // First present-object item, using the PTU coil. Its capture goes to
                    // ValidateSubtest3, which expects a NACK reply and a power removal within
                    // 0.010.
                    if (testCase.TestResultObject.TestList[2].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.PTU_SPEC_277_MM; // Take the spec 3 -277 MM Low power coil
                        // There is no automatic coil swap here. The operator places the coil with
                        // FOD#4 and tunes its position through these dialogs, which block until OK
                        // is clicked.
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        FWAppObj.FWHost.ShowMessage("Note : coilMove the coil outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        // The present-object PTU items pass false with 335. The alignment-coil
                        // items choose 705 or 470 from the potential power, and the absent-object
                        // items pass true with 115.
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(335));
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        // The second argument differs by case: 2 here, 3 for the alignment-coil
                        // case, 1 for the TC2 cases and 4 for the offset-max cases.
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 2, m_CoilType1);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The PRESENT_TC1 tag sends this capture to ValidateSubtest3.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1, CoilType.BSUT_SPEC_277_MM));
                    }
                    // Alignment-coil version of item 2. It uses the same dialogs but chooses its
                    // offset from the potential power, and its capture goes to ValidateSubtest4.
                    if (testCase.TestResultObject.TestList[3].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.ALIGNMENT_10_DISK; // Take the Alignment coil
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        FWAppObj.FWHost.ShowMessage("Move the coil outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        // A potential power above 10 selects the 705 offset. A value of exactly 10
                        // or less selects 470.
                        if (ModuleHelper.PotentialPowerValue > 10)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(705));
                        else
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(470));
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        // Alignment-coil items enable this after the offset and Ref-Q settings and
                        // before StartTestCase, both here and in items 1, 5 and 7.
                        ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 3, m_CoilType1);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // ValidateSubtest4 applies the same NACK and 0.010 timing checks as
                        // ValidateSubtest3.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a, CoilType.BSUT_SPEC_277_MM));
                    }
                    // Second PTU present-object item. Its settings match item 2 except that
                    // StartTestCase gets 1. Its capture goes to ValidateSubtest5, which also
                    // requires an END_DATA_FOD end-data packet in negotiation and times power
                    // removal from that packet.
                    if (testCase.TestResultObject.TestList[4].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.PTU_SPEC_277_MM; // Take the spec 3 -277 MM Low power coil
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        FWAppObj.FWHost.ShowMessage("Move the coil outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(335));
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 1, m_CoilType1);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The PRESENT_TC2 tag routes this capture to ValidateSubtest5.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2, CoilType.BSUT_SPEC_277_MM));
                    }
                    // Alignment-coil version of item 4. Its offset is chosen from the potential
                    // power, and its capture goes to ValidateSubtest6.
                    if (testCase.TestResultObject.TestList[5].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.ALIGNMENT_10_DISK; // Take the Alignment coil
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        FWAppObj.FWHost.ShowMessage("Move the coil outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        // PotentialPowerValue is read again for each item, so items 3, 5 and 7 can
                        // get different offsets if the value changes between them.
                        if (ModuleHelper.PotentialPowerValue > 10)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(705));
                        else
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(470));
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 1, m_CoilType1);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The PRESENT_TC2a tag routes this capture to ValidateSubtest6, which
                        // grades it like ValidateSubtest5.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a, CoilType.BSUT_SPEC_277_MM));
                    }
                    // First offset-max item, and the only one that uses ALIGNMENT_6_DISK. It sends
                    // 4 as StartTestCase's second argument together with the PTU offset of 335.
                    if (testCase.TestResultObject.TestList[6].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.ALIGNMENT_6_DISK;
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_max) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        // The operator adjusts the position by the ACK or NACK reply: 1 mm inward
                        // on ACK and 1 mm outward on NACK.
                        FWAppObj.FWHost.ShowMessage("Move the coil 1mm towards center if ACK response comes for FOD status packet and move 1mm outside if NACK response comes for FOD status packet and set the position.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)335);
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 4, m_CoilType1);
                        // These offset-max cases wait for 60 valid messages instead of 10. No
                        // validation helper is added for them, so ValidateTest has nothing to
                        // judge for items 6 and 7.
                        ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                    }
                    // Second offset-max item, using the alignment coil and the 705 or 470 offset
                    // rule. Like item 6 it waits for 60 messages and stores no capture.
                    if (testCase.TestResultObject.TestList[7].m_IsSelected)
                    {
                        m_CoilType1 = CoilType.ALIGNMENT_10_DISK;
                        FWAppObj.FWHost.ShowMessage("Place the Coil (Fpositon = Offset_max) on base Station along with FOD#4 and click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        FWAppObj.FWHost.ShowMessage("Move the coil 1mm towards center if ACK response comes for FOD status packet and move 1mm outside if NACK response comes for FOD status packet and set the position.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        if (ModuleHelper.PotentialPowerValue > 10)
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(705));
                        else
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(470));
                        ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                        ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                        ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 4, m_CoilType1);
                        ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                    }
                }
                // The service is stopped only for PROFILE_0. Other profiles never start it and are
                // marked not applicable.
                ObjComm.Stop_Service(testCase.TestId);

            }
            else
            {
                // Only PROFILE_0 devices run this test; any other profile records NA and returns
                // without touching the hardware.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA); // Not Applicable
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return retVal;
        }

        /// <summary>
        /// Must run after ExecuteTestcase on the same instance, since it only sees captures already
        /// in the helper list. Verdicts are written as child results into the matching TestList
        /// entries; the returned flag is false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            // The try covers the whole loop. An exception from any helper therefore ends grading
            // for all later helpers, and it is only logged.
            try
            {
                // An empty helper list means no subtest was captured, so the whole test is marked
                // ERROR.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Each helper is sent to a validator by its subtest tag. The validator picks
                    // the expected response, ACK or NACK, and the timing rule.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // The tag checks are separate ifs, not an else-if chain. Each helper
                        // carries one tag and the tags differ, so at most one branch runs per
                        // helper.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1)
                        {
                            // Find returns null if the list has no entry with this subtest tag.
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1);
                            // The subtest calls AddTest on qitest directly. If no entry had the
                            // tag, that call throws, and the catch below logs it.
                            ValidateSubtest1(qitest, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1a)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1a);
                            // The alignment-coil absent-object capture is graded by
                            // ValidateSubtest2, which runs the ValidateSubtest1 checks.
                            ValidateSubtest2(qitest, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1);
                            // Captures from item 2 expect a NACK reply and a removal gap under
                            // 0.010, measured from the end of the reply.
                            ValidateSubtest3(qitest, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC1a);
                            // Captures from item 3 go through the same checks as item 2, in
                            // ValidateSubtest4.
                            ValidateSubtest4(qitest, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2);
                            // Captures from item 4 also need the END_DATA_FOD end-data packet, and
                            // their gap limit is 0.030.
                            ValidateSubtest5(qitest, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a);
                            // Captures from item 5 are graded by ValidateSubtest6, with the same
                            // checks as item 4.
                            ValidateSubtest6(qitest, qIvalidationhelpers[i]);
                        }
                        // CRITIC_TC1 captures reuse ValidateSubtest4, which gives them the NACK
                        // and 0.010 checks.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1);
                            ValidateSubtest4(qitest, qIvalidationhelpers[i]);
                        }
                        // CRITIC_TC1a captures reuse ValidateSubtest5, which gives them the
                        // end-data packet and 0.030 checks.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a)
                        {
                            QITestResult qitest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1a);
                            ValidateSubtest5(qitest, qIvalidationhelpers[i]);
                        }
                    }
                }
                else
                {
                    // Only the empty-list case sets a top-level result here. A capture that fails
                    // its checks is graded through its child results instead.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the debug log under the class and method name. No
                // result is updated, so an entry may keep only the child results that were added
                // before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Dump, "TD_5_4_3_3_FOD_before_power_transfer_MP_TX_FOD_BEFOREPOWER_FOD-> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Checks an absent-object capture. Power transfer must be reached, negotiation must come
        /// before it, and the first FOD status packet in negotiation must be answered with ACK.
        /// Each level is recorded only when the level above it was found.
        /// </summary>
        public bool ValidateSubtest1(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // Three child results are created up front, numbered 1 to 3 in check order. Each is
            // added to qitest only when its check is reached, so a failure early in the chain
            // leaves the later ones out.
            QITestResult PowertransferResult = new QITestResult("TD_5_4_3_3 : Verify Power transfer phase", 1);
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 2);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 3);

            // Power transfer is searched from index 0 with the extra argument 10. Without a power
            // transfer phase, none of the later checks are recorded.
            QIPhaseControl powertransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
            if (powertransfer != null)
            {
                // Finding the phase is enough for a pass; nothing inside the phase is checked at
                // this step.
                PowertransferResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(PowertransferResult);
                // The negotiation phase must come before the power transfer phase that was found;
                // it is looked up backwards from that phase's index.
                QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, powertransfer.index);
                if (NegotiationPhase != null)
                {
                    NegotiationResult.UpdateTestResult(TestResult.PASS);
                    qitest.AddTest(NegotiationResult);
                    // The FOD status packet is searched only within the negotiation phase that was
                    // found, not across the whole trace.
                    QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                    if (fodstatuspacket != null)
                    {
                        // The reply is looked up among the same phase's messages, so a reply
                        // logged in a later phase counts as no response.
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                        if (response != null)
                        {
                            // Any reply other than ACK, NAK included, fails, and the reply's type
                            // name goes into the description.
                            if (response.msgType == MsgType.ACK)
                            {
                                responseresult.UpdateTestDesc("Received response is ACK");
                                responseresult.UpdateTestResult(TestResult.PASS);
                                qitest.AddTest(responseresult);
                            }
                            else
                            {
                                responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                                responseresult.UpdateTestResult(TestResult.FAIL);
                                qitest.AddTest(responseresult);
                            }
                        }
                        else
                        {
                            // A missing reply and a missing packet are both FAIL. A missing phase,
                            // as in the else branches below, is ERROR.
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                            qitest.AddTest(responseresult);
                        }
                    }
                    else
                    {
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    // Without negotiation the chain stops here, and the response result is never
                    // added.
                    NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                    NegotiationResult.UpdateTestResult(TestResult.ERROR);
                    qitest.AddTest(NegotiationResult);
                }
            }
            else
            {
                // Without power transfer only this ERROR entry is added, so qitest gets a single
                // child result from this capture.
                PowertransferResult.UpdateTestDesc("BSUT couldnot enter into Power transfer phase, Verify the setup and rerun.");
                PowertransferResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(PowertransferResult);
            }
            return retVal;
        }

        /// <summary>
        /// Same checks as ValidateSubtest1, used for the alignment-coil absent-object capture.
        /// </summary>
        public bool ValidateSubtest2(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // These are the same three child results, numbered 1 to 3, as in ValidateSubtest1.
            QITestResult PowertransferResult = new QITestResult("TD_5_4_3_3 : Verify Power transfer phase", 1);
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 2);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 3);

            // Power transfer is searched from the start of the capture with the same extra
            // argument of 10 as in ValidateSubtest1.
            QIPhaseControl powertransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 10);
            if (powertransfer != null)
            {
                PowertransferResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(PowertransferResult);
                // The backward search starts at the power transfer phase's index, so a negotiation
                // phase after it is not used.
                QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, powertransfer.index);
                if (NegotiationPhase != null)
                {
                    NegotiationResult.UpdateTestResult(TestResult.PASS);
                    qitest.AddTest(NegotiationResult);
                    QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                    if (fodstatuspacket != null)
                    {
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                        if (response != null)
                        {
                            // Only ACK passes; any other reply type fails with its name in the
                            // description.
                            if (response.msgType == MsgType.ACK)
                            {
                                responseresult.UpdateTestDesc("Received response is ACK");
                                responseresult.UpdateTestResult(TestResult.PASS);
                                qitest.AddTest(responseresult);
                            }
                            else
                            {
                                responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                                responseresult.UpdateTestResult(TestResult.FAIL);
                                qitest.AddTest(responseresult);
                            }
                        }
                        else
                        {
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                            qitest.AddTest(responseresult);
                        }
                    }
                    else
                    {
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    // A missing negotiation phase is ERROR and ends the checks for this capture.
                    NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                    NegotiationResult.UpdateTestResult(TestResult.ERROR);
                    qitest.AddTest(NegotiationResult);
                }
            }
            else
            {
                // A missing power transfer phase adds only this ERROR entry.
                PowertransferResult.UpdateTestDesc("BSUT couldnot enter into Power transfer phase, Verify the setup and rerun.");
                PowertransferResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(PowertransferResult);
            }
            return retVal;
        }


        /// <summary>
        /// Checks a present-object capture. The first negotiation phase must contain a FOD status
        /// packet answered with NACK. Power must then be removed quickly, as seen by the first
        /// packet of the renegotiation phase.
        /// </summary>
        public bool ValidateSubtest3(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // Negotiation is result 1 here. There is no power-transfer check, and the removal
            // timing becomes result 3.
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult reslttimingresult = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 3);

            // Negotiation is searched from index 0, without the extra argument that the
            // absent-object checks pass when looking for power transfer. The first match is used.
            QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, 0);
            if (NegotiationPhase != null)
            {
                NegotiationResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(NegotiationResult);
                // Only the negotiation phase's own messages are searched for the FOD status
                // packet.
                QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                if (fodstatuspacket != null)
                {
                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                    if (response != null)
                    {
                        // NAK is the enum value for the NACK reply named in the description. ACK
                        // or any other reply type fails.
                        if (response.msgType == MsgType.NAK)
                        {
                            responseresult.UpdateTestDesc("Received response is NACK");
                            responseresult.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(responseresult);
                        }
                        else
                        {
                            responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(responseresult);
                        }
                        // Timing is checked whenever a response exists, NACK or not, so a wrong
                        // response type can still produce a timing pass.
                        double timingsout = 0;
                        // The renegotiation phase is searched from the negotiation phase's index,
                        // so only a renegotiation at or after that point is used.
                        QIPhaseControl renegotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RENEGOTIATION_PHASE, NegotiationPhase.index);
                        // Both a renegotiation phase and a PRIVATE_INFORMATION packet inside it
                        // are needed. If either is missing, the timing result is ERROR.
                        if (renegotiation != null && ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1) != null)
                        {
                            QIMsg SSPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1);
                            // The gap is measured from the end of the FOD status response to the
                            // start of the first PRIVATE_INFORMATION packet in the renegotiation
                            // phase, in the units of dStartTime and dStopTime. For example, a
                            // response ending at 2.000 and a packet starting at 2.008 gives 0.008,
                            // which passes the 0.010 limit; a packet at 2.015 gives 0.015 and
                            // fails.
                            timingsout = SSPacket.dStartTime - response.dStopTime;
                            // A negative gap, where the packet starts before the reply ends, also
                            // passes this comparison.
                            if (timingsout < 0.010)
                            {
                                reslttimingresult.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                reslttimingresult.UpdateTestResult(TestResult.FAIL);
                            }
                            // The measured gap is written to the description on both pass and
                            // fail.
                            reslttimingresult.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(timingsout));
                            qitest.AddTest(reslttimingresult);
                        }
                        else
                        {
                            // Reached when no renegotiation phase was found, or when the phase has
                            // no PRIVATE_INFORMATION packet.
                            reslttimingresult.UpdateTestResult(TestResult.ERROR);
                            reslttimingresult.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                            qitest.AddTest(reslttimingresult);
                        }
                    }
                    else
                    {
                        // Without a reply the timing check is skipped, so result 3 is never added.
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    // With no FOD status packet, neither the reply check nor the timing check
                    // runs.
                    responseresult.UpdateTestResult(TestResult.FAIL);
                    responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(responseresult);
                }
            }
            else
            {
                // A missing negotiation phase is ERROR and is the only entry added.
                NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                NegotiationResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(NegotiationResult);
            }
            return retVal;
        }

        /// <summary>
        /// Same checks as ValidateSubtest3, with a NACK response and a 0.010 removal limit.
        /// </summary>
        public bool ValidateSubtest4(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // Same three child results, numbered 1 to 3, as in ValidateSubtest3.
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult reslttimingresult = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 3);

            // The first negotiation phase in the capture, searched from index 0, is the one that
            // is checked.
            QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, 0);
            if (NegotiationPhase != null)
            {
                NegotiationResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(NegotiationResult);
                QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                if (fodstatuspacket != null)
                {
                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                    if (response != null)
                    {
                        // Only NAK passes; ACK or any other reply type fails with its name in the
                        // description.
                        if (response.msgType == MsgType.NAK)
                        {
                            responseresult.UpdateTestDesc("Received response is NACK");
                            responseresult.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(responseresult);
                        }
                        else
                        {
                            responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(responseresult);
                        }
                        double timingsout = 0;
                        // Renegotiation is searched from the negotiation phase's index onward.
                        QIPhaseControl renegotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RENEGOTIATION_PHASE, NegotiationPhase.index);
                        if (renegotiation != null && ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1) != null)
                        {
                            QIMsg SSPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1);
                            // Same measurement and 0.010 limit as in ValidateSubtest3.
                            timingsout = SSPacket.dStartTime - response.dStopTime;
                            // As with any strict less-than test, a gap of exactly 0.010 fails and
                            // a negative gap passes.
                            if (timingsout < 0.010)
                            {
                                reslttimingresult.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                reslttimingresult.UpdateTestResult(TestResult.FAIL);
                            }
                            reslttimingresult.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(timingsout));
                            qitest.AddTest(reslttimingresult);
                        }
                        else
                        {
                            // ERROR when renegotiation or its PRIVATE_INFORMATION packet is
                            // missing.
                            reslttimingresult.UpdateTestResult(TestResult.ERROR);
                            reslttimingresult.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                            qitest.AddTest(reslttimingresult);
                        }
                    }
                    else
                    {
                        // No reply means the timing is never measured, and result 3 is not added.
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    responseresult.UpdateTestResult(TestResult.FAIL);
                    responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(responseresult);
                }
            }
            else
            {
                // Without a negotiation phase only result 1 is added, as ERROR.
                NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                NegotiationResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(NegotiationResult);
            }
            return retVal;
        }

        /// <summary>
        /// Present-object check that also requires an END_DATA_FOD end-data packet in negotiation.
        /// Power removal is timed from that packet with a 0.030 limit.
        /// </summary>
        public bool ValidateSubtest5(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // Four child results: negotiation, reply, the end-data packet check as 3, and removal
            // timing as 4.
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult SRQ_End_timing = new QITestResult("TD_5_4_3_3 : Verify SRQ/en data packet", 3);
            QITestResult reslttimingresult = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 4);

            QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, 0);
            if (NegotiationPhase != null)
            {
                NegotiationResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(NegotiationResult);
                QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                if (fodstatuspacket != null)
                {
                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                    if (response != null)
                    {
                        // NAK passes and any other reply fails. Either way, grading goes on to the
                        // end-data packet.
                        if (response.msgType == MsgType.NAK)
                        {
                            responseresult.UpdateTestDesc("Received response is NACK");
                            responseresult.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(responseresult);
                        }
                        else
                        {
                            responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(responseresult);
                        }
                        // Timing is checked whenever a response exists, NACK or not.
                        double timingsout = 0;
                        // The end-data packet is searched only among the negotiation phase's
                        // messages, so one sent in a later phase is not counted.
                        QIMsg Endpacket = ObjComm.objhelper.GetExpectedQIMessage(NegotiationPhase.qIMsgs, MsgType.CONTROL_END_DATA, MsgDecodedEnum.END_DATA_FOD, 0);
                        // Without the end packet, the renegotiation and timing checks are skipped
                        // and only the SRQ result is added, as FAIL.
                        if (Endpacket != null)
                        {
                            SRQ_End_timing.UpdateTestResult(TestResult.PASS);
                            // The description records the packet's own start time, not a gap.
                            SRQ_End_timing.UpdateTestDesc("SRQ/en data packet is observed at " + ModuleHelper.FormatTime(Endpacket.dStartTime));
                            qitest.AddTest(SRQ_End_timing);
                            // Renegotiation is searched from the negotiation phase's index, as in
                            // ValidateSubtest3.
                            QIPhaseControl renegotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RENEGOTIATION_PHASE, NegotiationPhase.index);
                            if (renegotiation != null && ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1) != null)
                            {
                                QIMsg SSPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1);
                                // Here the gap is measured from the start of the END_DATA_FOD
                                // end-data packet rather than from the response, and the limit is
                                // 0.030. For example, an end packet at 5.000 and a packet at 5.025
                                // gives 0.025 and passes.
                                timingsout = SSPacket.dStartTime - Endpacket.dStartTime;
                                if (timingsout < 0.030)
                                {
                                    reslttimingresult.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    reslttimingresult.UpdateTestResult(TestResult.FAIL);
                                }
                                reslttimingresult.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(timingsout));
                                qitest.AddTest(reslttimingresult);
                            }
                            else
                            {
                                // ERROR when renegotiation or its PRIVATE_INFORMATION packet is
                                // missing, even though the end packet passed.
                                reslttimingresult.UpdateTestResult(TestResult.ERROR);
                                reslttimingresult.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                                qitest.AddTest(reslttimingresult);
                            }

                        }
                        else
                        {
                            // A missing end-data packet is FAIL, while a missing renegotiation,
                            // graded above, is ERROR.
                            SRQ_End_timing.UpdateTestDesc("Tester failed to send SRQ/en data packet , Verify the setup and rerun");
                            SRQ_End_timing.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(SRQ_End_timing);
                        }
                    }
                    else
                    {
                        // No reply means neither the end-data check nor the timing check runs.
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    responseresult.UpdateTestResult(TestResult.FAIL);
                    responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(responseresult);
                }
            }
            else
            {
                // A missing negotiation phase adds only this ERROR entry.
                NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                NegotiationResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(NegotiationResult);
            }
            return retVal;
        }

        /// <summary>
        /// Same checks as ValidateSubtest5.
        /// </summary>
        public bool ValidateSubtest6(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // Four child results with the same numbering as ValidateSubtest5.
            QITestResult NegotiationResult = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            QITestResult responseresult = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            QITestResult SRQ_End_timing = new QITestResult("TD_5_4_3_3 : Verify SRQ/en data packet", 3);
            QITestResult reslttimingresult = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 4);

            // The first negotiation phase found from index 0 is the one that is checked.
            QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SETUP_NEGOTIATION_PHASE, 0);
            if (NegotiationPhase != null)
            {
                NegotiationResult.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(NegotiationResult);
                QIMsg fodstatuspacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegotiationPhase, MsgType.PRIVATE_FOREIGN_OBJECT_DETECTION_STATUS, 1);
                if (fodstatuspacket != null)
                {
                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(NegotiationPhase.qIMsgs, fodstatuspacket);
                    if (response != null)
                    {
                        // Only NAK passes. A reply of any type still moves on to the end-data
                        // check.
                        if (response.msgType == MsgType.NAK)
                        {
                            responseresult.UpdateTestDesc("Received response is NACK");
                            responseresult.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(responseresult);
                        }
                        else
                        {
                            responseresult.UpdateTestDesc("Received response is " + response.msgType.ToString());
                            responseresult.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(responseresult);
                        }
                        double timingsout = 0;
                        // The END_DATA_FOD end-data packet is searched only within the negotiation
                        // phase's messages, using 0 as the last argument, as in ValidateSubtest5.
                        QIMsg Endpacket = ObjComm.objhelper.GetExpectedQIMessage(NegotiationPhase.qIMsgs, MsgType.CONTROL_END_DATA, MsgDecodedEnum.END_DATA_FOD, 0);
                        if (Endpacket != null)
                        {
                            SRQ_End_timing.UpdateTestResult(TestResult.PASS);
                            // The end packet's own start time is recorded, and the same start time
                            // is used below as the reference for the gap.
                            SRQ_End_timing.UpdateTestDesc("SRQ/en data packet is observed at " + ModuleHelper.FormatTime(Endpacket.dStartTime));
                            qitest.AddTest(SRQ_End_timing);
                            QIPhaseControl renegotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RENEGOTIATION_PHASE, NegotiationPhase.index);
                            // Both a renegotiation phase at or after the negotiation index and a
                            // PRIVATE_INFORMATION packet in it are required.
                            if (renegotiation != null && ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1) != null)
                            {
                                QIMsg SSPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiation, MsgType.PRIVATE_INFORMATION, 1);
                                // Same measurement and 0.030 limit as in ValidateSubtest5.
                                timingsout = SSPacket.dStartTime - Endpacket.dStartTime;
                                // A gap of exactly 0.030 fails; a negative gap passes.
                                if (timingsout < 0.030)
                                {
                                    reslttimingresult.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    reslttimingresult.UpdateTestResult(TestResult.FAIL);
                                }
                                reslttimingresult.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(timingsout));
                                qitest.AddTest(reslttimingresult);
                            }
                            else
                            {
                                reslttimingresult.UpdateTestResult(TestResult.ERROR);
                                reslttimingresult.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                                qitest.AddTest(reslttimingresult);
                            }

                        }
                        else
                        {
                            // Without the end packet the timing result is not added at all.
                            SRQ_End_timing.UpdateTestDesc("Tester failed to send SRQ/en data packet , Verify the setup and rerun");
                            SRQ_End_timing.UpdateTestResult(TestResult.FAIL);
                            qitest.AddTest(SRQ_End_timing);
                        }
                    }
                    else
                    {
                        responseresult.UpdateTestResult(TestResult.FAIL);
                        responseresult.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(responseresult);
                    }
                }
                else
                {
                    responseresult.UpdateTestResult(TestResult.FAIL);
                    responseresult.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(responseresult);
                }
            }
            else
            {
                // Without negotiation nothing else is graded for this capture.
                NegotiationResult.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                NegotiationResult.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(NegotiationResult);
            }
            return retVal;
        }

        /// <summary>
        /// Adds no result to qitest and returns false.
        /// </summary>
        public bool ValidateSubtest7(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            return retVal;
        }

        /// <summary>
        /// Adds no result to qitest and returns false.
        /// </summary>
        public bool ValidateSubtest8(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            return retVal;
        }

        /// <summary>
        /// Runs one extra capture with the temperature peak tracker on and adds that peak to the
        /// running list. It then reports pass when the highest peak recorded so far is below
        /// maxtemp. Only PTU_SPEC_277_MM and ALIGNMENT_10_DISK are handled; any other coil records
        /// nothing.
        /// </summary>
        public bool RUN_Test(QITestResult qITestResult, CoilType coil, double maxtemp)
        {
            // Returns false from every branch; the verdict is written only to qITestResult.
            bool retval = false;
            if (coil == CoilType.PTU_SPEC_277_MM)
            {
                // These are the PTU offset and Ref-Q settings used by present-object items 2 and
                // 4.
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(335));
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                // The peak is tracked only while StartTestCase runs, so it must be enabled before
                // the call and disabled straight after, before the value is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 4, CoilType.ALIGNMENT_10_DISK);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                // The reading is stored before the coil swap below, so the swap and the wait that
                // follow it add nothing to this peak.
                double tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(tempvalue);
                // After the reading, the BSUT coil is removed, and 500 ms later the requested coil
                // is placed.
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.BSUT_SPEC_277_MM, true);
                ObjComm.WaitFor(500, null, false);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, coil, true);
                // Waits up to ten minutes for 60 valid messages before the verdict, although the
                // temperature has already been read.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                // itempvalues is a field and is never cleared, so the maximum spans every call on
                // this instance. For example, peaks of 41.2 and 39.8 give 41.2.
                double maxvalue = itempvalues.Max();
                // The limit is strict: a peak equal to maxtemp fails.
                if (maxvalue < maxtemp)
                {
                    // The pass description shows the highest peak so far, which may come from an
                    // earlier call rather than this one.
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    // The "##.###" format drops trailing zeros; 40.5 prints as "40.5".
                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                }
                // Returns false whether the verdict was pass or fail.
                return retval;


            }
            else if (coil == CoilType.ALIGNMENT_10_DISK)
            {
                // A potential power above 10 selects the 705 offset; otherwise 470 is used.
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(705));
                else
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, (int)(470));
                // Same Ref-Q setting as the PTU branch; only the offset choice and the negotiate
                // call differ.
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10); // Configure Ref-Q factor to 1.0
                // As in items 3, 5 and 7, the alignment-coil branch enables this before
                // StartTestCase.
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase((ushort)ReportTypeEnum.TD_5_4_3_3_FOD_before_power_transfer, 4, CoilType.ALIGNMENT_10_DISK);
                // Tracking is turned off right after the start call, before the value is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Both branches add to the same list.
                itempvalues.Add(tempvalue);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.BSUT_SPEC_277_MM, true);
                ObjComm.WaitFor(500, null, false);
                // The coil placed back is the one requested, ALIGNMENT_10_DISK in this branch.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, coil, true);
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                // Peaks from PTU calls and alignment calls share one list, so a high reading from
                // either branch affects the later verdicts of both. Max always sees at least one
                // value here, because one was just added.
                double maxvalue = itempvalues.Max();
                if (maxvalue < maxtemp)
                {
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    // A peak below 1 prints without a leading zero, since '#' marks an optional
                    // digit; for example, 0.75 prints as ".75".
                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                }
                else
                {
                    // Fails when the highest peak so far is equal to or above maxtemp.
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxvalue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                }
                // Returns false after recording either verdict.
                return retval;
            }
            else return retval;

        }
    }
}
