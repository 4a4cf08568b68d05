namespace Carbon.Core
{
	/// <summary>
	/// Reports broken expectations on standard error; the caller goes on after them.
	/// </summary>
	public static class Assert
	{
		public static void Fail(string message)
		{
			$"Assert failed: {message}".Error();
		}

		public static void CheckSoft(bool condition, string message)
		{
			if (!condition)
			{
				Fail(message);
			}
		}
	}
}
