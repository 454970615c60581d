/// <summary>
/// Adds a pet detail page reference to the base middle-section UI.
/// </summary>
public class PetDetailMiddleUI : DetailMiddleUI
{
	public PetDetailPage_v2 detail;
}
