namespace AppFrameWork
{
    /// <summary>
    /// Report panel that can produce a report.
    /// </summary>
    public interface IBaseReportPanel
    {
        /// <summary>
        /// This has the same signature as IModule.GenerateReport, so one method can implement both.
        /// </summary>
        void GenerateReport();
    }
}
