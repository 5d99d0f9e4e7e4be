/*
 * A user record as stored in the database, with its type and permission held as enums.
 */
namespace CommonLib.Units {
    public enum UNIT_TYPE {
    }

    // FuncPermission is a BIGINT in the database
    public enum USER_CAP : long {
    }

    public class User {
        public uint m_nUID;
        public UNIT_TYPE m_nType;
        public string m_strPassword;
        public string m_strPhone;
        public string m_strEmail;
        public USER_CAP m_nFuncPermission;
    }
}
