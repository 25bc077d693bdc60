/*
 * Runs all scripts under the configured SQLDir inside one ReadCommitted transaction. All files are
 * parsed first, and if any has a syntax error nothing is executed and the transaction is rolled
 * back. Otherwise each file is split into batches and run in the same transaction, in GetFiles
 * order, and the transaction is committed only after every file succeeds. Any exception rolls back
 * everything.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Threading;

namespace SQLScriptDBTool
{
    public class Program
    {
        public static void Main(string[] args)
        {

            using (SqlConnection connection = new SqlConnection(SQLScriptDBTool.Helpers.Configuration.Configuration.ConnectionStrings.PerManUserSqlConnectionString))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();

                SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                command.Connection = connection;
                command.Transaction = transaction;

                try
                {

                    var files = SQLScriptDBTool.Helpers.Helper.SqlFiles.GetFiles(SQLScriptDBTool.Helpers.Configuration.Configuration.Properties.SQLDir);

                    // Any stops at the first file that returns true, so files after it are not
                    // parsed and their errors are not printed.
                    var isError = files.Any(Helpers.Parser.ParseSqlFile);

                    if (!isError)
                    {
                        Console.WriteLine("Started Woring...");
                        for (var i = 0; i < files.Count; i++)
                        {
                            var file = new System.IO.FileInfo(files[i]);
                            string script = file.OpenText().ReadToEnd();

                            var parser = new Microsoft.SqlServer.TransactSql.ScriptDom.TSql100Parser(true);
                            // Parse errors are discarded here because every file already passed
                            // the check above.
                            var batches = ((Microsoft.SqlServer.TransactSql.ScriptDom.TSqlScript)parser.Parse(new StringReader(script), out _)).Batches;
                            foreach (var batch in batches)
                            {
                                // Each batch's text is cut from the original script by its offset
                                // and length, so the GO separators between batches are never sent
                                // to SqlCommand.
                                command.CommandText = script.Substring(batch.StartOffset, batch.FragmentLength);
                                command.ExecuteNonQuery();
                            }

                            // Pauses half a second per file before updating the progress line.
                            Thread.Sleep(500);
                            SQLScriptDBTool.Helpers.Helper.ShowPercentProgress("Processing...", i, files.Count);
                        }
                    }
                    else
                    {
                        // Nothing has been executed yet, but the open transaction still has to be
                        // ended.
                        transaction.Rollback();
                        Console.WriteLine("\nERROR: Neither record was written to database!\n");
                        return;
                    }

                    // Reached only after every batch of every file has run without an exception.
                    transaction.Commit();

                    Console.WriteLine("\nSUCCESS: All the records are written to database.\n");
                }
                catch (Exception exception)
                {
                    // Rollback can itself fail, for example if the connection has dropped. That
                    // SqlException is reported only while the transaction still has a connection.
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (SqlException SQLException)
                    {
                        if (transaction.Connection != null)
                        {
                            Console.WriteLine("An exception of type " + SQLException.GetType() +
                                              " was encountered while attempting to roll back the transaction.");
                        }
                    }

                    Console.WriteLine("An exception of type " + exception.GetType() +
                                      " was encountered while inserting the data.");
                    Console.WriteLine(exception);
                    Console.WriteLine("\nERROR: Neither record was written to database!\n");
                }
            }
        }
    }
}
