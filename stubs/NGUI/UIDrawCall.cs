// Stand-in for the NGUI library: UIDrawCall, here only its clipping modes (nothing is drawn)
public class UIDrawCall
{
	public enum Clipping { None, ConstrainButDontClip }
}
