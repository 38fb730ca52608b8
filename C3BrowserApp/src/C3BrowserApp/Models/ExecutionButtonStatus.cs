/*
 * Holds seven execution flags as public fields. They are either all false or copied from the
 * matching bools of a ButtonClickHelper, so an instance is a snapshot that later changes to the
 * helper do not reach.
 */
using QiDataModel;

namespace C3BrowserApp.Models
{
    public class ExecutionButtonStatus
    {
        public bool FodStartTestCaseInProgress;
        public bool FodStartCaptureInProgress;
        public bool OptimumCoilInProgress;
        public bool LoadRampInProgress;
        public bool testStatusInProgress;
        public bool readCapsInProgress;
        public bool readCertificate;

        public ExecutionButtonStatus()
        {
            this.FodStartTestCaseInProgress = false;
            this.FodStartCaptureInProgress = false;
            this.OptimumCoilInProgress = false;
            this.LoadRampInProgress = false;
            this.testStatusInProgress = false;
            this.readCapsInProgress = false;
            this.readCertificate = false;
        }

        /// <summary>
        /// The helper's member names differ from the field names; for example, testStatusInProgress
        /// takes enableGetTestStatus and readCapsInProgress takes readcaps. Check each pair when
        /// adding a flag.
        /// </summary>
        public ExecutionButtonStatus(ButtonClickHelper mmodel)
        {
            this.FodStartTestCaseInProgress = mmodel.FODStartTestCase;
            this.FodStartCaptureInProgress = mmodel.StartCapture;
            this.OptimumCoilInProgress = mmodel.GetCoilOptimumPosition;
            this.LoadRampInProgress = mmodel.LoadRamp;
            this.testStatusInProgress = mmodel.enableGetTestStatus;
            this.readCapsInProgress = mmodel.readcaps;
            this.readCertificate = mmodel.readCertificate;
        }
    }
}
