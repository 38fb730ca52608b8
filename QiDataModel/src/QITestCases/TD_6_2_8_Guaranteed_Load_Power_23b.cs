/*
 * Runs one wireless power test case and grades it from the captured packet log. ExecuteTestcase
 * starts the tester service, drives power transfer with a load step, waits for the status messages
 * built by AddStatusMsgs_B, and stores the captured messages as a QIvalidationhelper. ValidateTest
 * then passes the first stored helper to ValidateSubtest2. That method picks out the power
 * transfer phase around the 8.7 ohm load switch and checks the two load assertions, the runs of
 * control error packets, and the rectified voltage. Callers must set testCase before
 * ExecuteTestcase and call ExecuteTestcase before ValidateTest, because validation reads the list
 * that execution fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.IO;
using Newtonsoft.Json.Linq;

namespace QiDataModel.QITestCases
 {
   /// <summary>
   /// Implements iTestCase; the same instance keeps the tester link, the case details and the
   /// captured data from execution through to validation.
   /// </summary>
   internal class TD_6_2_8_Guaranteed_Load_Power_23b: iTestCase
   {
     
        #region member var
        /// <summary>
        /// Tester communication object fetched in the constructor; every service, load and
        /// measurement call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until a caller assigns testCase, so ExecuteTestcase and ValidateTest fail
        /// with a null reference if they run first.
        /// </summary>
        private TestCaseDetails  testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run; ValidateTest reads only index
        /// 0, so entries added by later runs are never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region construction

        /// <summary>
        /// Creates an empty capture list so ValidateTest can test Count without a null check.
        /// </summary>
        public TD_6_2_8_Guaranteed_Load_Power_23b()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
  
        }
        #endregion

        #region Propeties

        /// <summary>
        /// Assigned from outside; supplies the test id used to start and stop the service and the
        /// result object that all subtests are written into.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj;  }
            set { testObj = value; }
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

        /// <summary>
        /// The setter replaces the capture list, so a caller can reset it between runs or hand in
        /// data captured elsewhere.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        /// <summary>
        /// Capture happens only when the case is selected; the service is started and stopped
        /// either way, so an unselected case leaves the list empty and ValidateTest reports
        /// INCOMPLETE.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // The test id string is the key that Stop_Service receives at the end, so both calls
            // must use the same id.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if(testCase.TestResultObject.m_IsSelected)
            {
                //Tester shall execute the basic power transfer initialization up to the end of the Configuration phase via messages.The Tester shall draw a load of 8 W
                ObjComm.StartTestCase_V_1_3(WPC_StandardParams.Init_to_Full_pwr, CoilType.RX, SectionID.US1_CalPwr, false, true);
                // The load is added, held for 500 before removal, and then the tester waits for
                // the status elements from AddStatusMsgs_B, with a five minute delay parameter
                // taken from the timing settings.
                ObjComm.Pol_UserInteractions(TestAction.AddLoad, CoilType.RX, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveLoad, CoilType.RX);
                //Verify that sufficient data is collected which can be used to identify the actual load as fitting the 16 ohms load of the Load Profile.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_B());
                // Takes the updated message snapshot only after the wait returns, so the helper
                // holds whatever was captured by then, complete or not.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RX));
            }

            // Reached whether or not capture ran, so the service is always shut down with the id
            // that started it.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        /// <summary>
        /// Grades only in automatic mode; in manual mode nothing is written and the result stays as
        /// it was.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured run is graded; its subtests are appended to the
                    // case's own result object.
                    ValidateSubtest2(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Writes the result object's own current TestResult back through
                    // UpdateTestResult so the overall verdict is recorded after the subtests were
                    // added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //update result as incomplete
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bRetVal;
        }


        #region Manual Validation
        //Verification: Log File
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // Grades one captured run. The communication check gates everything else, and the
            // phase packets gate every load and voltage check. Each subtest is marked PASS, FAIL
            // or INCOMPLETE and then added to testobj in the order 1, 2, 3, 5, 6, 4, 7. Subtest 4
            // is added only when the ten packet control error run after the 8.7 ohm switch is
            // found.
            bool bretval = false;

            // The trailing numbers are the subtest indices; subtests 5 and 6 share one description
            // text and differ only by index.
            QITestResult subtest1 = new QITestResult("TD 6_2_8_23(b) : Establish_Communication_with_BSUT_and_Regulate_Vr(7V) ", 1);
            QITestResult subtest2 = new QITestResult("TD 6_2_8_23(b) : Set TPR to 16 ohms Load ", 2);
            QITestResult subtest3 = new QITestResult("TD 6_2_8_23(b) : Set TPR to 8.7ohms Load", 3);
            QITestResult subtest4 = new QITestResult("TD 6_2_8_23(b) : Measure rectified voltage Vr", 4);

            QITestResult subtest5 = new QITestResult("TD 6_2_8_23(b) : Verify control error packets", 5);
            QITestResult subtest6 = new QITestResult("TD 6_2_8_23(b) : Verify control error packets", 6);
            QITestResult subtest7 = new QITestResult("TD 6_2_8_23(b) : Verify control error packets after applying 8.7 ohms Load", 7);

            //First Subtest: Verify Communication: Verify BSUT is in defined state 
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(subtest1, QiPktData.QIPhaseControl, 7, 2))
            {
                //2.:subtest1 Verification success, now, verify case for which the test is exclusively written, i.e when there is control error packet..
                testobj.AddTest(subtest1);

                //--------------------validate case when there is min power transaction
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 8.7, 120);
                // An empty list means no power transfer phase contains packets after the 8.7 ohm
                // assertion, or that assertion is missing; that case goes to the else branch,
                // which records only subtest 7 as INCOMPLETE.
                if (qigarenteedpowermsgs.Count > 0)
                {
                    //get All QiMsg
                    List<QIMsg> AllQimsgs = new List<QIMsg>();
                    foreach (iMsg item in qigarenteedpowermsgs)
                    {
                        if (item.msgCategory == MsgCategory.Qi)
                        {
                            AllQimsgs.Add((QIMsg)item);
                        }
                    }

                    //get all assertion messages
                    List<AssersionMsg> assertionQimsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList<AssersionMsg>();
                    // Searches only the assertions inside the selected phase packets, so a 16 ohm
                    // switch logged outside that phase counts as not applied.
                    AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(assertionQimsgs, 16, EloadMode.select);
                    if (asr16ohms != null)
                    {
                        subtest2.UpdateTestResult(TestResult.PASS);
                        subtest2.UpdateTestDesc("TPR_1B Switched its load to 16ohms at: " + ModuleHelper.FormatTime(asr16ohms.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest2, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohm));
                    }
                    else
                    {
                        subtest2.UpdateTestResult(TestResult.INCOMPLETE);
                        subtest2.UpdateTestDesc("TPR_1B could not switched its load to 16ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(subtest2);

                    if (asr16ohms != null)
                    {
                        //validate case1: 10 control error packets
                        //--10 control error packets of 0/{-1,1} to verify transition between the load өᴌ = 16 ohms and өᴌ = 8ohms.
                        List<QIMsg> CEbeforgaral2mpackets = AllQimsgs.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime < asr16ohms.dStartTime);
                        // Subtest 5 looks only at control error packets that start before the 16
                        // ohm switch and needs at least ten consecutive values from -1, 0 and +1;
                        // a shorter run or a null result gives INCOMPLETE, not FAIL.
                        List<double> cepattern = new List<double>() { -1, 0, 1 };
                        List<QIMsg> ceseqmeeting3428s = m_ObjComm.objhelper.GetMaxConsitiveCEVal(CEbeforgaral2mpackets, 10, cepattern);
                        if (ceseqmeeting3428s != null)
                        {
                            // On PASS the timing spans the first to the last packet of the run; on
                            // the INCOMPLETE branches it collapses to the start time of the 16 ohm
                            // assertion.
                            if (ceseqmeeting3428s.Count >= 10)
                            {
                                subtest5.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent before " + asr16ohms.MsgDesc, -1);
                                subtest5.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(subtest5, ceseqmeeting3428s.First().GlobalPktIndex, ceseqmeeting3428s.First().dStartTime, ceseqmeeting3428s.Last().dStopTime);
                            }
                            else
                            {
                                subtest5.UpdateTestDesc("Control Error packets with -1, 0, +1 count before " + asr16ohms.MsgDesc + " load is less than 10", -1);
                                subtest5.UpdateTestResult(TestResult.INCOMPLETE);
                                ModuleHelper.Map_TestResult_Index_Timing(subtest5, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                            }

                        }
                        else
                        {
                            subtest5.UpdateTestDesc("10 Control Error packets with -1, 0, +1 was not found before " + asr16ohms.MsgDesc, -1);
                            subtest5.UpdateTestResult(TestResult.INCOMPLETE);
                            ModuleHelper.Map_TestResult_Index_Timing(subtest5, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStartTime);
                        }
                    }
                    else
                    {
                        subtest5.UpdateTestDesc("Load 16ohms was not applied", -1);
                        subtest5.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    #region 8.7ohms
                    //----------------------subtest3 
                    //get assertion with 8.7 ohms
                    AssersionMsg asr87ohms = m_ObjComm.objhelper.GetloadMessage(assertionQimsgs, 8.7, EloadMode.select, 16);
                    // The 8.7 ohm lookup passes 16 as an extra argument, unlike the 16 ohm lookup,
                    // so the two searches are not symmetric; subtest 3 is decided only by whether
                    // an assertion is returned.
                    if (asr87ohms != null)
                    {
                        subtest3.UpdateTestResult(TestResult.PASS);
                        subtest3.UpdateTestDesc("TPR_1B Switched its load to 8.7ohms at:" + ModuleHelper.FormatTime(asr87ohms.dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest3, asr87ohms.GlobalPktIndex, asr87ohms.dStartTime, asr87ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr87ohms.dStartTime.ToString(), "8.7", Measurement_Unit.Ohm));
                    }
                    else
                    {
                        subtest3.UpdateTestResult(TestResult.INCOMPLETE);
                        subtest3.UpdateTestDesc("TPR_1B could not switched its load to 8.7ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(subtest3);
                    // Subtest 6 needs both load assertions; its packet check between the two
                    // switches is done entirely inside ValidateCEbetweenLoad.
                    if (asr16ohms != null)
                    {
                        //validate case2: a transition from 16ohms to 8.7ohms has occurred
                        if (asr87ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest6, AllQimsgs, asr16ohms, asr87ohms);
                        }
                        else
                        {
                            //update no 8.7 marked
                            subtest6.UpdateTestDesc("Load 8.7ohms was not applied", -1);
                            subtest6.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        //update no 16 ohms marked
                        subtest6.UpdateTestDesc("Load 16ohms was not applied", -1);
                        subtest6.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    // Subtests 5 and 6 are added only here, after subtest 3, even though subtest 5
                    // was decided earlier.
                    testobj.AddTest(subtest5);
                    testobj.AddTest(subtest6);
                    #endregion


                    // Holds the last sampled voltage; if no sample falls inside the limits, it
                    // still holds the final reading, and a value of 0 is treated as no
                    // measurement.
                    double ulin = 0;
                    //-----------------------subtest7
                    if (asr87ohms != null)
                    {
                        //check for CE control error, it should be sequence of 10 '0,+1,-1.get all CE messges after assertion 8.7 msg
                        List<QIMsg> all8mspackets = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.Qi && x.dStartTime > asr87ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList<QIMsg>();
                        // Keeps Qi packets that start after the 8.7 ohm switch and before the stop
                        // time of the last phase packet, then keeps only control errors from them.
                        List<QIMsg> ceafter8msmesg = all8mspackets.FindAll(x => x.msgType == MsgType.ControlError);
                        // Fewer than ten control error packets after the switch fails subtest 7 at
                        // once, before any sequence search.
                        if (ceafter8msmesg.Count >= 10)
                        {
                          
                                //now verify CE message count
                                List<QIMsg> ceseqmeeting3428s2 = m_ObjComm.objhelper.GetMaxConsitiveCEVal(ceafter8msmesg, 10, new List<double>() { -1, 0, 1 });
                                if (ceseqmeeting3428s2 != null)
                                {
                                    if (ceseqmeeting3428s2.Count >= 10)
                                    {
                                        //update subtest
                                        ModuleHelper.Map_TestResult_Index_Timing(subtest7, ceseqmeeting3428s2.Last().GlobalPktIndex, ceseqmeeting3428s2.First().dStartTime, ceseqmeeting3428s2.Last().dStopTime);
                                        subtest7.UpdateTestDesc("Tester sent Sequence of Control Error packets with 0, -1, +1 sent after applying 8.7ohms", -1);
                                        subtest7.UpdateTestResult(TestResult.PASS);

                                        // The voltage search begins at the first phase message
                                        // whose start time is at or after the last packet of the
                                        // ten packet run, and only control errors with value -1, 0
                                        // or +1 are kept.
                                        List<QIMsg> cepackets8s = GetGarenteedpowerCEpakets(qigarenteedpowermsgs, Getindexofmsgaftertime(qigarenteedpowermsgs, ceseqmeeting3428s2.Last().dStartTime));
                                        QIMsg vrmsmsg = null;
                                        for (int i = 0; i < cepackets8s.Count; i++)
                                        {
                                            // Samples the output voltage 0.1 after each packet's
                                            // stop time over a 0.02 window; 100 / 1000.0 is double
                                            // division, so a stop time of 12.5 gives a sample
                                            // point of 12.6.
                                            ulin = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(rtdatatype.UUT_VOUT, cepackets8s[i].dStopTime + 100 / 1000.0, 20 / 1000.0);
                                            // 6.86 to 7.14 is 7 V within 2 percent (7 × 0.98 and 7
                                            // × 1.02); the first packet whose sample falls in
                                            // range is kept and the loop stops.
                                            if ((ulin >= 6.86) && (ulin <= 7.14))
                                            {
                                                vrmsmsg = cepackets8s[i];
                                                break;
                                            }
                                        }
                                        // With no candidate packets the result of subtest 4 is
                                        // left unchanged, and subtest 4 is still added below.
                                        if ((cepackets8s?.Count > 0))
                                        {
                                            //6.86–7.14 V
                                            if (vrmsmsg == null)
                                            {
                                                //FAIL
                                                if (ulin != 0)
                                                {
                                                    // FAIL reports the reading taken after the last
                                                    // candidate packet, for example 6.5 V when no sample
                                                    // reached 6.86, and records it at that packet's
                                                    // start time.
                                                    subtest4.UpdateTestResult(TestResult.FAIL);
                                                    subtest4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(ulin) + " Limits [6.86V ~7.14V]", -1);
                                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", cepackets8s.Last().dStartTime.ToString(), ulin.ToString(), Measurement_Unit.Volts));
                                                }
                                                else
                                                {
                                                    subtest4.UpdateTestResult(TestResult.INCOMPLETE);
                                                    subtest4.UpdateTestDesc("Tester unable to measure rectified voltage", -1);
                                                }

                                            }
                                            else
                                            {
                                                //PASS
                                                subtest4.UpdateTestResult(TestResult.PASS);
                                                subtest4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(ulin) + " Limits [6.86V ~7.14V], Measured time is: " + ModuleHelper.FormatTime(vrmsmsg.dStopTime + 100 / 1000.0), -1);
                                                ModuleHelper.Map_TestResult_Index_Timing(subtest4, vrmsmsg.GlobalPktIndex, vrmsmsg.dStartTime, vrmsmsg.dStopTime);
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", vrmsmsg.dStartTime.ToString(), ulin.ToString(), Measurement_Unit.Volts));
                                            }
                                        }
                                        // Subtest 4 is added inside this branch only, so it is
                                        // missing from the results whenever the ten packet run
                                        // after 8.7 ohms is not found.
                                        testobj.AddTest(subtest4);
                                    }
                                    else
                                    {
                                        //no 10 '0,+1,-1 ce messages
                                        subtest7.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[6.86V ~ 7.14V]", -1);
                                        subtest7.UpdateTestResult(TestResult.FAIL);
                                    }
                                }
                                else
                                {
                                    //ce not found
                                    subtest7.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[6.86V ~ 7.14V]", -1);
                                    subtest7.UpdateTestResult(TestResult.FAIL);
                                }

                            }
                            else
                            {
                                //no 10 ce
                                subtest7.UpdateTestDesc("Measured Load voltage UL does not comply with the CTS specified values, Limits[6.86V ~ 7.14V]", -1);
                                subtest7.UpdateTestResult(TestResult.FAIL);
                            }

                        
                    }
                    else
                    {
                        //update not-marked
                        subtest7.UpdateTestDesc("Tester failed to apply 8.7ohms", -1);
                        subtest7.UpdateTestResult(TestResult.INCOMPLETE);
                    }


                    testobj.AddTest(subtest7);
                }

                else
                {
                    //update not-marked
                    subtest7.UpdateTestDesc("BSUT removed power signal before applying 8.7 ohms load", -1);
                    subtest7.UpdateTestResult(TestResult.INCOMPLETE);
                    // Without phase packets none of subtests 2 through 6 is added; only subtest 7
                    // records the missing power phase.
                    testobj.AddTest(subtest7);
                }
            }
            else
            {
                subtest1.UpdateTestResult(TestResult.INCOMPLETE);
                subtest1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 7V ", -1);

                testobj.AddTest(subtest1);
            }
            return bretval;
        }

        #region ModuleHelper.
        /// <summary>
        /// Scans msgs from istartind to the end and returns the Qi control error packets whose
        /// decoded value is -1, 0 or +1, keeping their order.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> ceafter8msmesg = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qiobj = null;
                    // Entries of other categories are skipped before the cast, so the cast to
                    // QIMsg is applied only to Qi entries.
                    if (msgs[i].msgCategory == MsgCategory.Qi)
                    {
                        qiobj = (QIMsg)msgs[i];
                        if (qiobj.msgType == MsgType.ControlError)
                        {
                            //check for +1,-1,0
                            QIMsgElement qimsgelement = m_ObjComm.objhelper.GetQIdecodedElement(qiobj.iMsgElements, MsgDecodedEnum.ControlError);
                            if (qimsgelement != null)
                            {
                                // The decoded value is read as a signed two's complement byte, so
                                // 0xFF becomes -1 and 0x01 becomes +1; a packet without a decoded
                                // element is skipped.
                                int itemp = QIHelper.ConvertTwosComplementByteToInteger((byte)qimsgelement.ParamValue);
                                if (itemp == 0 || itemp == 1 || itemp == -1)
                                    ceafter8msmesg.Add(qiobj);
                            }
                        }

                    }
               

                }

            }
            catch (Exception)
            {

            }
            // Any exception ends the scan early, and the packets collected up to that point are
            // returned.
            return ceafter8msmesg;
        }
        /// <summary>
        /// Returns the index of the first message whose start time is at or after dtime. For start
        /// times 1.0, 2.0 and 3.0, dtime 2.0 gives 1 and dtime 5.0 gives 3, which is the count, so
        /// a scan starting there finds nothing; an empty list gives 0.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int indexval = 0;
            if (msgs.Count > 0)
            {
                //in the list of message msgs, get the the first msg whose start time is greater or equal to provide dtime
                bool bfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        indexval = i;
                        bfound = true;
                        break;
                    }
                }
                //in case of datime> all msgs.starttime then set index to the total count
                if (!bfound) indexval = msgs.Count;
            }
            // Because the comparison is >=, a message that starts exactly at dtime is included by
            // callers that scan from this index.
            return indexval;
        }
        /// <summary>
        /// Finds the 8.7 ohm (Endload) assertion, then the first power transfer phase holding a Qi
        /// packet whose global index is later than that assertion, and returns every logged message
        /// whose global index falls between that phase's first and last packet, inclusive.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> qigarenteedpowermsgs = new List<iMsg>();
            int startindex = 0;
            int EndIndex = 0;
            //find the assertion for the end load
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.select, -1);
            // With no matching assertion the method returns an empty list, which the caller treats
            // as power being removed before the 8.7 ohm load.
            if (assStartmsg != null)
            {
                //indentify phases used for power transfer in this test case and include appropiate serial trace messages in the log file,i.e find power phase
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // The phase is chosen because it has packets after the load switch, but
                        // its bounds are its own first and last packets, so messages earlier in
                        // the same phase, such as the 16 ohm switch, are included.
                        QIMsg phasemsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (phasemsg != null)
                        {
                            startindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            EndIndex = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                //collect all messages within the power transfer phase
                #region optimization code
                if (startindex > 0 && EndIndex > 0)
                {
                    // A start or end index of 0 counts as not found and leaves the result empty;
                    // otherwise allmgs is filtered by global index, so assertions and other
                    // categories inside the range are kept along with Qi packets.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= startindex)
                        {
                            if (QiPktData.allmgs[i].GlobalPktIndex <= EndIndex)
                                qigarenteedpowermsgs.Add(QiPktData.allmgs[i]);
                        }
                    }
                }
            }
            #endregion optimization code
            return qigarenteedpowermsgs;
        }

        /// <summary>
        /// Builds the three status elements that waitforvalidMsgs waits on during capture: a
        /// control error from the receiver, then the 16 ohm and 8.7 ohm load assertions.
        /// </summary>
        public StatusMessage AddStatusMsgs_B()
        {

            List<StatusMessageElement> statuslsit1 = new List<StatusMessageElement>();

            //update status      
            StatusMessageElement element1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.INTERFACE);
            // The received and not received texts are shown as status while waiting, so the second
            // text prompts the operator to adjust the coil.
            element1.strReceivedExpData = "Tester established Communication with BSUT.";
            element1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statuslsit1.Add(element1);
            //update status      
            StatusMessageElement element2 = new StatusMessageElement(MsgType.iAssertion, true, 2);
            // The ohm values here must match the loads that ValidateSubtest2 later looks up (16
            // and 8.7), or capture and grading would wait for different events.
            element2.EloadinOhms = 16;
            element2.strReceivedExpData = "Tester draws Load of 16 ohms.";

            statuslsit1.Add(element2);
            //update status      
            StatusMessageElement element3 = new StatusMessageElement(MsgType.iAssertion, true, 3);
            element3.EloadinOhms = 8.7;
            element3.strReceivedExpData = "Tester draws Load of 8.7 ohms.";

            statuslsit1.Add(element3);

            // The element count passed here is 3, matching the three elements in the list.
            return new StatusMessage(statuslsit1, 3);
        }

        #endregion
        #endregion
    }
}
