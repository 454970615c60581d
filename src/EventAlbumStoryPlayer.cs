/*
 * Types a CG's conversation lines into a label one character at a time, cycling through the lines.
 * LoadPetCgConversation must run first, to find the PetCgInfo for the CG id and reset the line
 * index. Play starts the coroutine. OnPress sets a flag that either completes the current line at
 * once or ends its hold. Stop halts everything and clears the label.
 */
using GameEngine_Pet;
using System.Collections;
using UnityEngine;

public class EventAlbumStoryPlayer : MonoBehaviour
{
    public UILabel m_conversationLabel;

    private PetCgInfo m_cgInfo;
    private int m_currentConversation;

    private Coroutine m_co;
    private bool interrupt;

    public void LoadPetCgConversation(string petId, string cgId)
    {
        PetConfigData petConfigData = PetConfigManager.instance.GetPetConfigData(petId);
        // Scans every setting list. break leaves only the inner loop, so a match in a later list
        // replaces an earlier one.
        for (int i = 0; i < petConfigData.cgSettingList.Count; i++)
        {
            for (int j = 0; j < petConfigData.cgSettingList[i].cgInfoList.Count; j++)
            {
                if (petConfigData.cgSettingList[i].cgInfoList[j].cg_id.Equals(cgId))
                {
                    m_cgInfo = petConfigData.cgSettingList[i].cgInfoList[j];
                    break;
                }
            }
        }

        // Starts at -1 so the first GetNextConversation returns index 0.
        m_currentConversation = -1;
        interrupt = false;
    }

    public void Play()
    {
        m_co = StartCoroutine(PlayConversation());
        interrupt = false;
    }

    public void Stop()
    {
        m_currentConversation = -1;
        StopAllCoroutines();
        m_conversationLabel.text = string.Empty;
    }

    public int GetNumConversation()
    {
        return m_cgInfo != null ? m_cgInfo.conversationArray.Length : 0;
    }

    public void OnPress()
    {
        interrupt = true;
    }

    /// <summary>
    /// Wraps around: with 3 lines, the index runs 0, 1, 2, 0.
    /// </summary>
    private int GetNextConversation()
    {
        m_currentConversation++;

        return m_currentConversation % GetNumConversation();
    }

    private string GetConversation(int index)
    {
        if (index < m_cgInfo.conversationArray.Length)
        {
            return m_cgInfo.conversationArray[index];
        }

        return string.Empty;
    }
    /// <summary>
    /// Each pass types one line with a 0.055 s pause per character, holds it for up to 5 s, then
    /// recurses into the next line, so the text cycles until Stop. A press while typing shows the
    /// whole line and starts the hold; a press during the hold ends it early.
    /// </summary>
    IEnumerator PlayConversation()
    {
        if (m_cgInfo != null)
        {
            string conversation = GetConversation(GetNextConversation());

            // 處理換行符號
            conversation = conversation.ReplaceNewLine();

            m_conversationLabel.text = string.Empty;
            string text = conversation;
            char currWord;

            for (int i = 0; i < text.Length; i++)
            {
                currWord = text[i];

                m_conversationLabel.text += currWord;

                if (interrupt)
                {
                    m_conversationLabel.text = conversation;
                    interrupt = false;
                    yield return new WaitForSeconds(0.055f);
                    break;
                }
                // 字跟字間的停頓時間
                yield return new WaitForSeconds(0.055f);
            }

            var displayDelay = 5.0f;

            while (displayDelay >= 0)
            {
                if (interrupt)
                {
                    interrupt = false;
                    break;
                }
                displayDelay -= Time.deltaTime;
                yield return null;
            }

            yield return PlayConversation();
        }
    }
}
