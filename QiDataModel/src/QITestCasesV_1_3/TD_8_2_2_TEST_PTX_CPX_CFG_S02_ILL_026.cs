/*
 * Runs one tester scenario on the primary coil in which the tester sends an ADT_4o packet, then
 * grades the capture. ExecuteTestcase starts the service. When the case is selected, it also
 * builds the ETP payload, starts and stops power transfer, waits for the ADT_4o status message
 * from AddStatusMsgs, and stores the capture as a QIvalidationhelper. ValidateTest grades the
 * first stored capture and adds up to two subtests to the case result: whether ADT_4o was seen in
 * the WLD_ACTIVE phase, and the T_terminate timing to a later WLP_ACTIVE phase. testCase must be
 * set, and ExecuteTestcase run first, or there is nothing to grade.
 */
using TeldeVio;
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using AppFrameWork;
    using TelroTra;
    using QiDataModel.QITestCases;


    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_026 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both read TestId and
        /// TestResultObject from it with no null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }
        /// <summary>
        /// Filled by ExecuteTestcase. ValidateTest() grades only element 0, so a repeated run
        /// appends a capture that is never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }
        private List<byte> payload = new List<byte>();
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_026()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
            
        }
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Start_Service and Stop_Service run as a pair for this TestId whether or not the case
            // is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // An unselected case leaves qIvalidationhelpers empty, so ValidateTest outside manual
            // mode marks it COMPLETE_INC.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //(verify this through ETP)  This protocol element is called ADT/4o
                payload = ObjComm.objhelper.UpdatePayload(71);
                // The command is the leading byte 0x47 followed by the payload. 0x47 is 71, the
                // same value passed to UpdatePayload above.
                List<byte> testcasepayload = new List<byte> { 0x47 };
                testcasepayload.AddRange(payload);
                //Tester Configuration & ETP commands
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY_COIL, TeldeVio.SectionID.ERR_HANDLING_CFG, false, true, testcasepayload, false, -1, true, 0, false, false, -1);

                //BSUT Has been configured to Wait for Tester to start power transfer, Tester send message through ETP ADT/4o to EPP
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StartPT, CoilType.PRIMARY_COIL, true, true);
                // Power transfer runs only between the StartPT and StopPT calls, with WaitFor(500)
                // between them.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.StopPT, CoilType.PRIMARY_COIL, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // ValidateTest later searches this Getupdatedmsgs snapshot for phases and packets.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            // retVal is never changed. The outcome is recorded on testCase.TestResultObject by
            // ValidateTest.
            return retVal;
        }
        public bool ValidateTest()
        {
            bool retVal = false;

            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the subtests are added, the current TestResult is passed back through
                    // UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult((TestResult)testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.COMPLETE_INC);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return retVal;
        }

        /// <summary>
        /// The bool stays false on every path. Results reach the caller only through the subtests
        /// added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            
            try
            {
                QITestResult QIsubtest1 = new QITestResult("TD_8_2_2 : Verify ADT 4 Odd packet", 1);
                QITestResult QIsubtest2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double NoOfTimesPktSent = 0;
                // The search for WLD_ACTIVE starts at index 0. A null result takes the
                // illegal-packet branch at the end.
                var propprog = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.WLD_ACTIVE, 0);

                if (propprog != null)
                {
                    var numpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(propprog, TeldeVio.MsgType.ADT_4o);
                    if (numpkt != null)
                    {
                        // Maps the packet's global index and start and stop times onto subtest 1,
                        // so the result points at the captured ADT_4o packet.
                        ModuleHelper.Map_TestResult_Index_Timing(QIsubtest1, numpkt.GlobalPktIndex, numpkt.dStartTime, numpkt.dStopTime);
                        QIsubtest1.UpdateTestResult(TestResult.PASS);
                        QIsubtest1.UpdateTestDesc("Tester sent ADT/4o packet at " + ModuleHelper.FormatTime(numpkt.dStartTime, Units.MICRO), -1);


                       

                        qITest.AddTest(QIsubtest1);

                        // The search starts from the WLD_ACTIVE phase's index, so earlier phases
                        // are not used for the timing.
                        var befattach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.WLP_ACTIVE, propprog.index, 1);

                        if (befattach != null)
                        {
                            var detachpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(befattach, TeldeVio.MsgType.WLP_ADV_SIG_STR, 1);
                            ObjComm.objhelper.GetT_terminate(QIsubtest2, detachpkt, numpkt);
                            qITest.AddTest(QIsubtest2);
                        }
                        else
                        {
                            QIsubtest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms", -1);
                            QIsubtest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(QIsubtest2);
                        }
                        
                    }
                    else
                    {
                        // When the phase is present but has no ADT_4o packet, subtest 1 is
                        // COMPLETE_INC and subtest 2 is never added.
                        QIsubtest1.UpdateTestResult(TestResult.COMPLETE_INC);
                        QIsubtest1.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun", -1);
                        qITest.AddTest(QIsubtest1);
                    }
                }
                else
                {


                    // With no WLD_ACTIVE phase, subtest 1 is graded using the ADT_4o message
                    // length, and subtest 2 is not added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(QIsubtest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(TeldeVio.MsgType.ADT_4o));
                    qITest.AddTest(QIsubtest1);
                }
               
            }
            catch (Exception ex)
            {
                // The exception is logged with the TestId and false is returned. Subtests already
                // added to qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.GENERAL_ERROR_INFO, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Defines the single message that waitforvalidMsgs waits for (ADT_4o), and the operator
        /// texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Test validation for capturing, decoding and validating the received packets
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement sme1 = new StatusMessageElement(TeldeVio.MsgType.ADT_4o, false, 1, TeldeVio.MsgDecodedEnum.Incorrect_Power_Profile);

            sme1.strReceivedExpData = "Tester sent ADT/4o data packet.";
            sme1.strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!";
            statusmsgs.Add(sme1);
            return new StatusMessage(statusmsgs, 1);
        }
    }
}
