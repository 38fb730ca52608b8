/*
 * Holds a controller-settings payload that starts at the ControllerSettings value cast from 2, and
 * a byte-list payload.
 */
using TeldeVio;
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
	public class ControllerSettingsModel
	{
		public ControllerSettings ConSettings = (ControllerSettings)2;
		public ControllerSettingsModel()
		{
			ConSettings = (ControllerSettings)2;
		}
	}
    public class CustomBytes
	{
        /// <summary>
        /// The constructor replaces this null with an empty list, so new instances never expose
        /// null.
        /// </summary>
        public List<byte> ControllerBytes =null;
        public CustomBytes() 
        {
            ControllerBytes = new List<byte>();
        }
    };
}
