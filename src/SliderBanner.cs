using UnityEngine;

/// <summary>
/// One banner of a SliderModule. Banners repeat the set of images, so bannerIndex counts every
/// copy and the image is bannerIndex modulo totalCount. A click reports bannerIndex; the "new"
/// mark follows HadNewNotification for the image.
/// </summary>
public class SliderBanner : MonoBehaviour
{
	public delegate void OnClickSliderBannerDelegate(int bannerIndex);
	public delegate bool HadNewNotificationDelegate(int index);

	public ImageFromFile loader;
	public GameObject notification;
	public int totalCount;
	public int bannerIndex;

	public OnClickSliderBannerDelegate OnClickSliderBanner;
	public HadNewNotificationDelegate HadNewNotification;

	public void UpdateNotification()
	{
		if (notification != null)
		{
			notification.SetActive(HadNewNotification != null && totalCount > 0 && HadNewNotification(bannerIndex % totalCount));
		}
	}

	/// <summary>
	/// Wired to the banner's button.
	/// </summary>
	public void OnClick()
	{
		if (OnClickSliderBanner != null)
		{
			OnClickSliderBanner(bannerIndex);
		}
	}
}
