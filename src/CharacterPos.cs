/// <summary>
/// Where a story character stands; parsed by name from story_character_position.
/// </summary>
public enum CharacterPos
{
	left,
	center,
	right,
}
