using UnityEngine;
using UniRx;

/// <summary>
/// Gives an image of the asset folder to the promise (null when the file is not there) and completes it.
/// </summary>
public static class ResourceManager
{
	public static void LoadImage(Subject<Texture2D> promise, string path, TextureWrapMode wrap = TextureWrapMode.Clamp, FilterMode filter = FilterMode.Bilinear, int aniso = 4)
	{
		promise.OnNext(AssetsManager.CreateTextureFromDocumentPath(path, wrap, filter, aniso));
		promise.OnCompleted();
	}
}
