/*
 * Declares an empty internal HelperClass in the MiveFen namespace.
 */
namespace MiveFen
{
    internal class HelperClass
    {
    }
}
