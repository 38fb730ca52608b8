/*
 * Pairs a results folder with its size as a decimal.
 */
namespace C3WebApp.Models
{
    public class TestRun
    {
        public decimal FolderSize;
        public string ResultsFolder;
    }
}
