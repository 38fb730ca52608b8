/*
 * Serves two endpoints over the report folder. One returns a tree of its JSON files. The other
 * keeps only the posted paths that resolve inside that folder and returns their content through
 * the shared helper.
 */
using C3WebApp.Helpers;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using C3BrowserApp.Models;

namespace C3BrowserApp.Controllers
{
    [Route("api/[controller]")]
    [EnableCors("MyPolicy")]
    [ApiController]
    public class ReportViewer : ControllerBase
    {
        [HttpGet("GetJsonFilesTree")]
        public JsonReportViewer GetJsonFilesTree()
        {
			var jsonPath = ReportFolder;
			return ControllerHelper.allJsonPaths_Generic(jsonPath, 0);
		}
		[HttpPost("PostJsonFilePath")]
		public List<string> PostJsonFilePath([FromBody]List<string> jsonPaths)
		{
			if (jsonPaths != null)
				jsonPaths = jsonPaths.Where(IsInsideReportFolder).ToList();
			return ControllerHelper.passJsonContent(jsonPaths);
		}

		// The folder the report module writes to (ModuleHelper.Initialize).
		private static string ReportFolder => AppFrameWork.FWAppObj.FWHost.AppDataFolder + "Report";

		private static bool IsInsideReportFolder(string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			try
			{
				// The trailing separator keeps a sibling folder such as ReportOld from passing the
				// prefix test.
				var baseDir = Path.GetFullPath(ReportFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				// Relative paths resolve against the folder, so "..\a.json" falls outside it and
				// is rejected; a path that cannot be resolved throws and yields false.
				var fullPath = Path.GetFullPath(Path.Combine(baseDir, path));
				return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
