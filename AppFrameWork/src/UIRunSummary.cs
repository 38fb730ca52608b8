using System.Collections.Generic;

namespace AppFrameWork
{
    /// <summary>
    /// Summary of one finished test run, published to the UI: one entry per MOI (test group) executed.
    /// </summary>
    public class TestRunCompletedInfo
    {
        public List<MoiExecutionSummaryInfo> MoisExecuted { get; set; } = new List<MoiExecutionSummaryInfo>();
    }

    /// <summary>
    /// Result counts of one executed MOI: passed, failed and not executed test cases.
    /// </summary>
    public class MoiExecutionSummaryInfo
    {
        public string Moi { get; set; }
        public int PassCount { get; set; }
        public int FailCount { get; set; }
        public int NECount { get; set; }
    }
}
