using System;
using System.IO;

namespace Zenlefen.Patcher
{
	/// <summary>
	/// Facts about the patcher service, HiPatchService, that this helper shares its folder with.
	/// </summary>
	public static class HiPatchService
	{
		/// <summary>
		/// The service's config file, HiPatchService.exe.config in the folder this program runs from.
		/// </summary>
		public static string ApplicationConfigFile
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HiPatchService.exe.config"); }
		}
	}
}
