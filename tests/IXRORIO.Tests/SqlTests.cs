/*
 * Tests the SQL text that sql builds for backups and restores: quoting of names and paths, the
 * optional session kill before a restore, and the cut-off deletion. The last test runs SQLBACKUP
 * against a port where nothing listens, to check how Program reports the failure.
 */
using System;
using System.IO;
using Xunit;

namespace IXRORIO.Tests
{
    [Collection("stand-ins")]
    public class SqlTests
    {
        [Fact]
        public void Quotes_in_names_and_paths_are_doubled_inside_the_literals()
        {
            // Each single quote is doubled inside the SQL literals, and the backup folder gets a
            // trailing backslash in @path.
            string single = sql.SingleDbBackup("O'Brien", "/backups/it's");
            string all = sql.AllDbsBackup("/backups/it's");
            string restore = sql.SingleDbRestore("O'Brien", "/backups/it's.bak", true);

            Assert.Contains("SET @name = 'O''Brien'", single);
            Assert.Contains(@"SET @path = '/backups/it''s\'", single);
            Assert.Contains(@"SET @path = '/backups/it''s\'", all);
            Assert.Contains("db_id('O''Brien')", restore);
            Assert.Contains("FROM DISK = '/backups/it''s.bak'", restore);
        }

        [Fact]
        public void Restore_escapes_the_identifier_and_kills_sessions_only_when_asked()
        {
            // A "]" in the name is doubled inside the bracketed identifier.
            string keep = sql.SingleDbRestore("Sales]DB", "/b.bak", false);
            string close = sql.SingleDbRestore("Sales]DB", "/b.bak", true);

            Assert.StartsWith("RESTORE DATABASE [Sales]]DB] ", keep);
            Assert.DoesNotContain("kill", keep);
            Assert.StartsWith("USE [master] DECLARE @kill", close);
            // The kill variant is the same restore text with the session kill put in front.
            Assert.EndsWith(keep, close);
        }

        [Fact]
        public void Cut_off_variants_quote_the_date_and_end_with_xp_delete_file()
        {
            // Both backup builders take the cut-off as ISO text. The date is quoted as a literal,
            // and the text ends by deleting the .bak files in @path older than the cut-off.
            foreach (string command in new[] { sql.AllDbsBackup("/b", "2026-12-07T10:00:00"), sql.SingleDbBackup("Sales", "/b", "2026-12-07T10:00:00") })
            {
                Assert.Contains("SET @cutOffDate = '2026-12-07T10:00:00' ", command);
                Assert.EndsWith("EXEC xp_delete_file 0,  @path, N'bak', @cutOffDate; ", command);
            }
            // Without a cut-off, no deletion is added.
            Assert.DoesNotContain("xp_delete_file", sql.SingleDbBackup("Sales", "/b"));
        }

        [Fact]
        public void Sqlbackup_against_an_unreachable_server_prints_the_error_and_exits_1()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(1, Program.Run(new[] { "SQLBACKUP", "127.0.0.1,1", "ALL", "/backups", "7" }));
            }
            finally
            {
                // Console output is captured only for the call and restored in finally, so later
                // tests print normally.
                Console.SetOut(console);
            }

            Assert.StartsWith("SQL Server error: ", output.ToString());
        }
    }
}
