// Stand-in for the NGUI library: UIFont, a bitmap font drawn from an atlas
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public UIAtlas atlas;

	public Material material
	{
		get { return atlas != null ? atlas.spriteMaterial : null; }
	}
}
