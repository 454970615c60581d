/*
 * Loads an image file through ResourceManager and applies the texture to whichever targets are
 * set: a UITexture, a UI2DSprite and a material. LoadTex subscribes to a UniRx subject that
 * delivers the texture. On arrival the old texture is released, the new one is stored with its
 * path in loaded, and AssignTexture pushes it to the targets with the configured UV rect. Awake
 * loads only when an assigned target is still empty, and OnDestroy unloads unless destoryUnload is
 * off.
 */
using UnityEngine;
using System;
using UniRx;

public class ImageFromFile : MonoBehaviour {
	[Header("UI Selector")]
	public UITexture 		ui1;
	public UI2DSprite 		ui2;
	public Material 		mat;
	public Texture2D 		tex = null;
	public bool 			resizeBytexture = false;

	[Header("UV")]
	public float 			u = 0f;
	public float 			v = 0f;
	public float 			w = 1f;
	public float 			h = 1f;

	[Header("Image")]
	public string filePath = string.Empty;
	public TextureWrapMode wrap = TextureWrapMode.Clamp;
	public FilterMode filter = FilterMode.Bilinear;
	public int aniso = 4;
	private string loaded = string.Empty;

	public bool				awakeLoad = true;
	public bool				destoryUnload = true;
	
	public bool HasImage { get { return !string.IsNullOrEmpty(loaded); } }

	void OnDestroy()
	{
		if(!destoryUnload)
			return;
			
		Unload();
	}

	void Awake()
	{
		if (!awakeLoad )
			return;

		if ( (ui1 != null && ui1.mainTexture == null)
		|| (ui2 != null && ui2.sprite2D == null)
		|| (mat != null && mat.mainTexture == null)
		)
		{
			LoadTex();
		}
	}



	[ContextMenu("Unload")]
	public void Unload()
	{
		if(ui1 != null)	ui1.mainTexture = null;
		if(ui2 != null && ui2.sprite2D != null) Destroy(ui2.sprite2D);
		if(mat != null) mat.mainTexture = null;
		if(tex != null) 
		{
			Texture2D temp = tex;
			tex = null;
			GameObject.DestroyImmediate(temp);
		}
		
		loaded = string.Empty;
	}
	
	[ContextMenu("Load")]
	public void LoadTex()
	{
		if (string.IsNullOrEmpty(filePath))
			return;

		// A reload of the same path is skipped only while its texture is still held.
		if(loaded.Equals(filePath) && tex != null)
			return;

		Subject<Texture2D> subject = new Subject<Texture2D>();

		subject.AsObservable().Subscribe((Texture2D loadedTex) => {
			// A null result leaves the current texture in place, but AssignTexture still runs and
			// reapplies it.
			if (loadedTex != null)
			{
				Unload();

				// A texture of exactly 8 by 8 is dropped. tex becomes null while loaded still
				// records filePath, so the targets are cleared.
				if(loadedTex.width == 8 && loadedTex.height == 8)
				{
					loadedTex = null;
				}

				tex = loadedTex;
				loaded = filePath;
			}

			AssignTexture();

			return;
		}).AddTo(this);

		ResourceManager.LoadImage(subject, filePath, wrap, filter, aniso);
	}

	void AssignTexture()
	{
		if(ui1 != null)
		{
			ui1.mainTexture = tex;
			ui1.uvRect = new Rect(u, v, w, h);

			if(tex != null && resizeBytexture)
			{
				ui1.width = tex.width;
				ui1.height = tex.height;
			}
		}

		if(ui2 != null)
		{
			ui2.sprite2D = AssetsManager.CreateSpriteFromTexture(tex);
		}

		if(mat != null)
		{
			mat.mainTexture = tex;
		}
	}

	public void LoadTex(string path)
	{
		// The check is against loaded, so a path that has already loaded is skipped even when
		// filePath differs.
		if(loaded.Equals(path))
			return;

		filePath = path;
		LoadTex();
	}

	public float GetAspectRatio()
	{
		if(tex == null)
		{
			return 1.0f;
		}

		// Width over height, e.g. 1024×512 gives 2.
		return (float)tex.width / (float)tex.height;
	}
}
