// Stand-in for the LEDM device library (Com.HP.HPXML.Mapper) and the printer: the cartridge
// insert acknowledgement. A test acknowledgement answers "401" when the printer file has a
// password and "400" when it has none. A real one answers "401" when the password the program
// gives does not match, else it is written to the printer's log (the printer file's name with
// ".log" added) and answers "200".
using System;
using System.IO;
using System.Xml;

namespace Com.HP.HPXML.Mapper
{
    public class OCVPageElementMapper
    {
        XmlObjectManager _xom;

        public OCVPageElementMapper(XmlObjectManager xom)
        {
            _xom = xom;
        }

        public string BlackCartridgeInsertAcknowledge(bool test)
        {
            return Acknowledge(UiElementMapper.UiConsumableLabelCodes.Black, test);
        }

        public string CyanCartridgeInsertAcknowledge(bool test)
        {
            return Acknowledge(UiElementMapper.UiConsumableLabelCodes.Cyan, test);
        }

        public string MagentaCartridgeInsertAcknowledge(bool test)
        {
            return Acknowledge(UiElementMapper.UiConsumableLabelCodes.Magenta, test);
        }

        public string YellowCartridgeInsertAcknowledge(bool test)
        {
            return Acknowledge(UiElementMapper.UiConsumableLabelCodes.Yellow, test);
        }

        string Acknowledge(UiElementMapper.UiConsumableLabelCodes color, bool test)
        {
            string password = _xom.Printer().GetAttribute("password");
            bool secured = password.Length > 0;
            if (test)
            {
                return secured ? "401" : "400";
            }
            if (secured && (_xom.Password != password))
            {
                return "401";
            }
            File.AppendAllText(_xom.PrinterFile + ".log", string.Format("{0:s} cartridge insert acknowledged: {1}{2}", DateTime.Now, color, Environment.NewLine));
            return "200";
        }
    }
}
