/// <summary>
/// The companion animations: the three loyalty stages, the ending, and the training idle and touch.
/// </summary>
public enum CompanionAnimationName
{
	Lv1_ani,
	Lv2_ani,
	Lv3_ani,
	End_ani,
	Train_Idle,
	Train_Touch
}
