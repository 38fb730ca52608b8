using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// A group of consecutive Qi packets that form one phase (ping, identification, power transfer,
    /// ...), with its position in the list of phases.
    /// </summary>
    public class QIPhaseControl
    {
        public List<QIMsg> qIMsgs = new List<QIMsg>();
        public int index;
        public Phase_Type PhaseType;

        /// <summary>
        /// A phase can be passed where its packets are expected.
        /// </summary>
        public static implicit operator List<QIMsg>(QIPhaseControl phase)
        {
            return phase?.qIMsgs;
        }
    }
}
