// Stand-in for the Jet OLE DB provider: reads the rows of a SQLite query.
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb {
    public class OleDbDataReader {
        readonly SqliteDataReader m_SqliteDataReader;

        internal OleDbDataReader(SqliteDataReader sqliteDataReader) {
            m_SqliteDataReader = sqliteDataReader;
        }

        public bool Read() {
            return m_SqliteDataReader.Read();
        }

        public string GetString(int ordinal) {
            return m_SqliteDataReader.GetString(ordinal);
        }

        public int GetInt32(int ordinal) {
            return m_SqliteDataReader.GetInt32(ordinal);
        }

        public void Close() {
            m_SqliteDataReader.Dispose();
        }
    }
}
