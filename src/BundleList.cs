/*
 * Editor context-menu helpers for lists of NGUI atlases and fonts. One logs each object's name
 * next to the result of Utility.sha1Hashed. The other clears the textures on their materials. Null
 * entries are skipped in both.
 */
using UnityEngine;
using System.Collections.Generic;

public class BundleList : MonoBehaviour {
    public List<UIAtlas> atlasList = new List<UIAtlas>();
    public List<UIFont> fontList = new List<UIFont>();

    [ContextMenu("Print HashName")]
    public void PrintHash() {
        PrintHash(atlasList);
        PrintHash(fontList);
    }

    public void PrintHash<T>(List<T> list) where T : MonoBehaviour {
        var sb = new System.Text.StringBuilder();
        foreach (var n in list) {
            if (n != null) {
                var o = n.name;
                var x = Utility.sha1Hashed(o);
                // Doubled braces are escaped in string.Format, so each line reads like {name :
                // hash}.
                sb.AppendLine(string.Format("{{{0} : {1}}}", o, x));
            }
        }
        print(sb.ToString());
    }

    [ContextMenu("Unlink Textures")]
    public void UnlinkTextures() {
        foreach (var n in atlasList) {
            if (n != null && n.spriteMaterial != null) {
                n.spriteMaterial.mainTexture = null;
                // Only materials whose shader declares _MaskTex have that slot cleared. Font
                // materials only lose their main texture.
                if (n.spriteMaterial.HasProperty("_MaskTex")) {
                    n.spriteMaterial.SetTexture("_MaskTex", null);
                }
            }
        }
        foreach (var n in fontList) {
            if (n != null && n.material != null) {
                n.material.mainTexture = null;
            }
        }
    }

    [Header("In Editor")]
    public bool dontDownload = true;
}
