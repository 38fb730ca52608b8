/*
 * Declares SharedEnums, an internal class with only an empty constructor.
 */
namespace TelroTra
{
    internal class SharedEnums
    {
        public SharedEnums()
        {

        }
    }
}
