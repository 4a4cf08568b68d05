// Stand-in for the studio's source-control server, a host that is not here: the latest revision is
// the number in the environment variable SOURCE_CONTROL_REVISION, 0 when it is unset.
using System;

namespace Carbon.Core
{
	public class SourceControl
	{
		public static readonly SourceControl Instance = new SourceControl();

		public int GetLatestRevision()
		{
			int.TryParse(Environment.GetEnvironmentVariable("SOURCE_CONTROL_REVISION"), out int revision);
			return revision;
		}
	}
}
