/*
 * Describes the messages a test expects, grouped into steps for a status display. Each
 * StatusMessageElement names one expected message type, its step, whether it is a firmware message
 * and an optional decoded field with its value. StatusMessage holds the list of elements with a
 * total step count, which is either given or taken from the highest StepID.
 */
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace QiDataModel
{
    public class StatusMessageElement
    {
        public MsgType expectedmsg = (MsgType)0xFF33;
        public string strReceivedExpData = "";
        public string strNotreceivedExpData = "";
        public int StepID = 0;
        public bool IsFwMsg = false;
        public double EloadinOhms = 0.0f;
        public MsgDecodedEnum decode_element = MsgDecodedEnum.ALL_NONE;
        public int? decoded_Value = null;

        /// <summary>
        /// The defaults give step 0, no decoded element and no decoded value, and the received and
        /// not-received texts start empty.
        /// </summary>
        public StatusMessageElement(MsgType msg, bool isFWmsg = false, int stepid = 0, MsgDecodedEnum msgDecodedEnum = MsgDecodedEnum.ALL_NONE, int? decoded_param = null)
        {
            expectedmsg = msg;
            strReceivedExpData = "";
            strNotreceivedExpData = "";
            IsFwMsg = isFWmsg;
            EloadinOhms = 0.0f;
            StepID = stepid;
            decode_element = msgDecodedEnum;
            decoded_Value = decoded_param;
        }
    }

    public class StatusMessage
    {
        public List<StatusMessageElement> StatWindowElements = null;
        /// <summary>
        /// When the total is derived, elements with StepIDs 1, 3 and 2 give 3, and an empty list
        /// gives 0.
        /// </summary>
        public int TotalnumberofSteps = 0;

        /// <summary>
        /// The given total is stored without checking it against the StepIDs of the elements.
        /// </summary>
        public StatusMessage(List<StatusMessageElement> statelementmsgs, int TestcompleteSteps)
        {
            StatWindowElements = statelementmsgs;
            TotalnumberofSteps = TestcompleteSteps;
        }

        /// <summary>
        /// Without a step total, the highest step id of the elements is the number of steps.
        /// </summary>
        public StatusMessage(List<StatusMessageElement> statelementmsgs)
            : this(statelementmsgs, statelementmsgs.Count == 0 ? 0 : statelementmsgs.Max(x => x.StepID))
        {
        }
    }
}
