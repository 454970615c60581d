/*
 * Builds a horizontally scrolling, wrapping strip of image banners and reports which one is
 * selected. SetUpBanner creates the banners, repeating the image list until they span the panel.
 * It then wires the scroll view's drag callbacks and starts FirstLoad to report the first centered
 * banner. Every selection path, whether a banner click, a finished drag or the first load, goes
 * through OnClickSliderModule. That method centers the banner and maps its index back into the
 * range of imagePaths before calling OnSliderModuleSelected.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class SliderModule : MonoBehaviour
{
	public delegate void OnSliderModuleSelectedDelegate(int selectedIndex);
	public OnSliderModuleSelectedDelegate OnSliderModuleSelected = null;
	
	public Transform gridTransform;
    public UIWrapContent gridWrapContent;

    public GameObject bannerPrefab;

    public GameObject selectLight;

    public UIPanel scrollViewPanel;

    public UIScrollView scrollView;

    public UIWrapContent wrapContent;

    public UICenterOnChild centerOnChild;

    public List<string> imagePaths = new List<string>();

    public List<SliderBanner> bannerList = new List<SliderBanner>();

    public void SetUpBanner(List<string> imagePaths, int imageWidth = 160, int imageHeight = 100, OnSliderModuleSelectedDelegate OnSliderModuleSelected = null, SliderBanner.HadNewNotificationDelegate HadNewNotification = null)
    {
        this.imagePaths = imagePaths;
        this.OnSliderModuleSelected = OnSliderModuleSelected;

        var bannerCreateCount = 0;

		// Rebuilding starts from an empty list, so a second call replaces the old banners instead
		// of adding to them.
		bannerList.Clear();
		wrapContent.RemoveAllChild();

        do
        {        
            // Each pass adds one banner per image; bannerCreateCount keeps counting across passes,
            // so banner indices can exceed imagePaths.Count.
            for (var i = 0; i < imagePaths.Count; i++)
            {
                var newChild = Instantiate(bannerPrefab, gridTransform);

                // Index 0 gives "ABtn" and index 1 gives "BBtn", so SortAlphabetically below keeps
                // the banners in creation order.
                newChild.name = string.Format("{0}Btn", (char)(bannerCreateCount + 65));

                var newChildTexture = newChild.GetComponent<UITexture>();

                newChildTexture.width = imageWidth;

                newChildTexture.height = imageHeight;
                
                var sliderBanner = newChild.GetComponent<SliderBanner>();

                sliderBanner.totalCount = imagePaths.Count;

                sliderBanner.bannerIndex = bannerCreateCount;

                sliderBanner.loader.LoadTex(imagePaths[i]);

                sliderBanner.OnClickSliderBanner = this.OnClickSliderModule;
				
				sliderBanner.HadNewNotification = HadNewNotification;
				sliderBanner.UpdateNotification();

                this.bannerList.Add(sliderBanner);
                bannerCreateCount++;
            }

        } while (imagePaths.Count > 0 && gridWrapContent.itemSize * (bannerList.Count-1) < scrollViewPanel.width);

        if (wrapContent != null)
        {
            wrapContent.SortAlphabetically();

            wrapContent.WrapContent();
        }

        if (scrollView != null)
        {
            scrollView.onDragStarted = this.StartDrag;

            scrollView.onMomentumMove = this.FinishDrag;
            scrollView.onDragFinished = this.FinishDrag;
            scrollView.onStoppedMoving = this.FinishDrag;
        }

        if (centerOnChild != null && bannerList.Count > 0)
        {
            centerOnChild.CenterOn(bannerList[0].transform);
            StartCoroutine(FirstLoad());
        }
    }

    /// <summary>
    /// Sets up one banner per entry; entry i shows imagePaths[i] where one is given.
    /// </summary>
    public void Init(int count, OnSliderModuleSelectedDelegate onSelected)
    {
        List<string> paths = new List<string>();
        for (int i = 0; i < count; i++)
        {
            // SetUpBanner replaces imagePaths with this list, so this reads the paths from the
            // previous setup.
            paths.Add(i < imagePaths.Count ? imagePaths[i] : string.Empty);
        }
        SetUpBanner(paths, 160, 100, onSelected);
    }

    public IEnumerator FirstLoad()
    {
        // Waits one frame and retries until the center helper reports a centered object, then
        // selects it.
        yield return new WaitForSeconds(0);

        if (centerOnChild.centeredObject != null)
        {            
            OnClickSliderModule(centerOnChild.centeredObject.GetComponent<SliderBanner>().bannerIndex);
        }

        else
            StartCoroutine(FirstLoad());       
    }

    /// <summary>
    /// Hides the highlight while the strip moves.
    /// </summary>
    public void StartDrag()
    {
        if (selectLight != null)
        {
            selectLight.SetActive(false);
        }
    }

    /// <summary>
    /// Shared by momentum, drag-finished and stopped-moving callbacks, so the centered banner is
    /// reported again each time movement ends.
    /// </summary>
    public void FinishDrag()
    {
        if (selectLight != null)
        {
            selectLight.SetActive(true);
        }

        if (centerOnChild != null)
        {
            OnClickSliderModule(centerOnChild.centeredObject.GetComponent<SliderBanner>().bannerIndex);
        }
    }

    public void OnClickSliderModule(int selectedIndex)
    {
        if (centerOnChild != null)
        {
            centerOnChild.CenterOn(bannerList[selectedIndex].transform);
        }

        if (OnSliderModuleSelected != null)
        {
            // Repeated copies map back to their source image; with 2 images, banner index 5
            // becomes 1.
            while (selectedIndex >= imagePaths.Count)
                selectedIndex = selectedIndex - imagePaths.Count;

            OnSliderModuleSelected(selectedIndex);
        }
    }
}
