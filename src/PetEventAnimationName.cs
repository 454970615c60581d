/// <summary>
/// The pet event animations, named "lv{pose}_{status}" as EventMainPage builds them, and the ending.
/// </summary>
public enum PetEventAnimationName
{
	lv1_idle,
	lv1_touch,
	lv1_finish,
	lv2_idle,
	lv2_touch,
	lv2_finish,
	lv3_idle,
	lv3_touch,
	lv3_finish,
	lv4_idle,
	lv4_touch,
	lv4_finish,
	lv5_idle,
	lv5_touch,
	lv5_finish,
	end
}
