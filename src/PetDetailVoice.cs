/*
 * Collects the pet's voice files that exist on disk and plays them in turn, one on each Play call.
 * Load must run first, because it rebuilds the list and shows the button only when at least one
 * file is found.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

public class PetDetailVoice : UnityEngine.MonoBehaviour
{
    public UISprite button;
    public int index;
    public List<string> voices = new List<string>();

    // 開啟時需要讀取
    public virtual void Load(string petID)
    {
        voices.Clear();
        voices.AddUnqiue(GetVoices(petID).ToList());
        button.gameObject.SetActive(voices.Count > 0);
    }
    
    // 取得語音路徑
    protected virtual IEnumerable<string> GetVoices(string petID)
    {
        // Candidate paths come from GetPaths, and only those present on disk are yielded.
        foreach (var file in GetPaths(petID).Where(file => File.Exists(file)))
        {
            yield return file;
        }
    }

    // 取得語音路徑
    protected virtual IEnumerable<string> GetPaths(string petID)
    {
        yield return SoundManger.Instance.PetSummonVoicePath(petID);
        yield return SoundManger.Instance.PetSkillVoicePath(petID);
    }

    public virtual void Play()
    {
        if (voices.Count > 0)
        {
            // The modulo keeps the index in range after a reload shrinks the list; with two
            // voices, calls play 0, 1, 0 and so on.
            index %= voices.Count;
            SoundManger.Instance.PlayVoice(voices[index], true);
            index += 1;
        }
    }
}
