/*
 * Starts the web host only when the installed .NET Framework meets the 4.7.2 minimum; otherwise it
 * shows a message box asking for an install and returns.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Win32;
using System.Windows.Forms;

namespace C3WebApp
{
	public class Program
	{
		public static IWebHostBuilder CreateWebHostBuilder(string[] args) =>
			 WebHost.CreateDefaultBuilder(args)
				 .UseLibuv()
				 .UseUrls("http://*:3003")
				 .UseStartup<Startup>();

		public static void Main(string[] args)
		{
			var dotnetCheck = Get472PlusFromRegistry();
			if (dotnetCheck)
				CreateWebHostBuilder(args).Build().Run();
			else
			{
				MessageBox.Show("Please install dotnet version 4.7.2 or above.\nDownload link: https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net472-web-installer");
			}
		}
		/// <summary>
		/// Checks for dotnet version 4.7.2 or above
		/// </summary>
		private static bool Get472PlusFromRegistry()
		{
			// Reads the Release value from the 32-bit registry view; a missing key or value counts
			// as not installed.
			using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
			{
				if (ndpKey != null && ndpKey.GetValue("Release") != null)
				{
					return IsNet472PlusVersion((int)ndpKey.GetValue("Release"));
				}
				return false;
			}
		}

		/// <summary>
		/// Checks if version is equal to or greater than .NET Framework 4.7.2
		/// </summary>
		internal static bool IsNet472PlusVersion(int releaseKey)
		{
			if (releaseKey >= 461808)
				return true;

			return false;
		}
	}
}
