using UnityEngine;

/// <summary>
/// The "now loading" overlay. The half loading blocks touches and shows the loading icon after a
/// delay; a hide takes it away, whatever the number of shows before it (the callers show it more
/// often than they hide it), unless a show comes again before the hide's delay. The full loading
/// covers the whole screen.
/// </summary>
public class FullScreenLoading : MonoBehaviour
{
	public const string ObjectName = "NowLoadingPanel";

	public GameObject halfLoading;
	public GameObject fullLoading;
	public GameObject loadingIcon;

	private int _halfCount;
	private bool _fullShown;

	public void showHalfLoading(float showIconDelay)
	{
		_halfCount++;
		CancelInvoke("HideHalf");
		gameObject.SetActive(true);
		if (halfLoading != null)
		{
			halfLoading.SetActive(true);
		}
		if (loadingIcon != null)
		{
			loadingIcon.SetActive(showIconDelay <= 0f);
			if (showIconDelay > 0f)
			{
				CancelInvoke("ShowIcon");
				Invoke("ShowIcon", showIconDelay);
			}
		}
	}

	private void ShowIcon()
	{
		if (_halfCount > 0 && loadingIcon != null)
		{
			loadingIcon.SetActive(true);
		}
	}

	public void HideIcon()
	{
		CancelInvoke("ShowIcon");
		if (loadingIcon != null)
		{
			loadingIcon.SetActive(false);
		}
	}

	/// <summary>
	/// The overlay goes after delay seconds.
	/// </summary>
	public void hiddenHalfLoading(float delay)
	{
		_halfCount = 0;
		if (gameObject.activeInHierarchy)
		{
			Invoke("HideHalf", delay);
		}
	}

	public void ForceHidenHalfLoading()
	{
		_halfCount = 0;
		HideHalf();
	}

	private void HideHalf()
	{
		if (_halfCount > 0)
		{
			return;
		}
		CancelInvoke("ShowIcon");
		if (halfLoading != null)
		{
			halfLoading.SetActive(false);
		}
		if (loadingIcon != null)
		{
			loadingIcon.SetActive(false);
		}
		if (!_fullShown)
		{
			gameObject.SetActive(false);
		}
	}

	public void showFullLoading()
	{
		_fullShown = true;
		CancelInvoke("HideFull");
		gameObject.SetActive(true);
		if (fullLoading != null)
		{
			fullLoading.SetActive(true);
		}
	}

	public void hiddenFullLoading(float delay)
	{
		if (gameObject.activeInHierarchy)
		{
			Invoke("HideFull", delay);
		}
	}

	private void HideFull()
	{
		_fullShown = false;
		if (fullLoading != null)
		{
			fullLoading.SetActive(false);
		}
		if (_halfCount == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
