/// <summary>
/// Size of a wheel slot's reward; the number is the server's reward_type.
/// </summary>
public enum WheelReawrdType
{
	Normal = 0,
	Big = 1,
}
