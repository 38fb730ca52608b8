/*
 * Entry point of RunScripts: builds a DebugValueUpdate and calls its Run.
 */
namespace RunScripts
{
    public static class Program
    {
        public static void Main() => new DebugValueUpdate().Run();
    }
}
