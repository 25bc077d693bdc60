using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BackEnd.Tests
{
    // Runs the built tool with its own config file against the SQL Server stand-in (stubs/SqlServerStandIn).
    public class SqlScriptDBToolTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly Process standIn;
        private readonly int port;

        public SqlScriptDBToolTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            standIn = Start("SqlServerStandIn.dll", port.ToString(), Path.Combine(folder, "deploy.db"));
            standIn.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            standIn.Kill();
            standIn.WaitForExit();
            Directory.Delete(folder, true);
        }

        private static Process Start(string program, params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
            foreach (var arg in args)
                startInfo.ArgumentList.Add(arg);
            return Process.Start(startInfo);
        }

        private string RunTool(params string[] scripts)
        {
            // Arguments alternate between file name and file content, so they must come in pairs.
            // A name such as "more/01_last.sql" creates its subfolder under scripts.
            for (var i = 0; i < scripts.Length; i += 2)
            {
                var path = Path.Combine(folder, "scripts", scripts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, scripts[i + 1]);
            }
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "SQLScriptDBTool.dll.config"),
                "<configuration><appSettings><add key=\"SQLDir\" value=\"" + Path.Combine(folder, "scripts") + "\" />" +
                "<add key=\"Log4NetIsActive\" value=\"false\" /></appSettings><connectionStrings>" +
                "<add name=\"SqlConnectionString\" connectionString=\"Data Source=localhost," + port + ";User ID=sa;Password=sa\" />" +
                "</connectionStrings></configuration>");
            var tool = Start("SQLScriptDBTool.dll");
            // Reading all output before WaitForExit keeps a full output pipe from stalling the
            // tool.
            var output = tool.StandardOutput.ReadToEnd();
            tool.WaitForExit();
            return output;
        }

        private object Sql(string text)
        {
            // Pooling is off so the file is not kept open after the connection closes, which lets
            // Dispose delete the folder.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "deploy.db") + ";Pooling=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = text;
                // Returns the first column of the first row: a long for COUNT(*), a string for
                // group_concat.
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void RunsEveryScriptInNameOrderFolderBeforeSubfolderAndCommits()
        {
            var output = RunTool(
                "01_create.sql", "CREATE TABLE fruit (id INT, name NVARCHAR(20));",
                "02_insert.sql", "INSERT INTO fruit (id, name) VALUES (1, 'pear');",
                "03_more.sql", "INSERT INTO fruit (id, name) VALUES (2, 'fig');\nGO\nINSERT INTO fruit (id, name) VALUES (5, 'lime');",
                "10_x.sql", "INSERT INTO fruit (id, name) VALUES (3, 'kiwi');",
                "more/01_last.sql", "INSERT INTO fruit (id, name) VALUES (4, 'plum');");

            Assert.Contains("Processing...100% complete", output);
            Assert.Contains("SUCCESS: All the records are written to database.", output);
            // Ordering by rowid gives insertion order. Both batches of 03_more.sql, split at GO,
            // come in text order, 10_x.sql follows 03_more.sql, and the subfolder's file comes
            // last.
            Assert.Equal("pear,fig,lime,kiwi,plum", Sql("SELECT group_concat(name, ',') FROM (SELECT name FROM fruit ORDER BY rowid)"));
        }

        [Fact]
        public void SyntaxErrorIsPrintedWithLineAndFileAndNothingRuns()
        {
            // The table is created directly, outside the tool, so that the row count afterwards
            // reflects only the tool's inserts.
            Sql("CREATE TABLE fruit (id INT, name NVARCHAR(20))");

            var output = RunTool(
                "01_insert.sql", "INSERT INTO fruit (id, name) VALUES (1, 'pear');",
                "02_broken.sql", "INSERT INTO fruit (id, name)\nVALUES (2, 'fig' ;");

            Assert.Contains("Incorrect syntax near ';'.line: 2 - " + Path.Combine(folder, "scripts", "02_broken.sql"), output);
            Assert.DoesNotContain("Processing...", output);
            Assert.Contains("ERROR: Neither record was written to database!", output);
            // A count of 0 shows that 01_insert.sql did not take effect either.
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM fruit"));
        }

        [Fact]
        public void MissingScriptFolderIsAnError()
        {
            // With no script pairs, the scripts folder is never created.
            var output = RunTool();

            Assert.Contains("Could not find a part of the path", output);
            Assert.Contains("ERROR: Neither record was written to database!", output);
        }

        [Fact]
        public void FailingBatchRollsBackTheEarlierOnes()
        {
            Sql("CREATE TABLE fruit (id INT, name NVARCHAR(20))");

            var output = RunTool(
                "01_insert.sql", "INSERT INTO fruit (id, name) VALUES (1, 'pear');",
                "02_insert.sql", "INSERT INTO fruit (id, name) VALUES (2, 'fig');",
                "03_missing.sql", "INSERT INTO vegetable (id, name) VALUES (3, 'leek');");

            Assert.Contains("no such table: vegetable", output);
            Assert.Contains("ERROR: Neither record was written to database!", output);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM fruit"));
        }
    }
}
