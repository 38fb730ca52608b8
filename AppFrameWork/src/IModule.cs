/*
 * Describes a module that the framework hosts. Its properties hold licensing, the display name,
 * help and data folder locations, panel and plot sizes, and flags for which windows and features
 * the host shows. Its methods take the module from Initiaize through license checks, preparing and
 * running its work, forced stop, saving and unloading. Further methods supply the file extension,
 * option menu, sub-apps, bus diagram colors and reports, and receive menu clicks and the end of
 * execution.
 */
using System.Collections.Generic;
using System.Drawing;

namespace AppFrameWork
{
    /// <summary>
    /// Module hosted by the framework.
    /// </summary>
    public interface IModule
    {
        string GetFileExtention();
        List<string> GetOptionMenu();

        bool EnableRunWithoutAuq { get; set; }
        string AppLicenseName { get; set; }
        string AppDisplayName { get; set; }
        string HelpFileLocation { get; set; }
        int PanelCount { get; set; }
        LicenseType License { get; set; }
        string AppVersion { get; set; }
        string AppDataFolder { get; set; }
        int SignalPlotWidth { get; set; }
        int SignalPlotHeight { get; set; }
        bool ShowLogger { get; set; }
        bool ShowSignalWindow { get; set; }
        bool ShowProgressPanel { get; set; }
        bool ShowThumbNailViewer { get; set; }
        bool ShowFlashResultTable { get; set; }
        bool EnablePreferableSize { get; set; }
        bool IsOverlayEnabled { get; set; }
        bool IsAnnotationEnabled { get; set; }
        List<int> OverlayList { get; set; }
        bool ShowTestSelectDockAfterRun { get; set; }
        bool Is_Contains_Flash_SuperGrid { get; set; }

        /// <summary>
        /// Takes the hosting Host object and returns a bool; no other member of this interface
        /// receives the Host.
        /// </summary>
        bool Initiaize(Host host);
        bool CheckLicense();
        bool WorkerMethod();
        bool UnLoad();
        List<Color> UpdateBusdiagramColor();
        bool PrepareExecute();
        LicenseType LicenseState();
        bool UpdateProperties();
        bool UpdateUI();
        bool Customizable();
        bool Forcestop();
        void SaveProject();
        List<ModuleInfo> GetSubApps();
        /// <summary>
        /// Receives the clicked menu item only as a string, not as a menu object.
        /// </summary>
        void OnMenuStripClick(string strMenuItem);
        void GenerateModuleDocks();
        void GenerateReport();
        int GetHeight();
        void OnExecutionCompleted();
    }
}
