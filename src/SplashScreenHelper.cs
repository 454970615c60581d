/*
 * Plays the optional video, waits, then loads scene index 1 asynchronously; Show and Hide are
 * coroutines that fade logoDisplay's alpha in or out over a given duration.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class SplashScreenHelper : MonoBehaviour {

    public Texture[] textures;

    public UITexture logoDisplay;

    public UITexture background;

    public VideoPlayer player;
  
    public float durationSetting = 2.0f;

    public IEnumerator Start()
    {
        if (null != player)
        {
            player.Play();

            // With a player assigned the total wait before loading is 5 seconds (2 plus 3);
            // without one it is 3.
            yield return new WaitForSeconds(2);
        }
        
        yield return new WaitForSeconds(3);

        SceneManager.LoadSceneAsync(1);

        yield return null;
    }

    public IEnumerator Show (Texture texture, float duration)
    {
        var timer = Time.time;

        logoDisplay.alpha = 0;

        logoDisplay.mainTexture = texture;

        while ((Time.time - timer) < duration)
        {
            var m = (Time.time - timer);

            // Alpha rises linearly from 0 toward 1; with duration 2 it is 0.5 one second in. The
            // loop exits before setting exactly 1, so the last frame's value remains.
            logoDisplay.alpha = Mathf.Clamp(m / duration, 0, 1);

            yield return null;
        }

        yield return null;
    }

    public IEnumerator Hide (Texture texture, float duration)
    {
        var timer = Time.time;

        logoDisplay.mainTexture = texture;

        while ((Time.time - timer) < duration)
        {
            var m = (Time.time - timer);
                
            logoDisplay.alpha = Mathf.Clamp(1 - (m / duration), 0, 1);

            yield return null;
        }

        yield return null;
            
    }
}
