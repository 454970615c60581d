/*
 * Download bundle component that holds a list of UIAtlas objects and adds no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public sealed class DownloadAtlas : DownloadBundle
{
	public List<UIAtlas> list = new List<UIAtlas>();
}
