// Stand-in for Suprema's UniFinger SDK (not to be had here): the matcher's answers that SupremaWrapper names.
namespace Suprema
{
    public enum UFM_STATUS
    {
        UFM_ERR_OK = 0,
        UFM_ERR_INVALID_PARAM = -1,
        UFM_ERR_EXPIRED_LICENSE = -2,
        UFM_ERR_INVALID_LICENSE = -3,
        UFM_ERR_UNSUPPORTED = -4,
        UFM_ERR_USER_ABORT = -5,
        UFM_ERR_TIME_OUT = -6,
        UFM_ERR_NO_LICENSE = -7,
        UFM_ERR_TEMPLATE_TYPE_MISMATCH = -8
    }
}
