/*
 * Pairs one ComplianceTestEnum value with a selected flag. The defaults are OTHERS and not
 * selected until the constructor sets both.
 */
using AppFrameWork;

namespace QiDataModel
{       
    public class ConfigTestSelection
    {
        public ComplianceTestEnum Comp_Pdtestslc = ComplianceTestEnum.OTHERS;
        public bool IsSelected = false;

        public ConfigTestSelection(ComplianceTestEnum PDnum, bool selected)
        {
            Comp_Pdtestslc = PDnum;
            IsSelected = selected;
        }
    }
}
