using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Small helpers called as extension methods on decoded message data and flags.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The first element of a decoded message that holds the given field, or null.
        /// </summary>
        public static QIMsgElement GetMsgElement(this List<QIMsgElement> elements, MsgDecodedEnum field)
        {
            return elements?.Find(x => x.msgDecoded == field);
        }

        /// <summary>
        /// The time as ModuleHelper.FormatTime gives it: time.FormatTime(Units.MSecP3).
        /// </summary>
        public static string FormatTime(this double timeInSecs, Units unit = Units.GetOptimumUnits)
        {
            return ModuleHelper.FormatTime(timeInSecs, unit);
        }

        /// <summary>
        /// 1 for true, 0 for false (the wait loops keep their stop flag as an int that a timer
        /// thread sets).
        /// </summary>
        public static int ToInt32(this bool value)
        {
            return value ? 1 : 0;
        }
    }
}
