namespace AutoHotKeyMelnoDex.ViewModels
{
	/// <summary>
	/// Reports whether a request to the server (call, hangup) succeeded, with a short message.
	/// </summary>
	public delegate void TaskCallCompletedCallBack(bool isSuccessful, string message);

	/// <summary>
	/// Reports each pass of the contacts status update, with a short message.
	/// </summary>
	public delegate void TaskCallManagerIPCCallBack(bool isSuccessful, string message);
}
