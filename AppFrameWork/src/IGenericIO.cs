/*
 * Declares instrument I/O through commands: write, read into a ref string, query and wait. Each
 * member is marked RunScript(true).
 */
namespace AppFrameWork
{
    /// <summary>
    /// Generic command based instrument input/output.
    /// </summary>
    public interface IGenericIO
    {
        [RunScript(true)]
        bool WriteCmd(string command);

        [RunScript(true)]
        bool ReadCmd(ref string response);

        [RunScript(true)]
        string Query(string strQuery);

        [RunScript(true)]
        bool Wait();
    }
}
