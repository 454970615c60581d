using System.IO.Compression;

/// <summary>
/// Unpacks downloaded asset archives.
/// </summary>
public static class ZipUtil
{
	/// <summary>Extracts every entry of the zip file into the folder, replacing files already there.</summary>
	public static void Unzip(string zipFilePath, string location)
	{
		ZipFile.ExtractToDirectory(zipFilePath, location, true);
	}
}
