using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Schema.ScriptDom.Sql;

namespace SQLScriptDBTool.Helpers
{

    public class Parser
    {
        public static bool ParseSqlFile(string file)
        {
            IList<Microsoft.Data.Schema.ScriptDom.ParseError> parserErrors = new List<Microsoft.Data.Schema.ScriptDom.ParseError>();
            var isError = false;
            using (TextReader textReader = System.IO.File.OpenText(file))
            {
                var parser = new TSql100Parser(true);
                parser.Parse(textReader, out parserErrors);

                isError = parserErrors.Count > 0;
                foreach (var parserError in parserErrors)
                {
                    Errors.ProcessErrors(file, parserError);
                }
            }

            return isError;
        }
    }
}
