using System;

namespace PelvoTec
{
    /// <summary>
    /// Plot settings shared by the data stores.
    /// </summary>
    [Serializable]
    public static class PlotHelper
    {
        /// <summary>
        /// When false, packets are not added to the live plot store.
        /// </summary>
        public static bool IsLiveUpdate = true;
    }
}
