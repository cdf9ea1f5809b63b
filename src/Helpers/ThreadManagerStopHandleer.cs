using System;

namespace IonConfigTool.Helpers
{
	/// <summary>
	/// Gets the thread id and its exception and returns a bool.
	/// </summary>
	public delegate bool ThreadManagerStopHandler(int threadId, Exception exception);
}
