// Stand-in for the Jet OLE DB provider: a command runs its text as SQLite SQL, which reads
// Jet's [bracketed] names as they are, with its parameters bound by their names.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb {
    public class OleDbCommand : IDisposable {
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

        public void Dispose() {
        }

        private SqliteCommand CreateSqliteCommand() {
            SqliteCommand command = Connection.m_SqliteConnection.CreateCommand();
            command.CommandText = CommandText;
            foreach (OleDbParameter parameter in Parameters) {
                command.Parameters.AddWithValue(parameter.m_strName, parameter.Value);
            }
            return command;
        }
    }
}
