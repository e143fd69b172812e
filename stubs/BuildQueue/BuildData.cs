// Stands in for BuildQueue.BuildData, the build tool's asset of build facts (loaded from Resources "buildData").
using UnityEngine;

namespace BuildQueue
{
	public class BuildData : ScriptableObject
	{
		public string projectName;
		public string projectBundleIndentifier;
		public string bundleVersion;
		public int buildNumber;
		public string lastBuildDate;

		// Dot-separated integers: the bundle version followed by the build number, e.g. "1.0.12".
		public string GetBuildVersion() { return bundleVersion + "." + buildNumber; }
	}
}
