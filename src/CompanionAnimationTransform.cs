/// <summary>
/// The transform parts a companion animation can override.
/// </summary>
public enum CompanionAnimationTransform
{
	Position,
	Rotation,
	Scale
}
