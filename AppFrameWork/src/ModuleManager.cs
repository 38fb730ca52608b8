namespace AppFrameWork
{
    /// <summary>
    /// Registry of the modules hosted by the framework; created by the Host for itself.
    /// </summary>
    public class ModuleManager
    {
        private Host m_Host;

        public ModuleManager(Host host)
        {
            m_Host = host;
        }
    }

    /// <summary>
    /// Description of a sub-application returned by IModule.GetSubApps.
    /// </summary>
    public class ModuleInfo
    {
    }
}
