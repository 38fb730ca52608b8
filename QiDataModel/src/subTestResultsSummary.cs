/*
 * Holds one sub-test's result, title and description as strings; the constructor sets all three to
 * empty so none starts null.
 */
namespace QiDataModel
{
    public class subTestResultsSummary
    {
        public string subTestResult { get; set; }
        public string subTestTitle { get; set; }
        public string subTestDescription { get; set; }

        public subTestResultsSummary()
        {
            subTestResult = "";  // PASS, FAIL
            subTestTitle = "";
            subTestDescription = "";
        }
    }
}
