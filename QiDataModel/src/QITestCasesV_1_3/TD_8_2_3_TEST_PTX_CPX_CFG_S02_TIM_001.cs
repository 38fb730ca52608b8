/*
 * Runs test TD_8_2_3 on the tester and judges the capture: the tester must have sent a
 * configuration packet, and the gap from its identification packet to that configuration packet
 * must pass the timing check. ExecuteTestcase starts the service, starts the test on the tester,
 * prompts the user, waits for the two packets listed by AddStatusMsgs, stores one validation
 * helper built from the captured messages, and stops the service. ValidateTest then reads the
 * first stored helper and adds sub-results to the test's result object. ExecuteTestcase must run
 * first; with no stored helper, automatic mode marks the result Incomplete.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_3_TEST_PTX_CPX_CFG_S02_TIM_001: 
	/// 
	/// Comments:  PASS if Tester sent Configuration packet and the time between Identification
	///            and Configuration packets (T_Start) is within limits.
    /// </summary>
    internal class TD_8_2_3_TEST_PTX_CPX_CFG_S02_TIM_001 : iTestCase
    {
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject and used for every tester call and
        /// packet lookup in this class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase adds one helper per selected run and ValidateTest reads only index 0, so
        /// on a reused instance index 0 is the oldest capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Interface Implementation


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

        public TD_8_2_3_TEST_PTX_CPX_CFG_S02_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            bool bretval = false;

            // Started whether or not the case is selected; Stop_Service below runs on both paths.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3((int)LPP_QI_Tester.TesterTestCasesV_1_3.TD_8_2_3, CoilType.WPC_Type_A, SectionID.QECH, false, true);

                ObjComm.Pol_UserInteractions(TestAction._CheckAndProceed, CoilType.WPC_Type_A, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction._validation, CoilType.WPC_Type_A, true, true);

                // Waits on the prompt from AddStatusMsgs, which expects the identification packet
                // and then the configuration packet, before the captured messages are read.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Type_A));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bretval;
        }

        public bool ValidateTest()
        {
            bool bretval = false;

            #region TEST_VALIDATION

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The inner overload always returns false, so bretval stays false; the verdict
                    // is carried by TestResultObject.
                    bretval = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);

                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            #endregion

            return bretval;
        }


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult objPktCheck = new QITestResult("TD_8_2_3 : Verify Configuration packet", 1);
                QITestResult objPktISI = new QITestResult("TD_8_2_3 : Verify T_Start", 2);

                //Expected_QIPhase
                QIPhaseControl ExpectedQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._QPing, 0, 2, MsgType._MSPT);


                if (ExpectedQIphase != null)
                {
                    //validate Configuration Packet
                    QIMsg ExpectedIDTpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase, MsgType._IDT, 1);
                    // Both packets are looked up in the same phase, so the timing check compares
                    // two packets from one ping phase.
                    QIMsg ExpectedPingCFGpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase, MsgType.Configuration, 1);

                    // Only the configuration packet decides this sub-result; a missing
                    // identification packet is not reported here and is passed on to the timing
                    // check as null.
                    if (ExpectedPingCFGpkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(objPktCheck, ExpectedPingCFGpkt.GlobalPktIndex, ExpectedPingCFGpkt.dStartTime, ExpectedPingCFGpkt.dStopTime);
                        objPktCheck.UpdateTestResult(TestResult.PASS);
                        objPktCheck.UpdateTestDesc("Tester send Configuration packet at " + ModuleHelper.FormatTime(ExpectedPingCFGpkt.dStartTime, Units.MS));
                        qITest.AddTest(objPktCheck);
                    }
                    else
                    {
                        objPktCheck.UpdateTestResult(TestResult.FAIL);
                        objPktCheck.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and rerun");
                        qITest.AddTest(objPktCheck);
                    }

                    //validateTiming
                    ObjComm.objhelper.validateTimingbetweenMsgs(objPktISI, ExpectedIDTpkt, ExpectedPingCFGpkt, 0.0219, true);
                    qITest.AddTest(objPktISI);

                }
                else
                {
                    objPktCheck.UpdateTestResult(TestResult.FAIL);
                    objPktCheck.UpdateTestDesc("Tester unable to send CFG packet,Verify the setup and re run");
                    qITest.AddTest(objPktCheck);
                }
            }
            catch (Exception ex)
            {

                // The exception is only logged, so sub-results added to qITest before it stay in
                // place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FW, testCase.TestId + "--> ValidateTest()" + ex);
            }
            // Always false; pass or fail lives in the sub-results added to qITest.
            return bRetVal;

        }

        #region Status Message

        /// <summary>
        /// Elements are numbered 1 and 2 in the order the packets are expected, and the count of 2
        /// given to StatusMessage matches the list size.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listMsgEle = new List<StatusMessageElement>();

            StatusMessageElement statMsgEle = new StatusMessageElement(MsgType._IDT, false, 1, MsgDecodedEnum._CPN);//IDT Identification
            statMsgEle.strReceivedExpData = "Tester sent Identification data packet.";
            statMsgEle.strNotreceivedExpData = "Tester yet to send Identification data packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle);

            StatusMessageElement statMsgEle1 = new StatusMessageElement(MsgType.Configuration, false, 2, MsgDecodedEnum._CPN);//CFG Configuration
            statMsgEle1.strReceivedExpData = "Tester sent configuration data packet.";
            statMsgEle1.strNotreceivedExpData = "Tester yet to send configuration data packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle1);

            return new StatusMessage(listMsgEle, 2);
        }

        #endregion

    }
}
