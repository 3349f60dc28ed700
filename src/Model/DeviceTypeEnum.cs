namespace FaceTimeTraceWinService.Model
{
    /// <summary>
    /// Values of Device.DeviceType. Int constants, since the int column is compared with them
    /// inside a LINQ query.
    /// </summary>
    public static class DeviceTypeEnum
    {
        public const int Face = 1;
    }
}
