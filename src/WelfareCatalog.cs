/*
 * Holds one catalog button's sub page, image loader, notice icon and index.
 */
using UnityEngine;

public class WelfareCatalog : MonoBehaviour
{
    public WelfareSub which;
    public ImageFromFile loader;
    public GameObject noticeIcon;

    public int btnIndex;
}
