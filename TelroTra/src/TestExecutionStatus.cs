/*
 * Carries a test run's position and outcome in public mutable fields, defaulting to an aborted,
 * user-abort state with every counter at zero.
 */
using TeldeVio;

namespace TelroTra
{
    public class TestExecutionStatus
    {
        public bool IsUserActionpending = false;
        public int TestCaseNo = 0;
        public int SubTestCaseNo = 0;
        public int TestStepId = 0;
        public TestStatus testStatus = TestStatus.ABORTED;
        public TestAction testAction = TestAction.USER_ABORT;
        public EventType eventType = EventType.TEST_ABORT;

        /// <summary>
        /// Repeats the field initialiser values, so both paths give the same starting state.
        /// </summary>
        public TestExecutionStatus()
        {
            IsUserActionpending = false;
            TestCaseNo = 0;
            SubTestCaseNo = 0;
            TestStepId = 0;
            testStatus = TestStatus.ABORTED;
            testAction = TestAction.USER_ABORT;
            eventType = EventType.TEST_ABORT;
        }
    }
}
