/// <summary>
/// A page layer that can be held locked (back button blocked, loading shown) while its content loads.
/// </summary>
public abstract class PreloadPageLayer : PageControllerBase
{
	public void inLock()
	{
		MainSceneController.Instance.blockBackButton = true;
		Utility.showLoadingIndicator(false, 0.5f);
	}

	public void OutLock()
	{
		MainSceneController.Instance.blockBackButton = false;
		Utility.hideHalfLoadingIndicator();
	}
}
