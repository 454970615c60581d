/// <summary>
/// One god team of the god team selector (the main god and the two resonance gods). The selector
/// only keeps a list of them; nothing reads their contents.
/// </summary>
public class GodPetTeam
{
}
