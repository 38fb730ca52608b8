using AppFrameWork;
using TeldeVio;
using static AppFrameWork.IDS;

namespace QiDataModel
{
    public partial class QI_Helper
    {
    }
}
