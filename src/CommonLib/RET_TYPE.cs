/*
 * Result codes for adapter calls: success, failure or exception.
 */
namespace CommonLib {
    public enum RET_TYPE {
        RET_SUCCESS,
        RET_FAIL,
        RET_EXCEPTION
    }
}
