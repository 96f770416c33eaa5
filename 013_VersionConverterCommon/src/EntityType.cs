/*
 * Names the kinds of per-driver entity that contexts save and read as XML.
 */
namespace VersionConverter.Common
{
    public enum EntityType
    {
        DriverList,
        DeviceGroupList,
        OpsGroupList,
        ProfileList,
        PassInfoList,
        DevTypeList,
        DeviceLinkList
    }
}
