// Stand-in for the device maker's SiLabs CP210x library: instead of the USB bus it lists the converters
// named in the environment variable GDUSB1000_STANDIN (for example "COM3;COM4"); none set, none found.
using System;
using System.Linq;

namespace SiLabs
{
    public static class CP210x
    {
        public enum e_FehlerMeldungen
        {
            NO_ERROR
        }

        public enum e_DORTAREN_USB_Geräte
        {
            GDUSB1000
        }

        public static e_FehlerMeldungen VorhandeneWandlerAuflisten(e_DORTAREN_USB_Geräte ineGeraet, out string[] outarrComPorts)
        {
            string strStandIn = Environment.GetEnvironmentVariable("GDUSB1000_STANDIN") ?? "";
            outarrComPorts = strStandIn.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            return e_FehlerMeldungen.NO_ERROR;
        }

        /// <summary>
        /// "COM3" gives 3, anything else 0.
        /// </summary>
        public static int ComPortNummer(string instrComPort)
        {
            int i32Nummer;
            if (instrComPort.StartsWith("COM", StringComparison.OrdinalIgnoreCase) && int.TryParse(instrComPort.Substring(3), out i32Nummer))
            {
                return i32Nummer;
            }
            return 0;
        }
    }
}
