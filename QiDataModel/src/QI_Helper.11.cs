using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    public partial class QI_Helper
    {
    }
}
