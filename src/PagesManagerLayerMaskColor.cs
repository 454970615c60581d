/// <summary>
/// Colour of the mask a page shows while the pages manager switches to it.
/// </summary>
public enum PagesManagerLayerMaskColor
{
	Black,
	White,
}
