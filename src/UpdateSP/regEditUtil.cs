/*
 * Finds the application server's base directory from the DIRECTORIOBASE value under HKLM. It tries
 * the native registry path first and then the WOW6432Node path.
 */
using Microsoft.Win32;

namespace UpdateSP {
    static class regEditUtil {
        public static string getSACiPath() {
            string ruta = string.Empty;
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)) {
                using (RegistryKey rk = key.OpenSubKey(@"SOFTWARE\Computación en Acción, SA CV\CONTPAQ I Servidor de Aplicaciones")) {
                    ruta = rk?.GetValue("DIRECTORIOBASE")?.ToString() ?? string.Empty;
                }
            }
            if (string.IsNullOrWhiteSpace(ruta)) {

                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)) {
                    using (RegistryKey rk = key.OpenSubKey(@"SOFTWARE\WOW6432Node\Computación en Acción, SA CV\CONTPAQ I Servidor de Aplicaciones")) {
                        // Unlike the first lookup, a missing key or value here throws instead of
                        // returning an empty string.
                        ruta = rk.GetValue("DIRECTORIOBASE").ToString();
                    }
                }
            }
            return ruta;
        }
    }
}
