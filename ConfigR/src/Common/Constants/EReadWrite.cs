/*
 * Marks an operation as a read, value 0, or a write, value 1.
 */
namespace ConfigR.Common.Constants
{
    public enum EReadWrite
    {
        Read,
        Write
    }
}
