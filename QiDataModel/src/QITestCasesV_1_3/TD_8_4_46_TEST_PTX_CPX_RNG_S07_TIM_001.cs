/*
 * Holds one iTestCase whose run step only records a "Not Integrated" placeholder with result NONE,
 * and whose parameterless validation returns false, so neither step drives the tester or reads
 * captured data. The grading logic sits in the two-argument ValidateTest, which takes its phases
 * and messages from the helper it is given and looks them up through ObjComm.objhelper. It first
 * confirms a power transfer phase, then tries six occurrence indexes for a NEGO, SRQ/fsk, CE
 * sequence, counting those whose SRQ fields match and which draw an ACK. Nothing in this class
 * adds to qIvalidationhelpers, so that overload gets past its first check only when the list is
 * filled from outside.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
using TelroTra;



namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Not integrated like TIM_002; the graded overload checks NEGO, SRQ/fsk, CE sequences with no
    /// RP mode check.
    /// </summary>
    class TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_001 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_8_4_46_TEST_PTX_CPX_RNG_S07_TIM_001()
        {
            // All phase and message lookups during validation go through this object's objhelper,
            // so it must be in place before ValidateTest runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Only appends a placeholder subresult to testCase.TestResultObject and returns false;
        /// testCase must be set first, since it is dereferenced without a check.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;

            QITestResult test1 = new QITestResult("TD_8_4_46 : ",1);
            
           
            test1.UpdateTestDesc("Not Integrated");
            // NONE, rather than PASS or FAIL, leaves the placeholder ungraded.
            test1.UpdateTestResult(TestResult.NONE);

           
            testCase.TestResultObject.AddTest(test1);


            return retVal;
        }
        /// <summary>
        /// Returns false without grading anything, so the overload below runs only when it is
        /// called directly.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            return retVal;
        }
        /// <summary>
        /// Always returns false; each verdict lands in qITest as a subresult, and if an exception
        /// is thrown it is logged while the subresults added before it stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                //Testresult
                QITestResult result1 = new QITestResult("TD_8_4_46 : Verify Power Transfer Phase", 1);

                // These four are added only on the power transfer branch, so when the phase lookup
                // fails qITest reports result1 alone.
                QITestResult result2 = new QITestResult("TD_8_4_46 : Verify SRQ/fsk data packet", 2);
                QITestResult result3 = new QITestResult("TD_8_4_46 : Verify Sequence of packets", 3);
                QITestResult result4 = new QITestResult("TD_8_4_46 : Response of SRQ/fsk", 4);
                QITestResult result5 = new QITestResult("TD_8_4_46 : Verify FSK modulation depth", 5);
                double uovTime = 0;

                // Only the list's size is tested; the phases and messages read below come from the
                // qIvalidationhelper argument.
                if (qIvalidationhelpers.Count > 0)
                {

                    // The found phase only gates the checks below; the message search that follows
                    // is not limited to it.
                    QIPhaseControl psqiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1);
                    if (psqiphase != null)
                    {
                        // Added at once, so it is listed ahead of the other subresults.
                        result1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(result1);
                        List<List<QIMsg>> qimsgSequences = new List<List<QIMsg>>();
                        // CE takes the place of RP here; only the SRQ at index 1 is inspected.
                        List<MsgType> mesgs = new List<MsgType> { MsgType._NEGO_PTx_, MsgType._SRQ_fsk_PTx_, MsgType._CE_PTx_ };
                        List<MsgType> foundmesgs = new List<MsgType>();
                       
                        QIMsg srq3 = null;
                        // Up to six occurrences are tried, i running 0 to 5.
                        for (int i = 0; i <= 5; i++)
                        {
                            // Each pass asks for occurrence i of the sequence in the whole
                            // captured list qIMsgs.
                            List<QIMsg> qimsgseq = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, mesgs, out foundmesgs, i, true);

                            // A result shorter than the three types, for example only NEGO and
                            // SRQ/fsk, is skipped without changing any subresult.
                            if (qimsgseq.Count < mesgs.Count)
                            {
                            }
                            else
                            {
                                
                                srq3 = qimsgseq[1];
                                
                                if (srq3 != null)
                                {
                                    QIMsgElement parameterdatainSRQ1 = ObjComm.objhelper.GetQIdecodedElement(srq3.iMsgElements, MsgDecodedEnum.SRQ_DATA);
                                    QIMsgElement fskmoduledata1 = ObjComm.objhelper.GetQIdecodedElement(srq3.iMsgElements, MsgDecodedEnum.FSKModulationDepth);
                                    QIMsgElement powerratiomodedata1 = ObjComm.objhelper.GetQIdecodedElement(srq3.iMsgElements, MsgDecodedEnum.PowerRatioMode);
                                    // All three elements must be present, with values 3, 0 and 3
                                    // in that order; an SRQ decoding to 3, 1, 3 fails on FSK
                                    // depth.
                                    if (parameterdatainSRQ1 != null && parameterdatainSRQ1.DecodedVal == 3 && fskmoduledata1 != null && fskmoduledata1.DecodedVal == 0x00 && powerratiomodedata1 != null && powerratiomodedata1.DecodedVal == 0x03)
                                    {
                                        // Passes on the SRQ fields alone, before the ACK check.
                                        result2.UpdateTestResult(TestResult.PASS);


                                        // A reply that is missing or is not an ACK leaves result2
                                        // at PASS but the sequence uncounted and result4
                                        // unchanged.
                                        QIMsg ack4 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srq3);
                                        if (ack4 != null && ack4.msgType == MsgType._DET_ACK_PTx_)
                                        {
                                            // A sequence is counted only after the SRQ is answered
                                            // with an ACK.
                                            qimsgSequences.Add(qimsgseq);
                                            result4.UpdateTestResult(TestResult.PASS);
                                            result4.UpdateTestDesc("Response generated for SRQ/fsk packet at " + ModuleHelper.FormatTime(ack4.dStartTime,Units.MS) + " is ACK.");
                                        }
                                    }
                                    else
                                    {
                                        // result2 is set again for every sequence whose SRQ is
                                        // examined, so the last one decides what is reported.
                                        result2.UpdateTestResult(TestResult.FAIL);
                                        result2.UpdateTestDesc("Tester failed to set requred fields in SRQ/fsk, Verify the setup and rerun.");
                                    }
                                }
                            }
                        }
                        // More than three counted sequences pass result3.
                        if (qimsgSequences.Count > 3)
                        {
                            // For example, four counted sequences pass here, yet result5 is still
                            // marked NOT_TESTED below because 4 is not above 5.
                            result3.UpdateTestResult(TestResult.PASS);
                            result3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk CE for " + qimsgSequences.Count + " times.");
                        }
                        else
                        {
                            result3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk CE for " + qimsgSequences.Count + " times.");
                            result3.UpdateTestResult(TestResult.FAIL);
                        }
                        // Fewer than six counted sequences mark FSK depth as not tested.
                        if (qimsgSequences.Count > 5)
                        {
                        }
                        else
                        {
                            result5.UpdateTestResult(TestResult.NOT_TESTED);
                            result5.UpdateTestDesc("Tester failed to send Sequence of messages i.e, NEGO SRQ/Fsk CE for atleast 5 times.");
                        }

                       

                        // result4 is only ever set to PASS, so with no ACK seen it is added in the
                        // state its constructor gave it.
                        qITest.AddTest(result2);
                        qITest.AddTest(result3);
                        qITest.AddTest(result4);
						qITest.AddTest(result5);


                    }

                    else
                    {
                        // Without a power transfer phase, no sequence search is made.
                        result1.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                        result1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(result1);
                    }


                }
                else
                {
                    // result1 is appended with no status of its own; the overall NOT_TESTED
                    // carries the verdict.
                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    qITest.AddTest(result1);
                }

            }
            catch (Exception er)
            {
                // The logged message carries the test id and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + er);
            }
            return retVal;
        }

    }
}
