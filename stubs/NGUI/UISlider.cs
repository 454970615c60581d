// Stand-in for the NGUI library: UISlider, a progress bar the player drags
public class UISlider : UIProgressBar
{
}
