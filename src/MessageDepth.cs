/// <summary>
/// Depths (render orders) of the message layers; a message box (UIAlert) draws at 10300.
/// </summary>
public enum MessageDepth
{
	MessageBox = 10300,
}
