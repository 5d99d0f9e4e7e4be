// Stand-in for the Jet OLE DB provider: a command runs its text as SQLite SQL, which reads
// Jet's [bracketed] names as they are, with its parameters bound by their names. SQLite has no
// stored procedures: each CREATE PROCEDURE is kept in a table of the database file, and a
// StoredProcedure command runs the statement kept under its name.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb {
    public class OleDbCommand : IDisposable {
        static readonly Regex s_CreateProcedure = new Regex(@"^\s*CREATE\s+PROCEDURE\s+(\w+)\b.*?\bAS\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public OleDbConnection Connection { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public string CommandText { get; set; }
        public List<OleDbParameter> Parameters { get; } = new List<OleDbParameter>();

        public OleDbDataReader ExecuteReader() {
            return new OleDbDataReader(CreateSqliteCommand().ExecuteReader());
        }

        public int ExecuteNonQuery() {
            using (SqliteCommand command = CreateSqliteCommand()) {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This stub does nothing here, unlike the real OleDbCommand, which releases its resources.
        /// </summary>
        public void Dispose() {
        }

        private SqliteCommand CreateSqliteCommand() {
            SqliteCommand command = Connection.m_SqliteConnection.CreateCommand();
            command.CommandText = CommandText;
            Match match = s_CreateProcedure.Match(CommandText);
            if (CommandType == CommandType.StoredProcedure) {
                command.CommandText = "SELECT [Statement] FROM [OleDbProcedure] WHERE [Name] = $name";
                command.Parameters.AddWithValue("$name", CommandText);
                command.CommandText = (string)command.ExecuteScalar();
                command.Parameters.Clear();
            } else if (match.Success) {
                command.CommandText = "CREATE TABLE IF NOT EXISTS [OleDbProcedure] ([Name] TEXT PRIMARY KEY, [Statement] TEXT);"
                    + " INSERT OR REPLACE INTO [OleDbProcedure] ([Name], [Statement]) VALUES ($name, $statement)";
                command.Parameters.AddWithValue("$name", match.Groups[1].Value);
                command.Parameters.AddWithValue("$statement", match.Groups[2].Value);
            }
            foreach (OleDbParameter parameter in Parameters) {
                command.Parameters.AddWithValue(parameter.m_strName, parameter.Value);
            }
            return command;
        }
    }
}
