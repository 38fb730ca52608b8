/*
 * Runs TD_8_2_5. ExecuteTestcase builds a configuration packet that carries a random manufacturer
 * code in its PRMC bytes, sends it on a Type A coil through the shared tester configuration
 * object, waits for capture and stores the captured messages. The code is kept in the mancode
 * field, because ValidateTest later grades it and reports it. Validation finds the first ping
 * phase in the capture, checks that the configuration packet was sent, then checks the
 * identification packet and the chosen code. ExecuteTestcase must run first; until then mancode is
 * 0, which validation grades as INCOMPLETE.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_001 :  Verify positive ACK response to Configuration packet 
	/// with Section ID = 8 and valid PRMC field value.
	/// 
	/// Comments:  TD_8_2_5 PASS if Received Tester sent CFG packet with selected Man Code and Validate ID response.
	///              
    /// </summary>
    internal class TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_001 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject; every tester call here goes
        /// through it via ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        /// <summary>
        /// Gains one helper per selected run; ValidateTest reads only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Set by GetRandomPRMC in ExecuteTestcase; only its low 16 bits go into the packet, and
        /// ValidateTest reads the full value back.
        /// </summary>
        uint mancode = 0;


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

        public TD_8_2_5_TEST_PTX_CPX_CFG_S02_VMC_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// Always returns false; results are judged later by ValidateTest from qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bretval = false;

            // Uses the one-argument Start_Service, with no sub-test id, and runs even when the
            // case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The packet is two fixed bytes, then the two code bytes, then four random bytes,
                // eight bytes in all.
                List<byte> listCFGpkt = new List<byte>
                                {
                                    (byte)0x71,
                                    (byte)0x10
                                };

                mancode = ModuleHelper.GetRandomPRMC();

                // The code is stored high byte first, so 0x1234 becomes 0x12 then 0x34; the masks
                // drop any bits above 16.
                listCFGpkt.Add((byte)((mancode >> 8) & 0xFF));
                listCFGpkt.Add((byte)((mancode) & 0xFF));

                List<byte> payload2bytes = ObjComm.objhelper.getrandomData(4);
                // Clears the top bit of the first random byte, so 0xC5 becomes 0x45; the other
                // three bytes stay as generated.
                payload2bytes[0] = (byte)(payload2bytes[0] & 0x7F);

                listCFGpkt.AddRange(payload2bytes);

                ObjComm.StartTestCase_V_1_3((int)LPP_QI_Tester.TesterTestCasesV_1_3.TD_8_2_5, CoilType.WPC_Type_A, SectionID.QECH, false, true, listCFGpkt);

                ObjComm.Pol_UserInteractions(TestAction._CheckAndProceed, CoilType.WPC_Type_A, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction._validation, CoilType.WPC_Type_A, true, true);

                // Waits for captured messages while prompting with AddStatusMsgs; 10 and 180 are
                // passed directly rather than through a timing parameter.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The captured messages become the single helper that ValidateTest evaluates.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Type_A));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bretval;
        }

        /// <summary>
        /// Manual mode skips evaluation and returns false; otherwise the first helper is validated,
        /// or INCOMPLETE is recorded when nothing was captured.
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

                    // Writes the current TestResult of TestResultObject back after the sub-results
                    // have been added.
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
        /// Adds up to three sub-results to qITest and always returns false; an exception is logged
        /// to the debug logger and keeps whatever was already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult objPktCheck = new QITestResult("TD_8_2_5 : Verify configuration packet", 1);
                QITestResult objVerMN = new QITestResult("TD_8_2_5 : Verify minor version", 2);
                QITestResult objVerManCode = new QITestResult("TD_8_2_5 : Verify Manufacturer code", 3);

                //Expected_QIPhase
                QIPhaseControl expectedQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type._QPing, 0, 2, MsgType._MSPT);

                if (expectedQIphase != null)
                {
                    //validate Configuration Packet
                    QIMsg ExpectedPingCFGpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedQIphase, MsgType.Configuration, 1);

                    if (ExpectedPingCFGpkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(objPktCheck, ExpectedPingCFGpkt.GlobalPktIndex, ExpectedPingCFGpkt.dStartTime, ExpectedPingCFGpkt.dStopTime);
                        objPktCheck.UpdateTestResult(TestResult.PASS);
                        objPktCheck.UpdateTestDesc("Tester sent Configuration packet at " + ModuleHelper.FormatTime(ExpectedPingCFGpkt.dStartTime, Units.MS));
                        qITest.AddTest(objPktCheck);
                    }
                    else
                    {
                        // A missing configuration packet is recorded as FAIL, but the
                        // identification check below still runs.
                        objPktCheck.UpdateTestResult(TestResult.FAIL);
                        objPktCheck.UpdateTestDesc("Tester failed to send Configuration packet");
                        qITest.AddTest(objPktCheck);
                    }

                    //validate Identification packet
                    QIMsg ExpectedIDpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expectedQIphase, MsgType._IDT, 1);

                    if (ExpectedIDpkt != null)
                    {
                        // VerifyIdentificationPacket writes the minor-version result into
                        // objVerMN, with its -1 and 0x00 arguments passed as given.
                        ObjComm.objhelper.VerifyIdentificationPacket(objVerMN, ExpectedIDpkt, -1, 0x00, -1, 0x00);
                        qITest.AddTest(objVerMN);
                        // The code check is INCOMPLETE when mancode is 0x0000, 0x0024, 0xCACA or
                        // 0xFFFF, and PASS for any other value, such as 0x1234.
                        if (!((mancode != 0x00) && (mancode != 0x24) && (mancode != 0xCACA)) || (mancode == 0xFFFF))
                        {
                            objVerManCode.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                        else
                        {

                            objVerManCode.UpdateTestResult(TestResult.PASS);
                        }

                        // Values above 0xFF print as they are, so 0x1234 gives "0x1234"; smaller
                        // values get "00" placed after the 0x, so 0x24 gives "0x0024".
                        if (mancode > 0xFF)
                        {
                            objVerManCode.UpdateTestDesc("Tester set PRMC field is 0x" + mancode.ToString("X").ToUpper());
                        }
                        else
                        {
                            objVerManCode.UpdateTestDesc("Tester set PRMC field is 0x00" + mancode.ToString("X").ToUpper());

                        }
                        qITest.AddTest(objVerManCode);
                    }

                    else
                    {
                        // Without an identification packet, only objVerMN is recorded, as
                        // INCOMPLETE; the manufacturer code result is never added.
                        objVerMN.UpdateTestResult(TestResult.INCOMPLETE);
                        objVerMN.UpdateTestDesc("Tester failed to send ID packet, Verify the setup and rerun");
                        qITest.AddTest(objVerMN);
                    }
                }
                else
                {
                    // No ping phase means the configuration packet could not be found at all, so
                    // only this FAIL is reported.
                    objPktCheck.UpdateTestResult(TestResult.FAIL);
                    objPktCheck.UpdateTestDesc("Tester failed to send configuration packet,verify the setup and rerun");
                    qITest.AddTest(objPktCheck);
                }
            }
            catch (Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FW, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        #region Status Message

        /// <summary>
        /// Builds the single-element prompt for the configuration packet that is shown during the
        /// wait in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listMsgEle = new List<StatusMessageElement>();

            StatusMessageElement statMsgEle = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum._CPN); //CFG Config
            statMsgEle.strReceivedExpData = "Tester sent Configuration data packet.";
            statMsgEle.strNotreceivedExpData = "Tester yet to send Configuration data packet, please adjust the coil!";
            listMsgEle.Add(statMsgEle);

            return new StatusMessage(listMsgEle, 1);
        }

        #endregion

    }
}
