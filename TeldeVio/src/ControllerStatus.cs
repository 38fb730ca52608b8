/*
 * Holds boolean flags describing a controller's connection and role state, all false until callers
 * set them.
 */
namespace TeldeVio
{
    public class ControllerStatus
    {
        public bool IsSource = false;
        public bool IsDFP = false;
        public bool IsAttach = false;
        public bool IsDetach = false;
        public bool IsTesterConnected = false;
        public bool IsFlip = false;
        public bool IsAPDOEnabled = false;
        /// <summary>
        /// Resets every flag to false, matching the field initializers.
        /// </summary>
        public ControllerStatus()
        {
            IsSource = false;
            IsDFP = false;
            IsAttach = false;
            IsDetach = false;
            IsTesterConnected = false;
            IsAPDOEnabled = false;
            IsFlip = false;
        }
    }
}
