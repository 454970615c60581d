/// <summary>
/// Kind of wheel; the number is the server's wheel_type and the name keys its WheelSetting.
/// </summary>
public enum WheelType
{
	Normal = 0,
	Rich = 1,
}
