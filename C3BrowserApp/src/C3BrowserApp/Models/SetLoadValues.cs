/*
 * Load settings: two doubles that start at 0 and an empty list of load strings.
 */
using System;
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
    public class SetLoadValues
    {
        public double InitialLoad = 0;
        public double Load = 0;
        public List<String> LoadValues = new List<String>();
    }
}
