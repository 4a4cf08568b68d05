namespace Carbon.Core.Diagnostics
{
	public static class Fmt
	{
		/// <summary>
		/// Formats a message, as string.Format does.
		/// </summary>
		public static string _(string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}
