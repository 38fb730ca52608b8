/*
 * Describes a report folder tree: each node has a folder name and path, nested nodes of the same
 * type in parentNode, its report paths and a string-to-string map of report names.
 */
using System.Collections.Generic;


namespace C3BrowserApp.Models
{
    public class JsonReportViewer
    {
        public string reportRootFolderName = "";
        public string reportRootFolderPath = "";
        public List<JsonReportViewer> parentNode = new List<JsonReportViewer>();
        public List<string> parentNodeReportsPath = new List<string>();
        public Dictionary<string, string> parentNodeReportsNames = new Dictionary<string, string>();
    }
}
