/*
 * Thin banner wrapper that forwards image loading to its ImageLoader and carries the BannerIndex
 * the carousel reads to tell which banner is centered.
 */
using UnityEngine;

public class BannerTexture : MonoBehaviour
{
    [SerializeField]
    protected ImageLoader m_ImageLoader;

    public int m_BannerIndex;

    /// <summary>
    /// Width and height of 0 are passed through unchanged to the loader.
    /// </summary>
    public void LoadBannerImage(string path, int width = 0, int height = 0)
    {
        m_ImageLoader.LoadImage(path, width, height);
    }

    public void AssignBannerImage(Texture2D texture, int width = 0, int height = 0)
    {
        m_ImageLoader.AssignTexture(texture, width, height);
    }

    public int BannerIndex
    {
        get { return m_BannerIndex; }
        set { m_BannerIndex = value; }
    }

    public void OnBannerClicked()
    {
    }

    public ImageLoader GetLoader
    {
        get { return m_ImageLoader; }
    }
}
