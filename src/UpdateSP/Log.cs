/*
 * Appends lines to Update_spGetDocumentStatus.log, either in the working directory or in a given
 * folder. Any I/O error is swallowed, so logging never stops the caller.
 */
using System.Collections.Generic;
using System.IO;

namespace UpdateSP {
    static class Log {
        public static void writeLog(List<string> log, string path = "") {
            try {
                // A null, empty or whitespace path falls back to a bare file name, which resolves
                // against the current working directory.
                if (string.IsNullOrWhiteSpace(path)) {
                    File.AppendAllLines("Update_spGetDocumentStatus.log", log);
                }
                else {
                    File.AppendAllLines(Path.Combine(path, "Update_spGetDocumentStatus.log"), log);
                }
            }
            catch {

            }
        }
        public static void writeLog(string log, string path = "") {
            try {
                if (string.IsNullOrWhiteSpace(path)) {
                    // Each string entry gets a trailing newline so that successive calls land on
                    // separate lines.
                    File.AppendAllText("Update_spGetDocumentStatus.log", log + "\n");
                }
                else {
                    File.AppendAllText(Path.Combine(path, "Update_spGetDocumentStatus.log"), log + "\n");
                }
            }
            catch {

            }
        }
    }
}
