using UnityEngine;

/// <summary>
/// The progress display the asset download updates while it unpacks: the number of unpacked groups,
/// and a label and bar when asked.
/// </summary>
public class DownloadDisplay : MonoBehaviour
{
	public UILabel label;
	public UIProgressBar progress;
	public int unzip;
}
