/*
 * A class with only an empty constructor, holding no data.
 */
namespace QiDataModel
{

    public class QISpecLimits
    {
        public QISpecLimits()
        {

        }


    }
}
