namespace IonConfigTool
{
	/// <summary>
	/// Receives a single text message to display.
	/// </summary>
	public delegate void DisplayDebugStringDelegate(string message);
}
