/*
 * Pairs an image string with the name of its test case.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class FODScreenCapture
	{
		public string img = "";
		public string testCaseName = "";
    }
}
