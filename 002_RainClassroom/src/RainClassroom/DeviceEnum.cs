namespace RainClassroom
{
    public enum DeviceEnum
    {
        AudioInputDevice,
        VideoInputDevice
    }
}
