/*
 * Splits a mixed message list into QI messages and firmware-assert messages, numbering each
 * message by its place in the full list and again within its own group. It then builds the
 * phase-control list from the QI messages, and all of this work happens in the constructor.
 */
using AppFrameWork;
using TeldeVio;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel
{
    public class QIvalidationhelper
    {
        public CoilType coilType_TPR = CoilType.DD15;
        public List<iMsg> allmgs = null;
        public List<QIMsg> qIMsgs = null;
        public List<AssersionMsg> FWassersionMsgs = null;
        public List<QIPhaseControl> QIPhaseControl = null;
        public ComplianceSubtestEnum CompSubtestEnum = ComplianceSubtestEnum.NONE;
        public QIvalidationhelper(List<iMsg> qimessages, ComplianceSubtestEnum Subtstenum = ComplianceSubtestEnum.NONE, CoilType coil = CoilType.DD15)
        {
            int Qimsgindex = 0, allmsgindex = 0, FWmsgindex = 0;
            // Resets the shared static phase index to 0 before the phase list is built.
            QI_TesterCommCfg.IPhaseIndex = 0;
            QIPhaseControl = new List<QIPhaseControl>();
            FWassersionMsgs = new List<AssersionMsg>();
            qIMsgs = new List<QIMsg>();
            allmgs = qimessages;
            // On an empty list, the coil and subtest arguments are ignored and the defaults DD15
            // and NONE stay.
            if (allmgs.Count > 0)
            {
                allmgs.ForEach(x => { var i = x; var e = allmsgindex; allmsgindex++; i.iMsgInd = e; });
                // For messages Q, A, Q: iMsgInd becomes 0, 1, 2, the two Q messages get
                // iSubtestmsgind 0 and 1, and A gets 0.
                qIMsgs = allmgs.FindAll(x => x.msgCategory != MsgCategory.FW_Assert).Cast<QIMsg>().ToList();
                if (qIMsgs.Count > 0)
                    qIMsgs.ForEach(x => { var i = x; var e = Qimsgindex; Qimsgindex++; i.iSubtestmsgind = e; });
                FWassersionMsgs = allmgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList();
                if (FWassersionMsgs.Count > 0)
                    FWassersionMsgs.ForEach(x => { var i = x; var e = FWmsgindex; FWmsgindex++; i.iSubtestmsgind = e; });
                coilType_TPR = coil;
                CompSubtestEnum = Subtstenum;
                QIPhaseControl = ModuleHelper.updatePhasestoList(qIMsgs);
            }
        }

    }
}
