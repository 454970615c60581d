/*
 * Shows an image in a UITexture with a loading logo. LoadImage starts load_image, which tries a
 * copy on disk first and otherwise downloads the path with WWW and saves large results to disk. It
 * then sizes the texture and fires OnImageLoadedCallback.
 */
using UnityEngine;
using System.Collections;

public class ImageLoader : MonoBehaviour
{
	public delegate void OnImageLoadedDelegate(ImageLoader loader);
	public OnImageLoadedDelegate OnImageLoadedCallback;

	[SerializeField]
	protected GameObject m_LoadingLogo;

	[SerializeField]
	protected UITexture m_Texture;
	private Texture2D _textureBuffer;

	public bool updateSize = true;
	public bool removeTextureInDestory = true;

	public Texture2D textureBuffer {
		get {
			return _textureBuffer;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	void OnDestroy()
	{
		// mainTexture is destroyed even when removeTextureInDestory is false. It may be the buffer
		// itself or a texture passed to AssignTexture.
		if (removeTextureInDestory) 
			Destroy(_textureBuffer);
		Destroy(m_Texture.mainTexture);
	}
	
	private string _imagePath = string.Empty;
	public string ImagePath {
		get { return _imagePath; }
	}

	public void LoadImage(string path, int width=0, int height=0)
	{
		m_LoadingLogo.SetActive(true);

		MonoBehaviour mb=null;
		// The coroutine is hosted by the MainSceneController component when one exists, and
		// otherwise by this loader.
		if( MainSceneController.Instance != null)
			mb = MainSceneController.Instance.GetComponent<MonoBehaviour>();

		if( mb != null)
			mb.StartCoroutine(load_image(path,width,height)); else
			this.StartCoroutine(load_image(path,width,height));
	}
	
	private IEnumerator load_image(string path, int width,int height) {
		
		// The path needs at least one '/'; with none, Substring(0, -1) throws. For example,
		// cache/icons/a.png gives fileName a.png and folderName icons.
		string fileName = path.Substring(path.LastIndexOf("/")+1);
		string lastPath=path.Substring(0,path.LastIndexOf("/"));
		string folderName = lastPath.Substring(lastPath.LastIndexOf("/") + 1);
		string loadPath = path;

		_textureBuffer = AssetsManager.CreateTextureFromDocumentPath(path, TextureWrapMode.Clamp, FilterMode.Bilinear);
		if( _textureBuffer != null) {
			m_Texture.mainTexture = _textureBuffer;
		} else {
			WWW m_wwwImg = new WWW(path);
			yield return m_wwwImg;
			
			if ((string.IsNullOrEmpty(m_wwwImg.error) == true) 
			    && (m_wwwImg.bytesDownloaded > 0)) {

				if( _textureBuffer == null)
					_textureBuffer = new Texture2D(2,2, TextureFormat.ARGB32, false);

				_textureBuffer.filterMode = FilterMode.Trilinear;

				m_wwwImg.LoadImageIntoTexture(_textureBuffer);

				// Images 16 pixels or smaller on either side are shown but not saved.
				if (_textureBuffer.width > 16 && _textureBuffer.height > 16)
					AssetsManager.SaveImageToDisk(_textureBuffer, folderName, fileName);

				m_Texture.mainTexture = _textureBuffer;
			}
			
			m_wwwImg.Dispose();
			m_wwwImg = null;
		}

		// This also runs after a failed download, so the logo hides and the callback fires even
		// though no texture was set.
		if (m_Texture != null) { 
			if (this.updateSize) {
				m_Texture.width = width;
				m_Texture.height = height;
			}
			m_LoadingLogo.SetActive(false);
		}

		if (OnImageLoadedCallback != null)
						OnImageLoadedCallback (this);
		yield break;
	}

	public void AssignTexture(Texture2D texture, int width, int height) {
		if (m_Texture != null) {
			m_Texture.mainTexture = texture;
			m_Texture.width = width;
			m_Texture.height = height;
			m_LoadingLogo.SetActive(false);
		}
	}
}
