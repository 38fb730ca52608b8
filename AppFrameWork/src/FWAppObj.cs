namespace AppFrameWork
{
    /// <summary>
    /// Application-wide access point to the one Host object; set once by the engine that creates the Host.
    /// </summary>
    public static class FWAppObj
    {
        public static Host FWHost { get; set; }
    }
}
