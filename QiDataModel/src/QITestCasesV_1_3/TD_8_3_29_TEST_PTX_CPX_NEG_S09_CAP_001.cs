/*
 * Runs one compliance check on a transmitter under test and grades its capability reply to a
 * GRQ/cap request. ExecuteTestcase drives the tester through coil insertion and an analog ping,
 * waits for the packets that AddStatusMsgs describes, and appends the captured traffic to the
 * shared qIvalidationhelpers list. ValidateTest() therefore depends on ExecuteTestcase having run
 * first, and it reads only the first stored helper. The two-argument overload finds the GRQ/cap
 * request and its reply in that capture. It builds a tree of QITestResult rows that compare the
 * reply fields with fixed codes and with self-declaration values held in QIHelper.
 */
using System;
using System.Collections.Generic;


using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel;
using QiDataModel.QITestCasesV_1_3;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase stays null until something assigns it, and both ExecuteTestcase and ValidateTest
    /// dereference it at once, so it must be set before either runs.
    /// </summary>
    class TD_8_3_29_TEST_PTX_CPX_NEG_S09_CAP_001 : iTestCase
    {

        #region Constructor and Variables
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

        /// <summary>
        /// Comm object taken from QI_TesterCommCfg in the constructor; every hardware step, message
        /// capture and packet lookup in this class goes through it or its objhelper.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// One QIvalidationhelper is appended per selected execution; validation uses only index 0,
        /// so helpers from later runs on the same instance are never graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }  // get method
            set { _qivalidation = value; } // set method
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// The helper list starts empty rather than null, so ValidateTest can test Count and report
        /// NOT_COMPLETED even when no capture was ever made.
        /// </summary>
        public TD_8_3_29_TEST_PTX_CPX_NEG_S09_CAP_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();


        }
        #endregion

        #region Testcase Execution
        /// <summary>
        /// Function to execute test procedure
        /// </summary>
        /// <returns>
        /// True/False based on Execution of test procedure
        /// </returns>

        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Start_Service runs before the selection check and Stop_Service after it, so the two
            // calls stay paired even when the case is not selected and nothing is captured.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The 29 passed here matches the TD_8_3_29 labels on the result rows built during
                // validation.
                ObjComm.StartTestCase_V_1_3(29, CoilType.Active_PTx_Coil, SectionID.S009_Analog_Ping, false);


                // The operator prompt to insert the coil comes before the analog ping prompt, with
                // a WaitFor(500) between them.
                ObjComm.Pol_UserInteractions(TestAction.INSERT_COIL, CoilType.Inactive_TX);


                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.START_ANALOG_PING, CoilType.Active_PTx_Coil);

                // Blocks on the expectations built by AddStatusMsgs, using
                // ObjComm.iFWmsupdateCount as the reference count for newly arrived messages.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The gathered messages are stored whether or not the wait saw every expected
                // packet; any gap then shows up as NOT_COMPLETED or FAIL rows during validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Active_PTx_Coil));


            }

            ObjComm.Stop_Service(testCase.TestId);


            return retVal;
        }
        #endregion

        #region ValidateTests

        /// <summary>
        /// Validate Test procedure
        /// </summary>
        /// <returns>
        /// True/False based on Validation
        /// </returns>
        public bool ValidateTest()
        {

        
            bool retVal = false;

            // In manual mode the result object is left untouched and the initial retVal is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture exists, for example because the case was not
                // selected, and this is reported as NOT_COMPLETED with a rerun hint rather than as
                // FAIL.
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-results under testCase.TestResultObject; that
                    // object's TestResult is then passed back into UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_COMPLETED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }



            return retVal;
        }

        /// <summary>
        /// Validate Test procedure
        /// </summary>
        /// <param name="qIvalidationhelper">
        /// Validation helper for Mode control messages
        /// </param>
        ///  /// <param name="qITest">
        /// Test Case result
        /// </param>
        /// <returns>
        /// True/False based on Validation
        /// </returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool retVal = false;

            // An exception from any lookup or decoded element, for instance a null element whose
            // ParamValue is read, is logged with the test id and swallowed; rows already added to
            // qITest stay in place.
            try
            {
                // All rows are created up front at increasing LEVELS columns, but only rows later
                // passed to AddTest appear in qITest, so each failure branch shows only the rows
                // it touched.
                QITestResult QI_Neg_TD_8_3_1 = new QITestResult("TD_8_3_29 : Verify Negotation Phase", (int)LEVELS.COL0);
                QITestResult QI_ID_TD_8_3_pkt1 = new QITestResult("TD_8_3_29 : Verify GRQ/CAP packet", (int)LEVELS.COL1);
                QITestResult QI_ID_Cfg_TD_8_3_pkt1 = new QITestResult("TD_8_3_29 : Validate Negotiable Load power in GRQ/CAP packet", (int)LEVELS.COL2);
                QITestResult QI_ID_Cfg_TD_8_3_pkt2 = new QITestResult("TD_8_3_29 : Validate Potential Load Power in GRQ/CAP packet", (int)LEVELS.COL3);
                QITestResult QI_ID_Cfg_TD_8_3_pkt3 = new QITestResult("TD_8_3_29 : Check Potential Load > Negotiable Load", (int)LEVELS.COL4);
                QITestResult QI_ID_Cfg_TD_8_3_pkt4 = new QITestResult("TD_8_3_29 : Check Potential Load Power", (int)LEVELS.COL5);
                QITestResult QI_ID_Cfg_TD_8_3_pkt5 = new QITestResult("TD_8_3_29 : Validate AR bit", (int)LEVELS.COL6);
                QITestResult QI_ID_Cfg_TD_8_3_pkt6 = new QITestResult("TD_8_3_29 : Validate OB bit", (int)LEVELS.COL7);
                QITestResult QI_ID_Cfg_TD_8_3_pkt7 = new QITestResult("TD_8_3_29 : Validate WPID bit", (int)LEVELS.COL8);
                QITestResult QI_ID_Cfg_TD_8_3_pkt8 = new QITestResult("TD_8_3_29 : Validate NRS bit", (int)LEVELS.COL9);
                QITestResult QI_ID_Cfg_TD_8_3_pkt9 = new QITestResult("TD_8_3_29 : Validate Reserved bits", (int)LEVELS.COL10);

                QIPhaseControl objectphase = null;


                // Searches the Identification and Configuration phase for one that holds the
                // GRQ/cap message matched with these arguments; a null phase means the request was
                // never seen, and only the top row is added, as NOT_COMPLETED.
                objectphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, MsgType.rps_grq_cap, 0x31, MsgDecodedEnum.IsInvalidBytes, false);


                if (objectphase != null)
                {
                    QI_Neg_TD_8_3_1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QI_Neg_TD_8_3_1);
                    // The request is fetched again from the found phase with the same type and
                    // match arguments, and its packet index and start and stop times are linked to
                    // the row so the report can point at it.
                    QIMsg GRQcapMsg = ObjComm.objhelper.GetExpectedQIMessage(objectphase.qIMsgs, MsgType.rps_grq_cap, MsgDecodedEnum.IsInvalidBytes, 0x31);
                    if (GRQcapMsg != null)
                    {
                        QI_ID_TD_8_3_pkt1.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(QI_ID_TD_8_3_pkt1, GRQcapMsg.GlobalPktIndex, GRQcapMsg.dStartTime, GRQcapMsg.dStopTime);
                    }
                    else
                    {
                        QI_ID_TD_8_3_pkt1.UpdateTestResult(TestResult.FAIL);
                        QI_ID_TD_8_3_pkt1.UpdateTestDesc("GRQ_cap data packet is not observed.");

                    }


                    qITest.AddTest(QI_ID_TD_8_3_pkt1);

                    // The reply is looked up in the whole capture, qIvalidationhelper.qIMsgs, with
                    // the request as the anchor, not just in the phase that held the request.
                    if (GRQcapMsg != null)
                    {
                        TeldeVio.QIMsg objectMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GRQcapMsg, MsgDecodedEnum.EOT_RESPONSE);




                        if (objectMsg != null)
                        {
                            // Only a PTC reply is decoded field by field; any other reply type
                            // fails the first field row, with the received type in its
                            // description, and the other eight field rows are never added.
                            if (objectMsg.msgType == MsgType.rps_ptc)
                            {

                                // All nine field rows point at the same reply packet, because
                                // every field they check is decoded from it.
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt1, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt2, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt3, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt4, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt5, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt6, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt7, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt8, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);
                                ModuleHelper.Map_TestResult_Index_Timing(QI_ID_Cfg_TD_8_3_pkt9, objectMsg.GlobalPktIndex, objectMsg.dStartTime, objectMsg.dStopTime);


                                QIMsgElement pactmsg = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_5W_S);

                                // The negated chain passes only when the raw value equals one of
                                // the four listed codes: a raw 0x10 makes one inequality false, so
                                // the row passes, while 0x11 makes all four true, so the row
                                // fails.
                                if (!(pactmsg.ParamValue != 0x0A && pactmsg.ParamValue != 0x10 && pactmsg.ParamValue != 0x18 && pactmsg.ParamValue != 0x1E))
                                    QI_ID_Cfg_TD_8_3_pkt1.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt1.UpdateTestResult(TestResult.FAIL);




                                // The description shows the decoded value, while the pass decision
                                // above used the raw ParamValue.
                                QI_ID_Cfg_TD_8_3_pkt1.UpdateTestDesc("Negotiable Load Power of Power Transmitter Capability packet is " + pactmsg.DecodedVal.ToString());


                                QIMsgElement potloadpw = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_PWR);
                                // Potential load power is graded against the same four raw codes
                                // as the negotiable load power.
                                if (!(potloadpw.ParamValue != 0x0A && potloadpw.ParamValue != 0x10 && potloadpw.ParamValue != 0x18 && potloadpw.ParamValue != 0x1E))
                                    QI_ID_Cfg_TD_8_3_pkt2.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt2.UpdateTestResult(TestResult.FAIL);



                                QI_ID_Cfg_TD_8_3_pkt2.UpdateTestDesc("Potential Load Power of Power Transmitter Capability packet is " + potloadpw.DecodedVal.ToString());
                                // Compares decoded values, and only a negotiable value strictly
                                // greater than the potential value fails: 10 against 15 passes, 15
                                // against 15 passes, 20 against 15 fails.
                                if (pactmsg.DecodedVal > potloadpw.DecodedVal)
                                {
                                    QI_ID_Cfg_TD_8_3_pkt3.UpdateTestResult(TestResult.FAIL);
                                    QI_ID_Cfg_TD_8_3_pkt3.UpdateTestDesc("The Potential Load Power is Lesser than or equal to the Negotiable Load Power");
                                }
                                else
                                {
                                    QI_ID_Cfg_TD_8_3_pkt3.UpdateTestResult(TestResult.PASS);
                                    QI_ID_Cfg_TD_8_3_pkt3.UpdateTestDesc("The Potential Load Power is greater than or equal to the Negotiable Load Power.");

                                }

                                // The decoded potential power is halved before it is compared with
                                // the declared QIHelper.PotentialPowerValue, so a decoded 30 is
                                // compared and reported as 15 W against the declared figure.
                                if (potloadpw.DecodedVal / 2 != QIHelper.PotentialPowerValue)
                                    QI_ID_Cfg_TD_8_3_pkt4.UpdateTestResult(TestResult.FAIL);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt4.UpdateTestResult(TestResult.PASS);


                                QI_ID_Cfg_TD_8_3_pkt4.UpdateTestDesc("Measured Potential Load Power: " + (potloadpw.DecodedVal / 2).ToString() + "W, Listed on Self-Declaration Form is: " + QIHelper.PotentialPowerValue.ToString() + "W");


                                QIMsgElement arvalmsg = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_AR);
                                // The declared AR flag becomes 1 or 0 so that it can be compared
                                // with the raw bit; WPID and NRS below follow the same pattern,
                                // and each description prints the declared flag beside the
                                // observed one.
                                int AR_value = QIHelper.objgetCap.AI ? 1 : 0;
                                if (arvalmsg.ParamValue == AR_value)
                                    QI_ID_Cfg_TD_8_3_pkt5.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt5.UpdateTestResult(TestResult.FAIL);





                                QI_ID_Cfg_TD_8_3_pkt5.UpdateTestDesc("AR of Power Transmitter Capability packet is " + (arvalmsg.DecodedVal == 1 ? "True" : "False") + ", Listed on Self-Declaration Form is: " + QIHelper.objgetCap.AI.ToString());

                                QIMsgElement obval = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_OB);
                                // Out of Band has no declared counterpart; the raw value must be 0
                                // to pass.
                                if (obval.ParamValue == 0x00)
                                    QI_ID_Cfg_TD_8_3_pkt6.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt6.UpdateTestResult(TestResult.FAIL);


                                QI_ID_Cfg_TD_8_3_pkt6.UpdateTestDesc("Out of Band of Power Transmitter Capability packet is " + obval.DecodedVal.ToString() + ", Expected is 0");

                                QIMsgElement pwidval = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_WPID);
                                int WPID_value = QIHelper.objgetCap.wpid ? 1 : 0;
                                if (pwidval.ParamValue == WPID_value)
                                    QI_ID_Cfg_TD_8_3_pkt7.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt7.UpdateTestResult(TestResult.FAIL);




                                QI_ID_Cfg_TD_8_3_pkt7.UpdateTestDesc("WPID of Power Transmitter Capability packet is " + (pwidval.DecodedVal == 1 ? "True" : "False") + ", Listed on Self-Declaration Form is: " + QIHelper.objgetCap.wpid.ToString());
                                QIMsgElement nrsval = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_NRS);
                                int nrs_val = QIHelper.objgetCap.NRS ? 1 : 0;
                                if (nrsval.ParamValue == nrs_val)
                                    QI_ID_Cfg_TD_8_3_pkt8.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt8.UpdateTestResult(TestResult.FAIL);



                                QI_ID_Cfg_TD_8_3_pkt8.UpdateTestDesc("NRS of Power Transmitter Capability packet is " + (nrsval.DecodedVal == 1 ? "True" : "False") + ", Listed on Self-Declaration Form is: " + QIHelper.objgetCap.NRS.ToString());

                                // The reserved bits are read from two elements, B0 and then B1,
                                // and both results and descriptions are written to the same row;
                                // each element must read 0 to pass.
                                QIMsgElement reservedval = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_B0);
                                if (reservedval.ParamValue == 0x00)
                                    QI_ID_Cfg_TD_8_3_pkt9.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt9.UpdateTestResult(TestResult.FAIL);


                                QI_ID_Cfg_TD_8_3_pkt9.UpdateTestDesc("Bits b6 and b7 of byte B0 of Power Transmitter capability packet is " + reservedval.DecodedVal.ToString() + " Expected is 0");

                                reservedval = ObjComm.objhelper.GetQIdecodedElement(objectMsg.iMsgElements, MsgDecodedEnum.PTC_B1);
                                if (reservedval.ParamValue == 0x00)
                                    QI_ID_Cfg_TD_8_3_pkt9.UpdateTestResult(TestResult.PASS);
                                else
                                    QI_ID_Cfg_TD_8_3_pkt9.UpdateTestResult(TestResult.FAIL);


                                QI_ID_Cfg_TD_8_3_pkt9.UpdateTestDesc("Reserved bits of Power Transmitter Capability packet is " + reservedval.DecodedVal.ToString() + ", Expected is 0");


                                // The field rows are added only after every check has run, so an
                                // exception part way through leaves none of them in qITest.
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt1);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt2);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt3);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt4);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt5);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt6);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt7);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt8);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt9);


                            }
                            else
                            {
                                QI_ID_Cfg_TD_8_3_pkt1.UpdateTestDesc("Received response for GRQ/cap packet is " + objectMsg.msgType);
                                QI_ID_Cfg_TD_8_3_pkt1.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt1);
                            }



                        }
                        else
                        {
                            // A GRQ/cap request with no logged reply counts as NOT_COMPLETED, not
                            // FAIL, so the case can be rerun.
                            QI_ID_Cfg_TD_8_3_pkt1.UpdateTestResult(TestResult.NOT_COMPLETED);
                            QI_ID_Cfg_TD_8_3_pkt1.UpdateTestDesc("No response is logged for GRQ_cap packet, Verify the setup and rerun.");
                            qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt1);
                        }




                    }
                    else
                    {
                        // Reached when the phase was found but the message lookup inside it
                        // returned null, so no reply can be looked up.
                        QI_ID_Cfg_TD_8_3_pkt1.UpdateTestResult(TestResult.NOT_COMPLETED);
                        QI_ID_Cfg_TD_8_3_pkt1.UpdateTestDesc("Tester unable to send GRQ_cap packet, Verify the setup and rerun.");
                        qITest.AddTest(QI_ID_Cfg_TD_8_3_pkt1);
                    }
                }
                else
                {
                    QI_Neg_TD_8_3_1.UpdateTestResult(TestResult.NOT_COMPLETED);
                    QI_Neg_TD_8_3_1.UpdateTestDesc("Could not find GRQ/cap packet");
                    qITest.AddTest(QI_Neg_TD_8_3_1);
                }



            }
            catch (Exception ex)
            {
                // The exception text is appended to the test id and the method name, and the
                // method then returns its initial retVal.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessages, testCase.TestId + " --> ValidateTest()" + ex);
            }


            return retVal;
        }


        #endregion


        #region STATUS MESSAGES
        /// <summary>
        /// Function to add status messages
        /// </summary>
        /// <returns>
        /// Status Message Object containing list of Status Message Elements
        /// </returns>
        public StatusMessage AddStatusMsgs()
        {
            // Two expectations are built: a configuration packet created with 1 and a PTC packet
            // created with 2 as the third argument, each with the text for the received and the
            // not yet received state; the 2 passed to StatusMessage equals the number of elements
            // added.
            List<StatusMessageElement> messages = new List<StatusMessageElement>();
            StatusMessageElement cmmelements = new StatusMessageElement(MsgType.rps_cfg, false, 1, MsgDecodedEnum.EOT_RESPONSE);
            cmmelements.strReceivedExpData = "Tester sent configuration data packet.";
            cmmelements.strNotreceivedExpData = "Tester yet to send configuraton data packet, please adjust the coil!";
            messages.Add(cmmelements);
            StatusMessageElement cmmelements1 = new StatusMessageElement(MsgType.rps_ptc, false, 2, MsgDecodedEnum.EOT_RESPONSE);
            cmmelements1.strReceivedExpData = "Tester sent PTC data packet.";
            cmmelements1.strNotreceivedExpData = "Tester yet to send PTC data packet, please adjust the coil!";
            messages.Add(cmmelements1);
            return new StatusMessage(messages,2);
        }
        #endregion
    }
}
