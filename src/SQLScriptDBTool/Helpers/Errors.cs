/*
 * Prints a ScriptDom parse error to the console with its message, line number and the file path.
 */
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SQLScriptDBTool.Helpers
{
    public class Errors
    {
        public static void ProcessErrors(string file, ParseError parseError)
        {
            System.Console.WriteLine(parseError.Message + "line: " + parseError.Line + " - " + file);

            // Reading Properties runs Configuration's static constructor if it has not run yet.
            var log4netIsActive = SQLScriptDBTool.Helpers.Configuration.Configuration.Properties.Log4NetIsActive;
        }
    }
}
