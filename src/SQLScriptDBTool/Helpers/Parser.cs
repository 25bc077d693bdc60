/*
 * Checks one script file against the TSql100 grammar, prints every parse error through
 * Errors.ProcessErrors and reports whether there were any.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SQLScriptDBTool.Helpers
{

    public class Parser
    {
        public static bool ParseSqlFile(string file)
        {
            IList<ParseError> parserErrors = new List<ParseError>();
            var isError = false;
            using (TextReader textReader = System.IO.File.OpenText(file))
            {
                // The true argument turns on quoted identifiers, so double-quoted text is read as
                // an identifier.
                var parser = new TSql100Parser(true);
                parser.Parse(textReader, out parserErrors);

                isError = parserErrors.Count > 0;
                foreach (var parserError in parserErrors)
                {
                    Errors.ProcessErrors(file, parserError);
                }
            }

            // True means errors were found, so callers treat a true result as failure.
            return isError;
        }
    }
}
