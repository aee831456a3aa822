using System;

namespace Zenlefen.Patcher
{
	public static class OSVersionInfo
	{
		/// <summary>
		/// The operating system and its version, e.g. "Microsoft Windows NT 6.1.7601 Service Pack 1".
		/// </summary>
		public static string FullString
		{
			get { return Environment.OSVersion.VersionString; }
		}
	}
}
