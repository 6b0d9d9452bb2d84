/*
 * Builds T-SQL batch text for SQL Server backups and restores; the caller runs the returned
 * string. Backup scripts write one file per database into a folder, named
 * name_YYYYMMDD_HHMMSS.BAK. They cover either every user database through a cursor or one named
 * database, and the overloads taking a cut-off date then remove older .bak files from that folder.
 * Every value spliced into the text first passes through SqlLiteral or SqlIdentifier.
 */
using System;

namespace IXRORIO
{
    public class sql
    {
        /// <summary>
        /// Prepares text to sit between single quotes by doubling each quote, so "O'Neil" becomes
        /// "O''Neil"; null becomes an empty literal. The caller writes the surrounding quotes.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so "a]b"
        /// becomes "[a]]b]"; null gives "[]".
        /// </summary>
        private static string SqlIdentifier(string value)
        {
            return "[" + (value ?? string.Empty).Replace("]", "]]") + "]";
        }

        internal static string AllDbsBackup(string backup_path)
        {
            // A backslash is appended to the folder. The cursor visits databases other than
            // master, model, msdb and tempdb that are online (state 0) and not in standby. Style
            // 112 gives YYYYMMDD and style 108 gives HH:MM:SS with the colons then removed, so
            // database Sales is written as folder\Sales_YYYYMMDD_HHMMSS.BAK. Every file from one
            // run shares the timestamp taken before the loop. @path and @fileName hold at most 256
            // characters, and SQL Server cuts longer values short.
            string command =
                "DECLARE @name VARCHAR(128) " + Environment.NewLine +
                "DECLARE @path VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileName VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileDate VARCHAR(20) " + Environment.NewLine +
                Environment.NewLine +
                "PRINT 'Start Timestamp: ' + FORMAT(GETDATE(), 'MM/dd/yyyy') + ' ' + FORMAT(GETDATE(), 'hh:mm:ss tt')" + Environment.NewLine +
                "SET @path = '" + SqlLiteral(backup_path) + @"\' " + Environment.NewLine +
                Environment.NewLine +
                "SELECT @fileDate = CONVERT(VARCHAR(20),GETDATE(),112) + '_' + REPLACE(CONVERT(VARCHAR(20),GETDATE(),108),':','') " + Environment.NewLine +
                Environment.NewLine +
                "DECLARE db_cursor CURSOR READ_ONLY FOR " + Environment.NewLine +
                Environment.NewLine +
                "SELECT name " + Environment.NewLine +
                "FROM master.sys.databases " + Environment.NewLine +
                "WHERE name NOT IN ('master','model','msdb','tempdb') " + Environment.NewLine +
                "AND state = 0 " + Environment.NewLine +
                "AND is_in_standby = 0 " + Environment.NewLine +
                Environment.NewLine +
                "OPEN db_cursor " + Environment.NewLine +
                "FETCH NEXT FROM db_cursor INTO @name " + Environment.NewLine +
                Environment.NewLine +
                "WHILE @@FETCH_STATUS = 0 " + Environment.NewLine +
                "BEGIN " + Environment.NewLine +
                @"SET @fileName = @path + @name + '_' + @fileDate + '.BAK' " + Environment.NewLine +
                "BACKUP DATABASE @name TO DISK = @fileName " + Environment.NewLine +
                Environment.NewLine +
                "FETCH NEXT FROM db_cursor INTO @name " + Environment.NewLine +
                "END " + Environment.NewLine +
                Environment.NewLine +
                "CLOSE db_cursor " + Environment.NewLine +
                "DEALLOCATE db_cursor "
                ;

            return command;
        }

        internal static string AllDbsBackup(string backup_path, string cut_off_date)
        {
            string command =
                "DECLARE @name VARCHAR(128) " + Environment.NewLine +
                "DECLARE @path VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileName VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileDate VARCHAR(20) " + Environment.NewLine +
                "DECLARE @cutOffDate datetime " + Environment.NewLine +
                Environment.NewLine +
                "SET @path = '" + SqlLiteral(backup_path) + @"\' " + Environment.NewLine +
                Environment.NewLine +
                "SELECT @fileDate = CONVERT(VARCHAR(20),GETDATE(),112) + '_' + REPLACE(CONVERT(VARCHAR(20),GETDATE(),108),':','') " + Environment.NewLine +
                Environment.NewLine +
                "SET @cutOffDate = '" + SqlLiteral(cut_off_date) + "' " + Environment.NewLine +
                "DECLARE db_cursor CURSOR READ_ONLY FOR " + Environment.NewLine +
                Environment.NewLine +
                "SELECT name " + Environment.NewLine +
                "FROM master.sys.databases " + Environment.NewLine +
                "WHERE name NOT IN ('master','model','msdb','tempdb') " + Environment.NewLine +
                "AND state = 0 " + Environment.NewLine +
                "AND is_in_standby = 0 " + Environment.NewLine +
                Environment.NewLine +
                "OPEN db_cursor " + Environment.NewLine +
                "FETCH NEXT FROM db_cursor INTO @name " + Environment.NewLine +
                Environment.NewLine +
                "WHILE @@FETCH_STATUS = 0 " + Environment.NewLine +
                "BEGIN " + Environment.NewLine +
                @"SET @fileName = @path + @name + '_' + @fileDate + '.BAK' " + Environment.NewLine +
                "BACKUP DATABASE @name TO DISK = @fileName " + Environment.NewLine +
                Environment.NewLine +
                "FETCH NEXT FROM db_cursor INTO @name " + Environment.NewLine +
                "END " + Environment.NewLine +
                Environment.NewLine +
                "CLOSE db_cursor " + Environment.NewLine +
                "DEALLOCATE db_cursor " + Environment.NewLine +
                Environment.NewLine +
                "EXEC xp_delete_file 0,  @path, N'bak', @cutOffDate; "
                ;

            return command;
        }

        /// <summary>
        /// Backs up the single database named by db. The name goes into a quoted literal and
        /// reaches BACKUP DATABASE as a variable, so spaces or quotes in it need no brackets. The
        /// file follows the same folder\name_YYYYMMDD_HHMMSS.BAK pattern.
        /// </summary>
        internal static string SingleDbBackup(string db, string backup_path)
        {
            string command =
                "DECLARE @name VARCHAR(128) " + Environment.NewLine +
                "DECLARE @path VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileName VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileDate VARCHAR(20) " + Environment.NewLine +
                Environment.NewLine +
                "PRINT 'Start Timestamp: ' + FORMAT(GETDATE(), 'MM/dd/yyyy') + ' ' + FORMAT(GETDATE(), 'hh:mm:ss tt')" + Environment.NewLine +
                "SET @name = '" + SqlLiteral(db) + "' " + Environment.NewLine +
                Environment.NewLine +
                @"SET @path = '" + SqlLiteral(backup_path) + @"\' " + Environment.NewLine +
                Environment.NewLine +
                "SELECT @fileDate = CONVERT(VARCHAR(20),GETDATE(),112) + '_' + REPLACE(CONVERT(VARCHAR(20),GETDATE(),108),':','') " + Environment.NewLine +
                Environment.NewLine +
                @"SET @fileName = @path + @name + '_' + @fileDate + '.BAK' " + Environment.NewLine +
                "BACKUP DATABASE @name TO DISK = @fileName " + Environment.NewLine;

            return command;
        }

        /// <summary>
        /// A single-database backup plus the same xp_delete_file cleanup. The cut-off is set before
        /// the backup but applied after it, so the new file already exists when older ones are
        /// removed.
        /// </summary>
        internal static string SingleDbBackup(string db, string backup_path, string cut_off_date)
        {
            string command =
                "DECLARE @name VARCHAR(128) " + Environment.NewLine +
                "DECLARE @path VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileName VARCHAR(256) " + Environment.NewLine +
                "DECLARE @fileDate VARCHAR(20) " + Environment.NewLine +
                "DECLARE @cutOffDate datetime " + Environment.NewLine +
                Environment.NewLine +
                "SET @name = '" + SqlLiteral(db) + "' " + Environment.NewLine +
                Environment.NewLine +
                @"SET @path = '" + SqlLiteral(backup_path) + @"\' " + Environment.NewLine +
                Environment.NewLine +
                "SET @cutOffDate = '" + SqlLiteral(cut_off_date) + "' " + Environment.NewLine +
                Environment.NewLine +
                "SELECT @fileDate = CONVERT(VARCHAR(20),GETDATE(),112) + '_' + REPLACE(CONVERT(VARCHAR(20),GETDATE(),108),':','') " + Environment.NewLine +
                Environment.NewLine +
                @"SET @fileName = @path + @name + '_' + @fileDate + '.BAK' " + Environment.NewLine +
                "BACKUP DATABASE @name TO DISK = @fileName " + Environment.NewLine +
                Environment.NewLine +
                "EXEC xp_delete_file 0,  @path, N'bak', @cutOffDate; "
                ;

            return command;
        }

        /// <summary>
        /// Here backup_path is the full path of one backup file, not a folder, and the database
        /// name is a bracketed identifier. WITH REPLACE lets the restore overwrite an existing
        /// database of that name.
        /// </summary>
        internal static string SingleDbRestore(string db, string backup_path, bool close)
        {
            string command = string.Empty;

            // Builds one "kill <id>;" per session whose current database is db and runs them all
            // in a single EXEC. USE [master] comes first, so this connection is not among them.
            // Each id is converted to at most 5 characters, and the whole list is held in 8000
            // characters.
            string close_sql = "USE [master] DECLARE @kill varchar(8000) = ''; SELECT @kill = @kill + 'kill ' + CONVERT(varchar(5), session_id) + ';' FROM sys.dm_exec_sessions WHERE database_id  = db_id('" + SqlLiteral(db) + "') EXEC(@kill); ";

            // The kill script is prepended only when close is true; otherwise the restore fails
            // while other sessions are using the database, since RESTORE needs exclusive access.
            if (close)
            {
                command = close_sql;
            }

            command = command +
                 "RESTORE DATABASE " + SqlIdentifier(db) + " " +
                 "FROM DISK = '" + SqlLiteral(backup_path) + "' " +
                 "WITH REPLACE ";

            return command;
        }
    }


}
