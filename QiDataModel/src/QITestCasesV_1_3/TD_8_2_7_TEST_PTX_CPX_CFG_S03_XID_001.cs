/*
 * Runs and judges a test in which the tester sends an extended identification (XID) packet during
 * the configuration phase of a PTX/CPX session. ExecuteTestcase builds the payload from the XID
 * test-case decode plus the XID message type, starts test number 7, and has the operator place and
 * then remove the coil. It then waits and stores the capture as one validation helper.
 * ValidateTest reads the first stored helper and records subresults for the configuration packet,
 * the identification packet check and the XID packet. Validation depends on the helper list that
 * ExecuteTestcase fills.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_7_TEST_PTX_CPX_CFG_S03_XID_001 : iTestCase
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


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_7_TEST_PTX_CPX_CFG_S03_XID_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper> { };
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The service is started and stopped with the test id even when the test is
            // unselected; in that case no helper is stored.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This empty list is replaced by the result of EnumDecodeV_1_3, and the bytes from
                // UpdatePayload for the XID type are then appended to it.
                List<Byte> byData = new List<Byte>();
                byData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.XID);
                byData.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ExtendedIdentificationPacket));


                ObjComm.StartTestCase_V_1_3(7, CoilType.PTX, SectionID.CPX, false, true, byData);
                // The operator is prompted to place the coil, there is a wait of 500, and then the
                // operator is prompted to remove it.
                ObjComm.Pol_UserInteractions(TestAction.Interact, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX);
                // This wait is given only the count 10, the one-minute limit and the update count,
                // with no status message.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount);
                // Only one helper is stored per run; ValidateTest uses index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;
            // Manual mode skips validation entirely and leaves the stored result unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means nothing was captured, so the whole test is
                    // reported as ERROR.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }
            return bRet;
        }



        /// <summary>
        /// Without the configuration phase, only s3 is added, as ERROR. When the phase is found,
        /// all three subresults are added independently: a missing configuration packet makes s1
        /// FAIL, and a missing XID makes s3 ERROR. s2 is checked whatever the outcome of the
        /// others. An exception is logged, and subresults added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult s1 = new QITestResult("TD_8_2_7 : Verify configuration packet", 1);
                QITestResult s2 = new QITestResult("TD_8_2_7 : Verify Ext bit field", 2);
                QITestResult s3 = new QITestResult("TD_8_2_7 : Verify Extended Identification packet", 3);
                
                // The configuration phase is looked up with the XID message type, so a found phase
                // is expected to carry the XID.
                QIPhaseControl phase_Cfg = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 0, MsgType.ExtendedIdentificationPacket);
                if (phase_Cfg != null)
                {
                    QIMsg configPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_Cfg, MsgType.Configuration, 1);
                    // Both packets are fetched before either is checked; a null from one only
                    // affects its own subresult and does not stop the others.
                    QIMsg cfg_xidpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_Cfg, MsgType.ExtendedIdentificationPacket, 1);
                   
                    if (configPkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(s1, configPkt.GlobalPktIndex, configPkt.dStartTime, configPkt.dStopTime);
                        s1.UpdateTestDesc("Tester sent configuration packet");
                        s1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(s1);
                    }
                    else
                    {
                        s1.UpdateTestResult(TestResult.FAIL);
                        s1.UpdateTestDesc("Tester unable to send configuration packet ,Verify the setup and rerun");
                        qITest.AddTest(s1);
                    }

                    QIMsg idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_Cfg, MsgType.Identification, 1);
                    // VerifyIdentificationPacket receives idpkt even when it is null and decides
                    // s2's outcome itself.
                    ObjComm.objhelper.VerifyIdentificationPacket(s2, idpkt, 1);
                    qITest.AddTest(s2);


                    if (cfg_xidpkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(s3, cfg_xidpkt.GlobalPktIndex, cfg_xidpkt.dStartTime, cfg_xidpkt.dStopTime);
                        s3.UpdateTestResult(TestResult.PASS);
                        // s3's description carries the XID start time as formatted by
                        // ModuleHelper.FormatTime.
                        s3.UpdateTestDesc("Tester sent XID packet at " + ModuleHelper.FormatTime(cfg_xidpkt.dStartTime));
                        qITest.AddTest(s3);
                    }
                    else
                    {
                        s3.UpdateTestResult(TestResult.ERROR);
                        s3.UpdateTestDesc("Tester unable able to send XID packet ,Verify the setup and rerun");
                        qITest.AddTest(s3);
                    }
                }
                else
                {
                    s3.UpdateTestResult(TestResult.ERROR);
                    s3.UpdateTestDesc("Tester unable to send XID data packet");
                    qITest.AddTest(s3);
                }
            }
            catch (Exception ex)
            {
                // The log entry joins the test id, the method name and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Output, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRet;
        }


        /// <summary>
        /// Describes one expected XID packet from the tester, with the texts shown to the operator
        /// when it has or has not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _Elements = new List<StatusMessageElement> { };
            StatusMessageElement e1 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, false, 1, MsgDecodedEnum.E_NONE);
            e1.strReceivedExpData = "Tester sent XID data packet.";
            e1.strNotreceivedExpData = "Tester yet to send XID data packet, please adjust the coil!";
            _Elements.Add(e1);
            return new StatusMessage(_Elements, 1);
        }
    }
}
