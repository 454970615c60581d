/// <summary>
/// The transform parts a pet event animation can override.
/// </summary>
public enum PetEventAnimationTransform
{
	Position,
	Rotation,
	Scale
}
