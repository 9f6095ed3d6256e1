using System.Data.SQLite;


namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// 收到相片通知
    /// </summary>
    /// <param name="size">相片大小</param>
    /// <param name="photo">相片信息</param>
    internal delegate void CameraImagerChangedHandler(long size, PhotoRecord photo);
    /// <summary>
    /// Unlike CameraImagerChangedHandler, this gives no size, only the record.
    /// </summary>
    internal delegate void ScanAllCameraImagerChangedHandler(PhotoRecord photo);
}
