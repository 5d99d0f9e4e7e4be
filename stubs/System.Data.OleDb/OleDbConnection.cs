// Stand-in for the Jet OLE DB provider: the connection opens the SQLite file that the
// connection string's "data source" names; Provider and the Jet password are passed over.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb {
    public class OleDbConnection : IDisposable {
        internal SqliteConnection m_SqliteConnection;

        public string ConnectionString { get; set; }

        public void Open() {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConnectionString;
            // Only "data source" is read. The real OleDbConnection needs Provider.
            m_SqliteConnection = new SqliteConnection("Data Source=" + builder["data source"]);
            m_SqliteConnection.Open();
        }

        public void Close() {
            if (m_SqliteConnection != null) {
                m_SqliteConnection.Dispose();
                m_SqliteConnection = null;
            }
        }

        public void Dispose() {
            Close();
        }
    }
}
