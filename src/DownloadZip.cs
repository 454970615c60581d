/*
 * Downloader subclass that adds nothing except an empty public constructor.
 */
using UnityEngine;

#region DownloadZip

public class DownloadZip : Downloader
{
	public DownloadZip(){}
}
#endregion DownloadZip
