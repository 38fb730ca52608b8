/*
 * Declares an access-mode enumeration whose only member, NO_LOCK, equals zero.
 */
namespace AppFrameWork
{
    public enum AccessMode
    {
        NO_LOCK = 0
    }
}
