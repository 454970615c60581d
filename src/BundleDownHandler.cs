using System.IO;

/// <summary>
/// Receives a bundle download into its file: Output is the stream written while the download runs.
/// </summary>
public class BundleDownHandler
{
	public readonly string path;
	public FileStream Output;

	public BundleDownHandler(string path)
	{
		this.path = path;
	}
}
