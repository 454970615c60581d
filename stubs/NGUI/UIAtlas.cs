// Stand-in for the NGUI library: UIAtlas, a named list of sprites and the material they share
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	public Material spriteMaterial;

	internal UISpriteData GetSprite(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName)) return null;
		foreach (UISpriteData sd in spriteList)
			if (sd != null && sd.name == spriteName) return sd;
		return null;
	}
}
