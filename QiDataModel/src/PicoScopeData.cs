/*
 * Holds one timestamped reading: a time in microseconds plus a map from integer channel keys to
 * values, keeping the caller's dictionary itself.
 */
using System.Collections.Generic;

namespace QiDataModel
{
    public class PicoScopeData
    {
        public double dTimestamp_uS = 0.0;
        public Dictionary<int, double> dchannelData = new Dictionary<int, double>(); 
        public PicoScopeData(double dtimestamp_uS, Dictionary<int, double> dchnldata)
        {
            dTimestamp_uS = dtimestamp_uS;   
            dchannelData = dchnldata;
        }
    }
}
