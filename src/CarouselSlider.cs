/*
 * Drives a paged, wrapping banner carousel with optional pet addons, menu dots and arrows.
 * SetSliderContent resets state and copies up to ten banners, then UpdateSlider starts load_image
 * and rebuilds dots and arrows. load_image reuses a pool of BannerTexture objects, fills each from
 * a shared texture cache or its link, and creates addons. Image and addon loads report back
 * through callbacks that mark them ready, and once every addon is ready the last requested
 * ActivateAddons state is applied. The scroll view's centering callback OnCenterUpdate keeps the
 * current index, dots and arrows in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CarouselSlider : MonoBehaviour
{
    /// <summary>
    /// Maximum number of banners taken from a content list.
    /// </summary>
    private const int UPDATE_FRAME = 1000;
    public const int MAX_BANNER_SIZE = 10;
    private const int DEFAULT_WIDTH = 640;
    private const int DEFAULT_HEIGHT = 473;

    [SerializeField]
    protected UIScrollView m_ScrollView;
    [SerializeField]
    protected UIWrapContent m_Wrapper;
    [SerializeField]
    protected MenuDot m_MenuDotsPref;
    [SerializeField]
    protected UIGrid m_DotGrid;

    [SerializeField]
    protected bool m_AutoPlay = false;

    [SerializeField]
    protected BannerTexture m_TexturePref;
    [SerializeField]
    protected ArrowController m_ArrowController;

    private List<MenuDot> m_MenuList;
    List<BannerData> m_BannerDataList;

    /// <summary>
    /// Marks whether each banner's loader has finished its image.
    /// </summary>
    Dictionary<ImageLoader, bool> m_ImageReady;
    /// <summary>
    /// Maps each banner's loader to the addon created for it, so the addons can be destroyed or
    /// toggled later.
    /// </summary>
    Dictionary<ImageLoader, GameObject> m_AddonBuffer;
    /// <summary>
    /// Ready flag per addon; an addon is only shown once its flag is true.
    /// </summary>
    Dictionary<GameObject, bool> m_AddonReady;

    private int m_CurrentIndex;

    /// <summary>
    /// Pool of banner objects reused across content updates, growing but never shrinking.
    /// </summary>
    List<BannerTexture> _banners = new List<BannerTexture>();
	/// <summary>
	/// Textures cached by banner link so the same image is not loaded twice; they are released only
	/// by ClearTextureBuffer.
	/// </summary>
	Dictionary<string, Texture2D> _bannerTextureDict = new Dictionary<string, Texture2D>();

    private int _currentUpdateFrame;
    private int _textureWidth = DEFAULT_WIDTH;
    private int _textureHeight = DEFAULT_HEIGHT;
    /// <summary>
    /// Last requested addon visibility, reapplied when loads finish.
    /// </summary>
    private bool _activeAddons;

    private GameObject LoadAddonObject(BannerData.EAddon type, object data, Transform parentTran)
    {
        GameObject go = null;
        switch (type)
        {
            case BannerData.EAddon.PetAnimation:
                go = Instantiate(Resources.Load("Prefabs/Common/AnimationContainer")) as GameObject;
                // The ready flag is registered as false before loading starts, so isAllAddonReady
                // waits for this addon until its callback fires.
                m_AddonReady[go] = false;
                go.GetComponent<PetAnimationBox>().OnLoadedCallback = OnAddonLoadedCallback;
                go.GetComponent<PetAnimationBox>().LoadAnimation((string)data, false);
                break;
        }

		if (go != null)
		{
			go.transform.parent = parentTran;
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = new Vector3(-150f, -150f);
		}

        return go;
    }

    private void ChangePage(bool left = true)
    {
        // Scrolls toward the next page when left is false and the opposite way when it is true; it
        // is assigned to the arrow controller's click delegate in Start.
        m_ScrollView.ScrollToNext(!left);
    }

    private void ChangePageLeft()
    {
        // Called every 15 seconds by InvokeRepeating while autoplay is on.
        m_ScrollView.ScrollToNext(true);
    }

    void Start()
    {
        // Centering on a child reports it to OnCenterUpdate, which tracks the current banner.
        m_Wrapper.GetComponent<UICenterOnChild>().onCenter = OnCenterUpdate;

        if (m_ArrowController != null)
        {
            m_ArrowController.OnArrowClickedDelegate = ChangePage;
        }
    }

    private void ImageLoadedCallback(ImageLoader loader)
    {
        m_ImageReady[loader] = true;

        // Only addon flags are checked, so images finishing alone can trigger activation once all
        // addons are ready.
        if (isAllAddonReady())
        {
            ActivateAddons(_activeAddons);
        }
    }

    private void OnAddonLoadedCallback(GameObject go)
    {
        m_AddonReady[go] = true;

        if (isAllAddonReady())
        {
            ActivateAddons(_activeAddons);
        }
    }

    private bool isAllAddonReady()
    {
        // With no addons the loop is empty and the result is true.
        foreach (var pair in m_AddonReady)
        {
            if (pair.Value == false)
                return false;
        }

        return true;
    }

    IEnumerator load_image()
    {
        // Grows the pool so there is one banner per data item, e.g. 3 pooled and 5 items creates 2
        // more.
        if (m_BannerDataList.Count > _banners.Count)
        {
            for (int i = _banners.Count; i < m_BannerDataList.Count; i++)
            {
                BannerTexture bannerTexture = Instantiate(m_TexturePref);
                _banners.Add(bannerTexture);
            }
        }

        // Surplus pooled banners are hidden and moved out of the wrapper so the wrap layout only
        // sees active ones.
        if (m_BannerDataList.Count < _banners.Count)
        {
            for (int i = 0; i < _banners.Count; i++)
            {
                _banners[i].gameObject.SetActive(i < m_BannerDataList.Count);
                if (i < m_BannerDataList.Count)
                {
                    _banners[i].transform.parent = m_Wrapper.transform;
                }
                else
                {
                    _banners[i].transform.parent = transform;
                }
            }
        }

        for (int i = 0; i < m_BannerDataList.Count; i++)
        {
            BannerData onBannerData = m_BannerDataList[i];
            BannerTexture onBanner = _banners[i];
            onBanner.gameObject.SetActive(true);

            onBanner.BannerIndex = i;
            onBanner.gameObject.name = i.ToString();

            m_ImageReady[onBanner.GetLoader] = false;
			// A cached texture is assigned directly and marked ready at once; otherwise the link
			// is loaded.
			if(_bannerTextureDict.ContainsKey(onBannerData.BannerLink))
			{
				onBanner.AssignBannerImage(_bannerTextureDict[onBannerData.BannerLink], _textureWidth, _textureHeight);
                m_ImageReady[onBanner.GetLoader] = true;
			}else{
				onBanner.LoadBannerImage(onBannerData.BannerLink, _textureWidth, _textureHeight);
				// If the loader already holds a texture, it is cached and the loader is told not
				// to destroy it, so it outlives that banner.
				if(onBanner.GetLoader.textureBuffer != null) {
					_bannerTextureDict[onBannerData.BannerLink] = onBanner.GetLoader.textureBuffer;
					onBanner.GetLoader.removeTextureInDestory = false;
				}   
			}

            onBanner.transform.parent = m_Wrapper.transform;
            onBanner.transform.localScale = Vector3.one;
            onBanner.GetLoader.OnImageLoadedCallback = ImageLoadedCallback;

            if (onBannerData.AddonType != BannerData.EAddon.None)
                m_AddonBuffer[onBanner.GetLoader] = LoadAddonObject(onBannerData.AddonType, onBannerData.Data, onBanner.transform);
        }
        // Sorting relies on the numeric names set above, then the view is reset and recentered
        // after a short wait so layout settles first.
        m_Wrapper.SortAlphabetically();
        m_ScrollView.ResetPosition();
        yield return new WaitForSeconds(0.01f);
        m_Wrapper.GetComponent<UICenterOnChild>().Recenter();
    }

    public void SetSliderContent(List<BannerData> linkList)
    {
        // A null list leaves the slider untouched.
        if (linkList != null)
        {
            // Stopping coroutines first keeps a running load_image from using the lists that are
            // replaced below.
            this.StopAllCoroutines();
            m_BannerDataList = new List<BannerData>();
            m_ImageReady = new Dictionary<ImageLoader, bool>();
            // Old addons are destroyed before the addon buffer is replaced; swapping these steps
            // would leave them alive.
            DestoryBanner();
            m_AddonBuffer = new Dictionary<ImageLoader, GameObject>();
            m_AddonReady = new Dictionary<GameObject, bool>();
            m_DotGrid.RemoveAllChild();
            m_ScrollView.ResetPosition();
            _currentUpdateFrame = 0;

            // Takes at most MAX_BANNER_SIZE items, e.g. 13 links keep only the first 10.
            for (int i = 0; i < MAX_BANNER_SIZE; i++)
            {
                if (linkList.Count > i)
                {
                    m_BannerDataList.Add(linkList[i]);
                }
            }

            UpdateSlider();
            // Any earlier autoplay timer is cancelled, and a new one starts only when there are at
            // least two banners.
            CancelInvoke();
            if (m_AutoPlay && m_BannerDataList != null && m_BannerDataList.Count > 1)
            {
                InvokeRepeating("ChangePageLeft", 15.0f, 15.0f);
            }
        }
    }
    
    /// <summary>
    /// This funcion will destroy the loaded banner , card addons from the memory.
    /// </summary>
    public void DestoryBanner() 
    {
        if (m_AddonBuffer != null)
        {
            foreach (var pair in m_AddonBuffer)
            {
                Destroy(pair.Value);
            }
            m_AddonBuffer.Clear();
        }
    }

	public void ClearTextureBuffer()
	{
		// Iterates a copy of the values so the dictionary is not enumerated while its textures are
		// destroyed.
		foreach(Texture2D texture in _bannerTextureDict.Values.ToArray())
		{
			Destroy(texture);
		}
		_bannerTextureDict.Clear();
	}

   /// <summary>
   /// Requires m_BannerDataList to be set, as SetSliderContent does before calling it.
   /// </summary>
   public void UpdateSlider()
    {
        StartCoroutine(load_image());
        m_MenuList = new List<MenuDot>();
        for (int i = 0; i < m_BannerDataList.Count; i++)
        {
            MenuDot onDot = Instantiate(m_MenuDotsPref);
            onDot.DotIndex = i;
            // This uses the previous index; UpdateMenuDot below overrides it after the index is
            // reset.
            onDot.BtnState = (m_CurrentIndex == i);
            onDot.transform.parent = m_DotGrid.transform;
            onDot.transform.localScale = Vector3.one;
            m_MenuList.Add(onDot);
        }
        m_DotGrid.Reposition();
        // The last banner starts as current, e.g. 4 banners gives index 3 and arrow page 4.
        m_CurrentIndex = m_BannerDataList.Count - 1;
        UpdateMenuDot();

        if (m_ArrowController != null)
        {
            m_ArrowController.TotalPages = m_BannerDataList.Count;
        }

        UpdateArrow();
    }

    public void UpdateMenuDot()
    {
        for (int i = 0; i < m_MenuList.Count; i++)
        {
            m_MenuList[i].BtnState = (m_CurrentIndex == i);
        }
    }

    public void UpdateArrow()
    {
        if (m_ArrowController != null)
        {
            // Pages are one-based for the arrow controller.
            m_ArrowController.CurrentPage = m_CurrentIndex + 1;
        }
    }

    public void OnCenterUpdate(GameObject go)
    {
        // The centered object must carry a BannerTexture, whose BannerIndex becomes the current
        // index.
        BannerTexture centerBanner = go.GetComponent<BannerTexture>();
        _currentUpdateFrame = 0;
        m_CurrentIndex = centerBanner.BannerIndex;
        UpdateArrow();
        UpdateMenuDot();
    }

    public void ActivateAddons(bool activate)
    {
        // Storing the flag lets later load callbacks apply the same state.
        _activeAddons = activate;

        if (m_AddonBuffer != null)
        {
            foreach (var pair in m_AddonBuffer)
            {
                // Addons not yet loaded are skipped; they are handled once their callback runs.
                if (pair.Value != null && m_AddonReady.ContainsKey(pair.Value) && m_AddonReady[pair.Value])
                {
                    pair.Value.SetActive(activate);
                }
            }
        }
    }

    // properties from here on

    public bool AutoPlay
    {
        get { return m_AutoPlay; }
        set { m_AutoPlay = value; }
    }

    public int TextureWidth 
    {
        get { return _textureWidth; }
        set { _textureWidth = value; }
    }

    public int TextureHeight
    {
        get { return _textureHeight; }
        set { _textureHeight = value; }
    }

    public float ScrollForce
    {
        get { return m_ScrollView.forceFactor; }
        set { m_ScrollView.forceFactor = value; }
    }
}
