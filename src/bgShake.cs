/// <summary>
/// StoryShake subclass that only adds a public Infinity flag.
/// </summary>
public class bgShake : StoryShake
{
	public bool Infinity;
}
