/*
 * Holds a list of OptCoilData values and a sSCheck flag; a new instance has an empty list and
 * false.
 */
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
    public class OptimumCoilValuesModel
    {
        public List<OptCoilData> CoilValue;
        public bool sSCheck;

        public OptimumCoilValuesModel()
        {
            this.CoilValue = new List<OptCoilData>();
            this.sSCheck = false;
        }
    }
}
