/// <summary>
/// A page layer that can be held locked (back button blocked, loading shown) while its content loads.
/// </summary>
public abstract class PreloadPageLayer : PageControllerBase
{
	public bool IsLocked { get; private set; }

	public void inLock()
	{
		IsLocked = true;
		MainSceneController.Instance.blockBackButton = true;
		Utility.showLoadingIndicator(false, 0.5f);
	}

	public void OutLock()
	{
		IsLocked = false;
		MainSceneController.Instance.blockBackButton = false;
		Utility.hideHalfLoadingIndicator();
	}
}
