namespace Zenlefen.Patcher
{
	/// <summary>
	/// File names of the programs installed beside the patcher.
	/// </summary>
	public static class PatcherConstants
	{
		public const string LAUNCHER_EXE = "ZenlefenLauncher.exe";
		public const string STEAM_LAUNCHER_EXE = "ZenlefenSteam.exe";
		public const string DIAG_EXE = "ZenlefenDiag.exe";
		public const string TRAY_EXE = "ZenlefenTray.exe";
	}
}
