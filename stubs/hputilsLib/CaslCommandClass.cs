// Stand-in for the device library (CASL) that BRCU loads by reflection from
// %ProgramFiles(x86)%\IXVEVO\Shared\Net4.5\Interop.hputilsLib.dll. Not the real library: it answers
// from casl.xml beside the DLL, with only the commands that BRCU sends.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace hputilsLib
{
    public class CaslCommandClass
    {
        /// <summary>
        /// Platform.ModelName, Platform.SKUNumber, Platform.SerialNumber: strings;
        /// Battery.Info.Supported: true when casl.xml lists a battery. Anything else gives null.
        /// </summary>
        public void Get(string command, out object value)
        {
            XElement casl = LoadCasl();
            switch (command)
            {
                case "Platform.ModelName":
                case "Platform.SKUNumber":
                case "Platform.SerialNumber":
                    value = (string)casl.Element("Platform").Attribute(command.Substring("Platform.".Length));
                    break;
                case "Battery.Info.Supported":
                    value = casl.Elements("Battery").Any();
                    break;
                default:
                    value = null;
                    break;
            }
        }

        /// <summary>
        /// Battery.Info with the battery's slot number (0 primary, 1 secondary):
        /// &lt;Data&gt;&lt;CTLabel&gt;..&lt;/CTLabel&gt;&lt;SerialNumber&gt;..&lt;/SerialNumber&gt;&lt;/Data&gt;,
        /// or null for a slot that casl.xml does not list.
        /// </summary>
        public void Execute(string command, object parameter, out object value)
        {
            value = null;
            if (command == "Battery.Info")
            {
                int slot = Convert.ToInt32(parameter);
                XElement battery = LoadCasl().Elements("Battery").FirstOrDefault(b => (int)b.Attribute("Slot") == slot);
                if (battery != null)
                {
                    value = new XElement("Data",
                                         new XElement("CTLabel", (string)battery.Attribute("CTLabel")),
                                         new XElement("SerialNumber", (string)battery.Attribute("SerialNumber")))
                            .ToString(SaveOptions.DisableFormatting);
                }
            }
        }

        private static XElement LoadCasl()
        {
            string folder = Path.GetDirectoryName(typeof(CaslCommandClass).Assembly.Location);
            return XElement.Load(Path.Combine(folder, "casl.xml"));
        }
    }
}
