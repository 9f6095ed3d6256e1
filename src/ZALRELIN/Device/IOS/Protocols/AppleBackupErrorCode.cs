/*
 * Gives names to integer backup error codes; Unknown is zero, and every other member holds a
 * negative value.
 */
namespace ZALRELIN.Device.IOS.Protocols
{
    enum AppleBackupErrorCode
    {
        Unknown = 0,
        OnlyALockdownDeviceIdentifierIsSupported = -0x02,
        ErrorAttachingTodevice = -0x13,
        UUIDInvalid = -0x14,
        PasswordError = -0x1f,
        NoBackupExists = -0x20,
        DeviceIsLocked = -0x23,
        DiskIsFull = -0x24,
        FindMyiPhone = -0x25
    }
}
