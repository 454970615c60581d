/// <summary>
/// The "present" logo movie of the registration scene: a skeleton that plays on its own; the scene
/// listens for its end and may skip it with SkipToEnd.
/// </summary>
public class MoviePresent : MovieOpening
{
}
