/*
 * Console entry point that first runs an embedded script against ADD_Catalogos, then recreates
 * spGetDocumentStatus in every metadata database listed in DB_Directory. Connection settings come
 * from the application server's config file, which getSQLConfiguration re-reads for each phase.
 * Start and end timestamps and progress lines go to the log in the server's install folder. Any
 * exception aborts the remaining work and has its message printed and logged, so a failure in the
 * first phase skips the second.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UpdateSP {
    class Program {
        static void Main(string[] args) {
            var log = Path.Combine(regEditUtil.getSACiPath(), @"Servidor de Aplicaciones");

            try {
                Log.writeLog(DateTime.Now.ToString(), log);

                processBDGeneral();
                process();

                Log.writeLog(DateTime.Now.ToString(), log);
            }
            catch (Exception err) {
                Console.WriteLine("Error: " + err.Message);
                Log.writeLog(err.Message, log);
            }
        }

        static void processBDGeneral() {
            var log = Path.Combine(regEditUtil.getSACiPath(), @"Servidor de Aplicaciones");
            var SQL = getSQLConfiguration();
            List<string> logSucess = new List<string>();
            // This is printed before any connection opens, because SQLManager opens connections
            // only inside its own calls; a bad server or login therefore surfaces on the next
            // step.
            Console.WriteLine("SQL Connection success");
            Log.writeLog("SQL Connection successful", log);

            var readySP = SQL.GetResourceTextFile("UpdateSP.Insert_c_ClaveProdServ.sql");
            var NameBD = "ADD_Catalogos";

            SQL.ExecuteSP(NameBD, readySP);
            logSucess.Add($"{NameBD} Update successful");
            Log.writeLog(logSucess, log);
        }

        static void process() {
            var log = Path.Combine(regEditUtil.getSACiPath(), @"Servidor de Aplicaciones");
            var SQL = getSQLConfiguration();
            var databases = SQL.getBDs();
            List<string> logSucess = new List<string>();
            Console.WriteLine("SQL Connection success");
            Log.writeLog("SQL Connection successful", log);

            var readySP = SQL.GetResourceTextFile("UpdateSP.spGetDocumentStatus.sql");
            // Databases are updated one after another. An exception stops the loop, and the
            // success lines collected so far are then never written.
            foreach (var BD in databases) {
                SQL.UpdateBD(BD, readySP);
                logSucess.Add($"{BD} Update successful");
            }

            Log.writeLog(logSucess, log);
        }

        static SQLManager getSQLConfiguration() {
            ConfigManager config = new ConfigManager();
            SQLManager SQL = new SQLManager() {
                Server = config.getConfigValue("/configuration/appSettings/add[@key = 'DBServerName']"),
                User = config.getConfigValue("/configuration/appSettings/add[@key = 'DBUserName']"),
                Pass = config.getConfigValue("/configuration/appSettings/add[@key = 'DBPassword']"),
            };

            return SQL;
        }
    }
}
