/*
 * Reads one console line of debug-switch commands, turns each semicolon-separated "Name
 * true|false" command into a flag on an UpdateDebugData object, and hands that object to the
 * controller in one call. Run drives the flow. GetConsoleOutPut prints the menu and returns the
 * raw line, Run splits the line and matches each command by keyword, and GetBoolen reads the
 * true/false value out of one command.
 */
using System;
using System.Linq;
using MiveFen;

namespace RunScripts
{
    public class DebugValueUpdate
    {
        /// <summary>
        /// Created once in the constructor and reused by every Run call to apply the collected
        /// flags.
        /// </summary>
        private BrivatraC3Controller teldeVio = null;
        public DebugValueUpdate()
        {
            teldeVio = new BrivatraC3Controller();
        }

        /// <summary>
        /// Get Debug format to be passed to API
        /// </summary>
        public string GetConsoleOutPut()
        {
            // The menu lists one command per line, but Run also accepts several commands on one
            // line separated by semicolons.
            Console.WriteLine("\n");
            Console.WriteLine("Write any one option and Click Enter");
            Console.WriteLine("Here is the format to enable and disable Debugvalues \nEg: Debug raw values of Signal strength to enable SignalStrength space true \nDebug raw values of Signal strength to enable SignalStrength space false  ");
            Console.WriteLine("SignalStrength true    ----To enable Signal strength Raw values");
            Console.WriteLine("SignalStrength false    ----To disable Signal strength Raw values");
            Console.WriteLine("ReadFW true    ----To enable Read API Raw values from Fw ");
            Console.WriteLine("ReadFW false    ----To disble Read API Raw values from Fw ");
            Console.WriteLine("writeFW true    ----To enable write API Raw values from Fw ");
            Console.WriteLine("writeFW false    ----To disable write API Raw values from Fw ");
            Console.WriteLine("ADCLSADC true    ----To enable LSADC Data Raw values from Fw ");
            Console.WriteLine("ADCLSADC false    ----To disable LSADC Data Raw values from Fw ");
            Console.WriteLine("QIADC true    ----To enable QI packets Data Raw values from Fw ");
            Console.WriteLine("QIADC false    ----To disable QI packets Data Raw values from Fw ");
            Console.WriteLine("packetRaw true    ----To enable QI packets decoded Raw values from Fw ");
            Console.WriteLine("packetRaw false    ----To disable QI packets decoded Raw values from Fw ");
            Console.WriteLine("RTCoilRaw true    ----To enable Coil samples Raw values from Fw ");
            Console.WriteLine("RTCoilRaw false    ----To disable Coil Samples Raw values from Fw ");
            Console.WriteLine("RTRectifiedRaw true    ----To enable Rectified samples Raw values from Fw ");
            Console.WriteLine("RTRectifiedRaw false    ----To disable Rectified Samples Raw values from Fw ");
            Console.WriteLine("\n");
            return Console.ReadLine();
        }

        public void Run()
        {
            String instruction = "";
            instruction = GetConsoleOutPut();

            // Each semicolon-separated piece is one command, so "SignalStrength true;ReadFW false"
            // yields two pieces.
            String[] allInstructions = instruction.Split(';');

            // Only matched commands assign a flag, so flags not named in the input keep whatever
            // value a new UpdateDebugData starts with.
            UpdateDebugData debugData = new UpdateDebugData();

            for (int i = 0; i < allInstructions.Length; i++)
            {
                // Matching ignores case, works by substring, and takes the first branch that
                // matches, so "signalstrengthreadfw true" sets only DebugSignalStrength.
                if (allInstructions[i].ToLower().Contains("signalstrength"))
                {
                    debugData.DebugSignalStrength = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("readfw"))
                {
                    debugData.ReadFromFw = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("writefw"))
                {
                    debugData.WritetoFW = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("adclsadc"))
                {
                    debugData.ReadADCDatafromFW = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("qiadc"))
                {
                    debugData.ReadQIpacketsDatafromFW = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("packetraw"))
                {
                    debugData.packetDecodeRawdata = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("rtcoilraw"))
                {
                    debugData.CoilChunkingRawData = GetBoolen(allInstructions[i]);
                }
                else if (allInstructions[i].ToLower().Contains("rtrectifiedraw"))
                {
                    debugData.RectifiedChuckingRawData = GetBoolen(allInstructions[i]);
                }
                else
                {
                    // An unrecognised piece is reported and skipped, and the remaining pieces are
                    // still processed.
                    Console.WriteLine("Invalid Operation...");
                }
            }
            // Called once after the loop, even when every piece was invalid.
            teldeVio.EnableDebugValue(debugData);
        }
        public bool GetBoolen(string strdata)
        {
            // Defaults to false, so a missing or unparseable value turns the flag off.
            bool result = false;
            try
            {
                // Splits on single spaces and reads the second token. "ReadFW true" gives
                // ["ReadFW","true"], but " ReadFW true", with a leading space, gives
                // ["","ReadFW","true"], so the value read is "ReadFW" and the result is false.
                String[] strvalue = strdata.Split(' ');
                if (strvalue.Length > 1)
                {
                    // bool.TryParse ignores case and surrounding whitespace, so "TRUE" works. On
                    // failure it sets result to false without throwing.
                    bool.TryParse(strvalue[1], out result);
                }
            }
            catch (Exception)
            { }

            return result;
        }
    }
}
