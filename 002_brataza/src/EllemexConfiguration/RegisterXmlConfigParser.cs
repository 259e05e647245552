/*
 * Reads ellemex_families.xml, the generations, product lines, applications and registry keys of the
 * Ellemex products, which ships beside the program. A missing or unreadable file is logged and gives
 * a configuration without generations, so no product is found.
 */
using System;
using System.IO;
using brataza.Helper;

namespace brataza.EllemexConfiguration
{
    static class RegisterXmlConfigParser
    {
        private const string tag = "RegisterXmlConfigParser";
        private const string ellemexFamiliesFile = "ellemex_families.xml";

        public static ELLEMEX ParseELLEMEX()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ellemexFamiliesFile);
            ELLEMEX ellemex = XmlSerializerHelper.Deserialize<ELLEMEX>(file);
            if (ellemex == null || ellemex.Items == null)
            {
                Logger.Error("Can not read Ellemex families from " + file, tag);
                ellemex = new ELLEMEX() { Items = new NEROGENERATION[0] };
            }
            return ellemex;
        }
    }
}
