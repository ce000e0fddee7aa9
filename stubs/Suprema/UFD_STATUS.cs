// Stand-in for Suprema's UniFinger SDK (not to be had here): the database's answers that SupremaWrapper names.
namespace Suprema
{
    public enum UFD_STATUS
    {
        UFD_ERR_OK = 0,
        UFD_ERR_INVALID_PARAM = -1,
        UFD_ERR_EXPIRED_LICENSE = -2,
        UFD_ERR_INVALID_LICENSE = -3,
        UFD_ERR_UNSUPPORTED = -4,
        UFD_ERR_NO_LICENSE = -5,
        UFD_ERR_DUPLICATED_FINGER = -6
    }
}
