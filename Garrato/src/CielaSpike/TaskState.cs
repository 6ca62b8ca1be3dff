namespace CielaSpike
{
	/// <summary>
	/// Defines the AsyncTask's State
	/// </summary>
	public enum TaskState
	{
		/// <summary>
		/// Init is 0, so a new default state means not started.
		/// </summary>
		Init = 0,
		Running,
		Done,
		Cancelled,
		Error,
	}
}
