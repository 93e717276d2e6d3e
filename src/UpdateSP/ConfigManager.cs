/*
 * Loads the application server's Saci.exe.config once, at construction, and answers XPath lookups
 * with the value attribute of the node they match.
 */
using System.Xml;
using System.IO;

namespace UpdateSP {
    public class ConfigManager {
        private XmlDocument xDocument = new XmlDocument();

        public ConfigManager() {
            string ruta = regEditUtil.getSACiPath();
            string build = Path.Combine(ruta, @"Servidor de Aplicaciones\Saci.exe.config");

            xDocument.Load(build);
        }

        public string getConfigValue(string path) {
            var nodo = xDocument.SelectSingleNode(path);

            // A path that matches nothing, or a node with no attributes, yields an empty string
            // instead of null.
            if (nodo != null && nodo.Attributes.Count > 0) {
                return nodo.SelectSingleNode("./@value").Value;
            }

            return "";
        }
    }
}
