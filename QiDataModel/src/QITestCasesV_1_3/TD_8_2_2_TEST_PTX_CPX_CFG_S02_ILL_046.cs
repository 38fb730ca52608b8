/*
 * Runs the TD_8_2_2 illegal-packet check. ExecuteTestcase builds one random reserved packet and
 * sends it on a Type A coil through the shared tester configuration object. It then waits for the
 * user and for the status prompt from AddStatusMsgs, and stores the captured traffic as a
 * validation helper. ValidateTest later searches that capture for the ping phase, the reserved
 * packet and an ACK in the following phase to measure T_terminate; when no ping phase is found, it
 * falls back to the illegal-packet termination check. The randomPacket field links both steps, so
 * ExecuteTestcase must run first, because First() on an empty list throws
 * InvalidOperationException.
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
    /// TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_046: Verify response to Reserved packet with Section ID = 8.
    /// 
    /// Comments: Test case TD_8_2_2 Pass, If Tester sent a Reserved packet and BSUT detached within T_terminate.
    /// </summary>
    internal class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_046 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject; every tester call in this class
        /// goes through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        /// <summary>
        /// Gains one entry per selected run of ExecuteTestcase; ValidateTest reads only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Only the first element is used, for the header byte, the status prompt and the packet
        /// lookups during validation.
        /// </summary>
        private List<MsgType> randomPacket = new List<MsgType>();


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

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_046()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// Returns false in every case; the outcome is stored through qIvalidationhelpers and
        /// judged later by ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bretval = false;
            // Start_Service and Stop_Service bracket the run even when the test case is not
            // selected, in which case nothing is sent or captured.
            ObjComm.Start_Service(testCase.TestId.ToString(), testCase.CurrentSubTestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> listReservedpkt = new List<byte>();

                // Reserved Three Bytes Packets
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);

                // The header byte is the chosen type's enum value cast to a byte; UpdatePayload
                // then supplies the payload bytes that follow that header.
                listReservedpkt.Add((byte)(int)randomPacket.First());

                listReservedpkt.AddRange(ObjComm.objhelper.UpdatePayload((byte)(int)randomPacket.First()));

                ObjComm.StartTestCase_V_1_3((uint)LPP_QI_Tester.TesterTestCasesV_1_3.TD_8_2_2, CoilType.WPC_Type_A, SectionID.QECH, false, true, listReservedpkt, false, -1, true, 0);

                ObjComm.Pol_UserInteractions(TestAction._CheckAndProceed, CoilType.WPC_Type_A, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction._validation, CoilType.WPC_Type_A, true, true);

                // Waits for captured messages while prompting with AddStatusMsgs, with 300 and the
                // one-minute timing parameter passed as its limits.
                ObjComm.waitforvalidMsgs(300, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The messages captured up to this point become the helper that ValidateTest
                // inspects.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Type_A));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), testCase.CurrentSubTestId);

            return bretval;
        }

        /// <summary>
        /// In manual mode nothing is evaluated and false is returned; otherwise the first helper is
        /// validated, or INCOMPLETE is recorded when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bretval = false;

            #region TEST_VALIDATION

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bretval = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Writes the current TestResult of TestResultObject back through
                    // UpdateTestResult after the sub-results have been added.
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


        /// <summary>
        /// Adds sub-results to qITest and always returns false; an exception is logged to the debug
        /// logger and keeps any sub-results already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult objPktCheck = new QITestResult("TD_8_2_2 : Verify Reserved packet", 1);
                QITestResult objVerITerm = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double total_actualTime = 0;

                //Expected_QIPhase
                QIPhaseControl ReceivedQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._QPing, 0, 0, MsgType._MSPT);

                if (ReceivedQIphase != null)
                {
                    //validate Reserved Packet
                    QIMsg ReservedPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ReceivedQIphase, randomPacket.First(), 0);


                    if (ReservedPkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(objPktCheck, ReservedPkt.GlobalPktIndex, ReservedPkt.dStartTime, ReservedPkt.dStopTime);
                        objPktCheck.UpdateTestResult(TestResult.PASS);
                        objPktCheck.UpdateTestDesc("Tester sent Reserved packet at " + ModuleHelper.FormatTime(ReservedPkt.dStartTime, Units.MS));
                        qITest.AddTest(objPktCheck);

                        //ATR_or_NHD_Phase
                        QIPhaseControl SelPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._None, ReceivedQIphase.index, 1,  MsgType._MSPT);

                        if (SelPhase != null)
                        {
                            QIMsg ACKTTermRec = ObjComm.objhelper.GetExpectedPacketfromPhase(SelPhase, MsgType.ACK, 1);
                            // T_terminate is taken between the reserved packet and the first ACK
                            // in that next phase; GetT_terminate writes the result into
                            // objVerITerm.
                            ObjComm.objhelper.GetT_terminate(objVerITerm, ACKTTermRec, ReservedPkt);
                            qITest.AddTest(objVerITerm);
                        }
                        else
                        {
                            objVerITerm.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            objVerITerm.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(objVerITerm);
                        }
                    }
                    else
                    {
                        objPktCheck.UpdateTestResult(TestResult.INCOMPLETE);
                        objPktCheck.UpdateTestDesc("Tester unable to send Reserved packet,Verify the setup and rerun");
                        qITest.AddTest(objPktCheck);
                    }

                }
                else //NAK Termination
                {
                    // With no ping phase, judging goes to the illegal-packet termination routine,
                    // with the expected length taken from the reserved type's enum.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(objPktCheck, qIvalidationhelper, AppFrameWork.EnumHelper.GetMsgLengthfromEnum(randomPacket.First()));
                    qITest.AddTest(objPktCheck);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FW, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return bRetVal;
        }

        #region Status Message

        /// <summary>
        /// Builds the single-element prompt used during the wait in ExecuteTestcase; it reads
        /// randomPacket, so it must run after that field is filled.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listMsgEle = new List<StatusMessageElement>();

            StatusMessageElement statMsgEle = new StatusMessageElement(randomPacket.First(), false, 1, MsgDecodedEnum._CPN);
            statMsgEle.strReceivedExpData = "Tester sent Reserved packet.";
            statMsgEle.strNotreceivedExpData = "Tester yet to send Reserved packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle);

            return new StatusMessage(listMsgEle, 1);
        }

        #endregion

    }
}
