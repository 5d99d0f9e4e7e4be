// Stand-in for the Jet OLE DB provider: a parameter bound to SQLite by its name; SQLite
// takes the type from the value, so the OleDbType and size are passed over.
namespace System.Data.OleDb {
    public enum OleDbType {
        Integer,
        VarChar,
        BigInt
    }

    public class OleDbParameter {
        internal readonly string m_strName;

        public object Value { get; set; }

        public OleDbParameter(string name, OleDbType dbType, int size = 0) {
            m_strName = name;
        }
    }
}
