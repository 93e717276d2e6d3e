/*
 * Opens SQL Server connections with SQL authentication, using the Server, User and Pass
 * properties, and runs scripts against named databases. getBDs lists target databases from
 * DB_Directory, UpdateBD drops and recreates spGetDocumentStatus, and ExecuteSP runs a script as
 * it stands. Each of these opens its own connection per call. GetResourceTextFile supplies script
 * text embedded in the assembly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace UpdateSP {
    class SQLManager {
        public string Server { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }

        public List<string> getBDs() {
            List<string> bds = new List<string>();
            SqlConnection Conx = new SqlConnection(new SqlConnectionStringBuilder { DataSource = this.Server, InitialCatalog = "DB_Directory", UserID = this.User, Password = this.Pass }.ConnectionString);
            Conx.Open();

            // The union removes duplicate names, and the sys.databases filter keeps only databases
            // that exist on this server, so each target appears as exactly one row.
            string statement = @"
            select DB_DocumentsMetadata as bd from DatabaseDirectory where DB_DocumentsMetadata in (select name from sys.databases)
            union 
            select DB_OthersMetadata as bd from DatabaseDirectory where DB_OthersMetadata in (select name from sys.databases)
            ";
            var data = ExecWithResultset(statement, Conx);

            for (int i = 0; i < data.Rows.Count; i++) {
                bds.Add(data.Rows[i][0].ToString());
            }

            if (Conx.State != ConnectionState.Closed) {
                Conx.Close();
            }

            return bds;
        }

        public void UpdateBD(string BD, string SP) {
            SqlConnection Conx = new SqlConnection(new SqlConnectionStringBuilder { DataSource = this.Server, InitialCatalog = BD, UserID = this.User, Password = this.Pass }.ConnectionString);
            Conx.Open();

            //---------------------------- SP Update
            var dropSP = @"IF EXISTS(SELECT id FROM sysobjects WHERE name = 'spGetDocumentStatus')
                            BEGIN
                                   DROP PROCEDURE spGetDocumentStatus
                            END";
            // Removing any existing procedure first lets a script that creates spGetDocumentStatus
            // run on a database that already has it. The sysobjects check matches on name only.
            ExecWithNoResultset(dropSP, Conx);

            // The whole script runs as a single batch, so it cannot contain GO separators.
            ExecWithNoResultset(SP, Conx);

            if (Conx.State != ConnectionState.Closed) {
                Conx.Close();
            }
            Console.WriteLine($"{BD} Update success");
        }

        public void ExecuteSP(string BD, string SP) {
            SqlConnection Conx = new SqlConnection(new SqlConnectionStringBuilder { DataSource = this.Server, InitialCatalog = BD, UserID = this.User, Password = this.Pass }.ConnectionString);
            Conx.Open();

            ExecWithNoResultset(SP, Conx);

            if (Conx.State != ConnectionState.Closed) {
                Conx.Close();
            }
            Console.WriteLine($"{BD} Update success");
        }

        private DataTable ExecWithResultset(string Query, SqlConnection Conx) {
            SqlCommand Cmd = new SqlCommand(Query, Conx);
            // Callers have already opened the connection, so this reopens it only if it is not
            // open.
            if (Conx.State != ConnectionState.Open) {
                Conx.Open();
            }
            DataTable Result = new DataTable();
            Result.Load(Cmd.ExecuteReader());
            return Result;
        }

        private void ExecWithNoResultset(string Query, SqlConnection Conx) {
            SqlCommand Cmd = new SqlCommand(Query, Conx);
            if (Conx.State != ConnectionState.Open) {
                Conx.Open();
            }
            Cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// nameTextFile must be the full manifest name, meaning the default namespace plus the file
        /// name, as in UpdateSP.spGetDocumentStatus.sql. An unknown name returns a null stream, and
        /// the StreamReader constructor then throws.
        /// </summary>
        public string GetResourceTextFile(string nameTextFile) {
            using (Stream stream = this.GetType().Assembly.
                       GetManifestResourceStream(nameTextFile)) {
                using (StreamReader sr = new StreamReader(stream)) {
                    return sr.ReadToEnd();
                }
            }
        }
    }
}
