/*
 * Abstract base for download bundle components; RequireComponent makes Unity add a DownloadManager
 * beside any subclass.
 */
using UnityEngine;

[RequireComponent(typeof(DownloadManager))]
public abstract class DownloadBundle : MonoBehaviour
{
    public bool forceDownload = false;
}
