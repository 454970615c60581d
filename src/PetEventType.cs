/// <summary>
/// The kind of pet event running: none, the tapping event or the mora (drinking game) event.
/// </summary>
public enum PetEventType
{
	Null,
	Click_Event,
	Mora_Event
}
