/// <summary>
/// A preload page layer that several pages share.
/// </summary>
public abstract class SharedPreloadPageLayer : PreloadPageLayer
{
}
