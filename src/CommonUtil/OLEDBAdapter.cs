/*
 * Reads and writes settings in a Jet OLE DB database through one shared OleDbConnection.
 * CreateDBWithFullPath must run first to give that connection its connection string. After that,
 * each of the other public methods opens the connection, runs one SELECT, UPDATE or stored
 * procedure, and closes it again in a finally block. Results come back as RET_TYPE: RET_SUCCESS,
 * RET_EXCEPTION when the command throws, or RET_FAIL when the connection could not be opened.
 * Query results are copied into ref arguments, and errors are logged through the OutputDebugString
 * wrapper.
 */
using System;
using System.Data;
using System.Data.OleDb;

using CommonLib;
using CommonLib.Control;
using CommonLib.Units;

namespace CommonUtil {
	public class OLEDBAdapter {
        /// <summary>
        /// Created once and reused by every method; it is open only between a method's ConnectDB
        /// and DisconnectDB calls.
        /// </summary>
        readonly OleDbConnection m_OleDbConnection;
        public OLEDBAdapter() {
            m_OleDbConnection = new OleDbConnection();
        }

        /// <summary>
        /// Builds the Jet 4.0 connection string from the database password and the given file path,
        /// then stores it on the shared connection. Nothing is opened or checked here, so a bad
        /// path only shows up later as a failed ConnectDB. The result is always RET_SUCCESS.
        /// </summary>
        public RET_TYPE CreateDBWithFullPath(string strDBFullPath) {
            m_OleDbConnection.Dispose();
            string strConn = @"Provider=Microsoft.JET.OLEDB.4.0;" + "Jet OLEDB:Database Password=" + "YOUR_DB_PASSWORD" + ";" + "data source=" + strDBFullPath;
            m_OleDbConnection.ConnectionString = strConn;
            return RET_TYPE.RET_SUCCESS;
        }

		#region Connection
		/// <summary>
		/// A null connection counts as success without opening anything. An Open failure is logged
		/// and reported as RET_EXCEPTION. Callers only test for RET_SUCCESS, so they return
		/// RET_FAIL in that case.
		/// </summary>
		private RET_TYPE ConnectDB(OleDbConnection oleDbConnection) {
            try {
                if (oleDbConnection != null) {
                    oleDbConnection.Open();
                }
            } catch (Exception e) {
                OutputDebugString(DebugLvType.Alert, "ConnectDB", e.Message);
                return RET_TYPE.RET_EXCEPTION;
            }

            return RET_TYPE.RET_SUCCESS;
		}

        /// <summary>
        /// Callers ignore this result, so a Close failure is only logged.
        /// </summary>
        private RET_TYPE DisconnectDB(OleDbConnection oleDbConnection) {
            try {
                if (oleDbConnection != null) {
                    oleDbConnection.Close();
                }
            } catch (Exception e) {
                OutputDebugString(DebugLvType.Alert, "DisconnectDB", e.Message);
                return RET_TYPE.RET_EXCEPTION;
            }

            return RET_TYPE.RET_SUCCESS;
		}
		#endregion

        // System 관련
        /// <summary>
        /// NVR 로컬스토리지의 WindowsLogon 테이블 정보를 조회한다.
        /// </summary>
        /// <param name="strUserName">windows logon 계정</param>
        /// <param name="strPassword">windows logon 계정 패스워드</param>
        /// <returns>결과값</returns>
        /// 만약 로컬 스토리지 네트웍 정보를 수정한 경우, Client가 Windows Logon Account를 모르니( Database로 정보를 읽어 들이기 전이므로), Windows Logon Account에 대한
        /// (1)Stored Procedure호출은 하지 않는다.(2)table Query를 통해 Database 접근
        public RET_TYPE SelectWindowsLogonInfo(ref string strUserName, ref string strPassword) {
            // Remains RET_FAIL only when the connection cannot be opened; the try block below
            // replaces it in every other case.
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    // Columns are read by position, so the select list order, ID then PWD, must
                    // match the GetString indexes below.
                    oleDbCommand.CommandText = String.Format(@"SELECT [ID], [PWD] FROM [WindowsLogon] WHERE [StorageUID] = {0}", DEF_NETWORK.LOCAL_STORAGE_UID);

                    OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                    // With several matching rows the last one wins. With none, the ref arguments
                    // keep their values and the result is still RET_SUCCESS. A NULL column makes
                    // GetString throw, which gives RET_EXCEPTION.
                    while (oleDbDataReader.Read()) {
                        int i = 0;
                        strUserName = oleDbDataReader.GetString(i++);
                        strPassword = oleDbDataReader.GetString(i++);
                    }
                    oleDbDataReader.Close();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e0) {
                    OutputDebugString(DebugLvType.Alert, "SelectWindowsLogonInfo", e0.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    if (oleDbCommand != null) {
                        oleDbCommand.Dispose();
                    }

                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }

        /// <summary>
        /// NVR DB를 통해 Master서버와 login을 위한 계정 정보를 조회한다.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public RET_TYPE SelectDefaultAdminUser(ref User user) {
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    // SELECT * depends on the table's column order being UID, Type, Password,
                    // Phone, Email, FuncPermission, as the reads below assume; inserting or
                    // reordering columns would shift every field.
                    oleDbCommand.CommandText = String.Format(@"SELECT * FROM [User] WHERE UID = {0}", DEF_NETWORK.DEFAULT_ADMIN_UID);

                    OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                    while (oleDbDataReader.Read()) {
                        int i = 0;
                        user.m_nUID = (uint)oleDbDataReader.GetInt32(i++);		// UID			INTEGER
                        user.m_nType = (UNIT_TYPE)oleDbDataReader.GetInt32(i++);		// Type			INTEGER
                        user.m_strPassword = oleDbDataReader.GetString(i++);   // Password		VARCHAR(128)
                        user.m_strPhone = oleDbDataReader.GetString(i++);		// Phone		VARCHAR(32)
                        user.m_strEmail = oleDbDataReader.GetString(i++);		// Email		VARCHAR(64)
                        user.m_nFuncPermission = (USER_CAP)oleDbDataReader.GetInt32(i++);		// FuncPermission	BIGINT
                    }
                    oleDbDataReader.Close();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e0) {
                    OutputDebugString(DebugLvType.Alert, "SelectDefaultAdminUser", e0.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    if (oleDbCommand != null) {
                        oleDbCommand.Dispose();
                    }

                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }

        public RET_TYPE SelectMasterNetworkInfo(ref NetworkInfo NetInfo) {
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    // The master server row is looked up by the local storage UID minus one, and
                    // only its ControlPort is copied.
                    oleDbCommand.CommandText = String.Format(@"SELECT [ControlPort] FROM [MasterServer] WHERE UID = {0}", (DEF_NETWORK.LOCAL_STORAGE_UID - 1));

                    OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                    while (oleDbDataReader.Read()) {
                        int i = 0;
                        NetInfo.m_nMasterControlPort = oleDbDataReader.GetInt32(i++);
                    }
                    oleDbDataReader.Close();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e0) {
                    OutputDebugString(DebugLvType.Alert, "SelectMasterNetworkInfo", e0.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    if (oleDbCommand != null) {
                        oleDbCommand.Dispose();
                    }

                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }
        public RET_TYPE SelectStorageNetworkInfo(ref NetworkInfo NetInfo) {
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    // Column order here, RemotePort, ControlPort, MediaPort, fixes the read
                    // indexes 0, 1 and 2 below.
                    oleDbCommand.CommandText = String.Format(@"SELECT [RemotePort], [ControlPort], [MediaPort] FROM [StorageServer] WHERE UID = {0}", DEF_NETWORK.LOCAL_STORAGE_UID);

                    OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                    while (oleDbDataReader.Read()) {
                        int i = 0;
                        NetInfo.m_nStorageRemotePort = oleDbDataReader.GetInt32(i++);
                        NetInfo.m_nStorageControlPort = oleDbDataReader.GetInt32(i++);
                        NetInfo.m_nStorageMediaPort = oleDbDataReader.GetInt32(i++);

                        // The reserved port is derived rather than read: the remote port plus one,
                        // so 5000 gives 5001. It is set only when a row is found.
                        NetInfo.m_nReservedPort = NetInfo.m_nStorageRemotePort + 1;
                    }
                    oleDbDataReader.Close();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e0) {
                    OutputDebugString(DebugLvType.Alert, "SelectStorageNetworkInfo", e0.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    if (oleDbCommand != null) {
                        oleDbCommand.Dispose();
                    }

                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }

		#region Users
        /// <summary>
        /// Passes UID, password, phone, e-mail and permissions to the spUpdateUser procedure.
        /// </summary>
        public RET_TYPE UpdateUser(User user) {
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    oleDbCommand.CommandType = CommandType.StoredProcedure;
                    oleDbCommand.CommandText = "spUpdateUser";

                    // OLE DB binds procedure parameters by position rather than by name, so the
                    // order of the Add calls must match the procedure's parameter list.
                    OleDbParameter oleDbParameterUID = new OleDbParameter("@UID", OleDbType.Integer);		// UID		INTEGER	
                    oleDbParameterUID.Value = (int)user.m_nUID;
                    oleDbCommand.Parameters.Add(oleDbParameterUID);

                    OleDbParameter oleDbParameterPassword = new OleDbParameter("@Password", OleDbType.VarChar, 128);	// Password		VARCHAR(128)	
                    oleDbParameterPassword.Value = user.m_strPassword;
                    oleDbCommand.Parameters.Add(oleDbParameterPassword);

                    OleDbParameter oleDbParameterPhone = new OleDbParameter("@Phone", OleDbType.VarChar, 32);		// Phone		VARCHAR(32)	
                    oleDbParameterPhone.Value = user.m_strPhone;
                    oleDbCommand.Parameters.Add(oleDbParameterPhone);

                    OleDbParameter oleDbParameterEmail = new OleDbParameter("@Email", OleDbType.VarChar, 64);		// Email		VARCHAR(64)	
                    oleDbParameterEmail.Value = user.m_strEmail;
                    oleDbCommand.Parameters.Add(oleDbParameterEmail);

                    OleDbParameter oleDbParameterFuncPermission = new OleDbParameter("@FuncPermission", OleDbType.BigInt);		// FuncPermission	BIGINT
                    oleDbParameterFuncPermission.Value = user.m_nFuncPermission;
                    oleDbCommand.Parameters.Add(oleDbParameterFuncPermission);

                    // The affected row count is ignored, so success only means the procedure ran
                    // without throwing.
                    oleDbCommand.ExecuteNonQuery();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e) {
                    OutputDebugString(DebugLvType.Alert, "UpdateUser", e.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }
		#endregion

		#region Network
        /// <summary>
        /// Stores the local storage's Windows logon account through spUpdateWindowsLogonToWL. The
        /// Info log lines trace the user name, the connect step, the execute step and the result;
        /// the password is not passed to them.
        /// </summary>
        public RET_TYPE UpdateWindowsLogonInfo(string strUserName, string strPassword) {
            NVRUtil.OutputDebugString(DebugLvType.Info, this, string.Format("UpdateWindowsLogonInfo ID[{0}]", strUserName));

            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                NVRUtil.OutputDebugString(DebugLvType.Info, this, "UpdateWindowsLogonInfo after ConnectDB");

                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;
                    oleDbCommand.CommandType = CommandType.StoredProcedure;
                    oleDbCommand.CommandText = "spUpdateWindowsLogonToWL";

                    // Bound by position like every OLE DB parameter, so StorageUID, ID and PWD
                    // must stay in this order.
                    OleDbParameter oleDbParameterStorageUID = new OleDbParameter("@StorageUID", OleDbType.Integer);	// StorageUID	INTEGER	(pk)	
                    oleDbParameterStorageUID.Value = (int)DEF_NETWORK.LOCAL_STORAGE_UID;
                    oleDbCommand.Parameters.Add(oleDbParameterStorageUID);

                    OleDbParameter oleDbParameterID = new OleDbParameter("@ID", OleDbType.VarChar, 32);    // ID		VARCHAR(32)	
                    oleDbParameterID.Value = strUserName;
                    oleDbCommand.Parameters.Add(oleDbParameterID);

                    OleDbParameter oleDbParameterPWD = new OleDbParameter("@PWD", OleDbType.VarChar, 32);    // PWD		VARCHAR(32)	
                    oleDbParameterPWD.Value = strPassword;
                    oleDbCommand.Parameters.Add(oleDbParameterPWD);

                    oleDbCommand.ExecuteNonQuery();
                    NVRUtil.OutputDebugString(DebugLvType.Info, this, "UpdateWindowsLogonInfo after ExecuteNonQuery");

                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e) {
                    OutputDebugString(DebugLvType.Alert, "UpdateWindowsLogonInfo", e.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    DisconnectDB(m_OleDbConnection);
                }
            }
            NVRUtil.OutputDebugString(DebugLvType.Info, this, string.Format("UpdateWindowsLogonInfo return [{0}]", ret));

            return ret;
        }
        /// <summary>
        /// Writes the three ports of the local storage row. m_nReservedPort is not written, since
        /// SelectStorageNetworkInfo derives it from the remote port on read.
        /// </summary>
        public RET_TYPE UpdateStorageNetworkInfo(NetworkInfo NetInfo) {
            RET_TYPE ret = RET_TYPE.RET_FAIL;
            if (ConnectDB(m_OleDbConnection) == RET_TYPE.RET_SUCCESS) {
                OleDbCommand oleDbCommand = new OleDbCommand();
                try {
                    oleDbCommand.Connection = m_OleDbConnection;

                    // The port values are formatted straight into the SQL text, in the same column
                    // order that SelectStorageNetworkInfo reads back.
                    string strQry
                        = string.Format(@"UPDATE [StorageServer] SET [RemotePort] = {0}, [ControlPort] = {1}, [MediaPort] = {2} WHERE [UID] = {3}",
                                        NetInfo.m_nStorageRemotePort, NetInfo.m_nStorageControlPort, NetInfo.m_nStorageMediaPort, DEF_NETWORK.LOCAL_STORAGE_UID);

                    oleDbCommand.CommandText = strQry;
                    oleDbCommand.ExecuteNonQuery();
                    ret = RET_TYPE.RET_SUCCESS;
                } catch (Exception e0) {
                    OutputDebugString(DebugLvType.Alert, "UpdateStorageNetworkInfo", e0.Message);
                    ret = RET_TYPE.RET_EXCEPTION;
                } finally {
                    DisconnectDB(m_OleDbConnection);
                }
            }

            return ret;
        }
		#endregion

        /// <summary>
        /// Prefixes the message with "SystemControl::" and the method name, and passes this
        /// instance to NVRUtil as the source. For example, ("ConnectDB", "x") gives
        /// "SystemControl::ConnectDB [x] ###" followed by a newline.
        /// </summary>
        protected void OutputDebugString(int level, string strMethod, string strMsg) {
            String strOut = string.Format("SystemControl::{0} [{1}] ###\n", strMethod, strMsg);
            NVRUtil.OutputDebugString(level, this, strOut);
        }
	}
}
