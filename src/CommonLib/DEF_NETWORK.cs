namespace CommonLib {
    public static class DEF_NETWORK {
        // the master server's UID is LOCAL_STORAGE_UID - 1
        public const uint LOCAL_STORAGE_UID = 2;
        /// <summary>
        /// The tests expect SelectDefaultAdminUser to return this UID.
        /// </summary>
        public const uint DEFAULT_ADMIN_UID = 1;
    }
}
