using UnityEngine;

/// <summary>
/// Plays an episode's conversation on its page; Stop ends the lines and the voice at once.
/// </summary>
public class EpisodeDialogPlayer : MonoBehaviour
{
	public GameObject dialogBox;
	public AudioSource voice;

	public void Stop()
	{
		StopAllCoroutines();
		if (voice != null)
			voice.Stop();
		if (dialogBox != null)
			dialogBox.SetActive(false);
	}
}
