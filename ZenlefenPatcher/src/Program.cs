/*
 * Runs a patcher helper that carries out the commands given as arguments, in order, and returns 0
 * or -1 to its caller. The main path, UpdatePatcher, stops the HiPatchService Windows service and
 * refuses to go on while any related executable is still running. It then backs up the install
 * folder, copies the new files over it and restores the backup if copying fails, before restarting
 * the service. Progress is reported through marker files in a temp folder, and every step writes
 * to a shared log file under TEMP. The other commands restart or nudge the service, or report an
 * install or uninstall to a dispatch server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.ServiceProcess;
using System.IO;
using Zenlefen.Utilities;

namespace Zenlefen.Patcher
{
	public static class Program
	{
		public static bool Cancelled = false;

		/// <summary>
		/// Each argument has the form "command=a|b|c" and is split on both '=' and '|', so
		/// "updatepatcher=src|dest|tmp" gives tokens[1..3]. The first command that throws stops the
		/// rest, and the process returns -1; an unknown command counts as such a failure.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			// A blank entry separates this run from earlier runs in the shared log.
			Program.Log(" ");
			string argstext = "INSTALL HELP START: ";
			foreach (var arg in args)
			{
				argstext = argstext + "(" + arg + ") ";
			}
			Program.Log(argstext);

			try
			{
				foreach (var arg in args)
				{
					string[] tokens = arg.Split(new char[] { '=', '|' });
					switch (tokens[0].ToLower())
					{
						case "reportinstall":
							TellDispatcherAboutInstall(true);
							break;
						case "reportuninstall":
							TellDispatcherAboutInstall(false);
							break;
						case "updatepatcher":
							UpdatePatcher(tokens);
							break;
						case "restart":
							RestartService();
							break;
						case "bumpservice":
							BumpService();
							break;
						default:
							throw new ArgumentException("Bad command " + tokens[0]);
					}
				}
			}
			catch (Exception ex)
			{
				Program.Log(ex.ToString());
				return -1;
			}

			return 0;
		}

		/// <summary>
		/// Every failure is swallowed, including an unset TEMP variable, which makes Path.Combine
		/// throw. Logging can therefore never break the update itself.
		/// </summary>
		public static void Log(string msg)
		{
			try
			{
				string tempDir = System.Environment.GetEnvironmentVariable("TEMP");
				File.AppendAllText(Path.Combine(tempDir, "ZenleFenUpdateInstallLog.txt"), DateTime.Now.ToString() + ": " + msg + Environment.NewLine);
			}
			catch
			{
				// ignore case
			}
		}

		/// <summary>
		/// Leave a file that updates the PROGRESS.EXE as to the completeness of the task
		/// </summary>
		/// <param name="tempDir"></param>
		/// <param name="pct"></param>
		private static void SetUpdateProgress(string tempDir, int pct)
		{
			// Callers use 0, 35, 70 and 100 as the stages of UpdatePatcher.
			string txtFile = Path.Combine(tempDir, "HRUPPROG.TXT");

			// Up to five attempts are made, 200 ms apart, in case another process has the file
			// open. If all five fail, the step is skipped silently.
			for (int tries = 0; tries < 5; tries++)
			{
				try
				{
					// reset each time to fix possible dataloss
					if (File.Exists(txtFile))
						File.Delete(txtFile);
					File.AppendAllText(txtFile, pct.ToString());
				}
				catch
				{
					Thread.Sleep(200);
					continue;
				}
				break;
			}
		}

		private static void KillUpdateProgressWindow(string tempDir)
		{
			// The file is written only if it is missing, so repeated calls leave an existing
			// marker as it is.
			string exitFile = Path.Combine(tempDir, "HRUPPROG.EXIT");

			for (int tries = 0; tries < 5; tries++)
			{
				try
				{
					if (!File.Exists(exitFile))
						File.AppendAllText(exitFile, "XXX");
				}
				catch
				{
					Thread.Sleep(200);
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// StopService returns false instead of throwing, so a start is tried even when the stop
		/// failed. A failed StartService is ignored here.
		/// </summary>
		private static void RestartService()
		{
			try
			{
				StopService();
				Thread.Sleep(500);
				StartService();
				Thread.Sleep(500);
			}
			catch
			{
				// ignore
			}
		}

		/// <summary>
		/// Expects tokens[1] as the source folder, tokens[2] as the install folder and an optional
		/// tokens[3] as the temp folder. A missing source or destination throws
		/// IndexOutOfRangeException, which Main logs.
		/// </summary>
		private static void UpdatePatcher(string[] tokens)
		{
			Log("Update patcher start (07-23-2015)");
			string sourceFolderPath = tokens[1];
			// Collapses a doubled backslash after the drive colon, for example "C:\\Games" becomes
			// "C:\Games".
			if (sourceFolderPath.Contains(":\\\\"))
				sourceFolderPath = sourceFolderPath.Replace(":\\\\", @":\");
			if (sourceFolderPath.Contains("://"))
				sourceFolderPath = sourceFolderPath.Replace("://", ":/");

			string destFolderPath = tokens[2];
			// Turns a bare drive such as "D:" or a quote-damaged one such as D:" into "D:/". A
			// four-character "D:\\" is cut back to "D:\".
			if (destFolderPath.Length == 2 && destFolderPath[1] == ':')
				destFolderPath += @"/";
			else if (destFolderPath.Length == 3 && destFolderPath[2] == '"')
				destFolderPath = destFolderPath.Substring(0, 2) + @"/";
			else if (destFolderPath.Length == 4)
			{
				if (destFolderPath[3] == '\\' || destFolderPath[3] == '/')
				{
					destFolderPath = destFolderPath.Substring(0, 3);
				}
			}

			// Without tokens[3], the progress files and the backup go into the current directory.
			string tempDir = ".";
			if (tokens.Length >= 4)
				tempDir = tokens[3];
			Log("Temp Dir = " + tempDir);

			Program.SetUpdateProgress(tempDir, 0);

			// kill the patcher service first
			bool stopped = false;
			// Each StopService call can wait up to 10 seconds, and a thrown error also counts as a
			// failed try. The result is checked only after the process checks below.
			for (int tries = 0; tries < 10; tries++)
			{
				try
				{
					stopped = StopService();
					if (stopped)
						break;
				}
				catch { }
			}

			Program.SetUpdateProgress(tempDir, 35);
			// GetProcessesByName needs the name without its extension. Lowercasing first means an
			// ".EXE" suffix is also removed.
			Process[] processes = Process.GetProcessesByName(PatcherConstants.LAUNCHER_EXE.ToLower().Replace(".exe", ""));
			if (processes != null && processes.Length >= 1)
			{
				Program.Log("Cannot update EXE still running " + PatcherConstants.LAUNCHER_EXE);
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}

			processes = Process.GetProcessesByName(PatcherConstants.STEAM_LAUNCHER_EXE.ToLower().Replace(".exe", ""));
			if (processes != null && processes.Length >= 1)
			{
				Program.Log("Cannot update EXE still running " + PatcherConstants.STEAM_LAUNCHER_EXE);
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}

			processes = Process.GetProcessesByName(PatcherConstants.DIAG_EXE.ToLower().Replace(".exe", ""));
			if (processes != null && processes.Length >= 1)
			{
				Program.Log("Cannot update EXE still running " + PatcherConstants.DIAG_EXE);
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}

			processes = Process.GetProcessesByName(PatcherConstants.TRAY_EXE.ToLower().Replace(".exe", ""));
			if (processes != null && processes.Length >= 1)
			{
				Program.Log("Cannot update EXE still running " + PatcherConstants.TRAY_EXE);
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}

			// The service process can outlive its Stopped status, so the code waits up to ten
			// seconds, in 1-second steps, for it to exit.
			int waitTries = 0;
			processes = Process.GetProcessesByName("HiPatchService.exe".ToLower().Replace(".exe", ""));
			while (processes != null && processes.Length >= 1 && waitTries < 10)
			{
				Log("Still running: HiPatchService.exe wait try " + waitTries);
				Thread.Sleep(1000);
				waitTries++;
				processes = Process.GetProcessesByName("HiPatchService.exe".ToLower().Replace(".exe", ""));
			}
			if (processes != null && processes.Length >= 1)
			{
				Program.Log("Cannot update EXE still running HiPatchService.exe");
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}



			if (stopped == false)
			{
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Failed to stop service for update");
			}

			// and then make a backup!
			string copydestination = null;
			bool usingbackup = false;
			string backupDir = null;
			try
			{
				// TickCount gives each run its own backup folder name. Only the top-level files
				// and five named subfolders are saved, not deeper trees.
				backupDir = Path.Combine(tempDir, Environment.TickCount.ToString());
				Program.Log("Backup directory to " + backupDir);
				ZenlefenUtils.CreateDirectoryClean(backupDir);
				ZenlefenUtils.CopyTopLevelFilesOnly(destFolderPath, backupDir);

				copydestination = Path.Combine(backupDir, "skins");
				ZenlefenUtils.CreateDirectoryClean(copydestination);
				ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(destFolderPath, "skins"), copydestination);

				copydestination = Path.Combine(backupDir, "audio");			 
				ZenlefenUtils.CreateDirectoryClean(copydestination);
				ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(destFolderPath, "audio"), copydestination);

				copydestination = Path.Combine(backupDir, "imageformats");
				ZenlefenUtils.CreateDirectoryClean(copydestination);
				ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(destFolderPath, "imageformats"), copydestination);

				copydestination = Path.Combine(backupDir, "platforms");
				ZenlefenUtils.CreateDirectoryClean(copydestination);
				ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(destFolderPath, "platforms"), copydestination);

				copydestination = Path.Combine(backupDir, "userdata");
				ZenlefenUtils.CreateDirectoryClean(copydestination);
				ZenlefenUtils.CopyTopLevelFilesOnly(Path.Combine(destFolderPath, "userdata"), copydestination);

				usingbackup = true;
			}
			catch (Exception ex)
			{
				Program.Log("Error in making backup: " + ex);
				// A partial backup is never used for a restore.
				usingbackup = false;
			}

			Program.Log("Copy directory from " + sourceFolderPath);
			Program.Log("Copy directory to " + destFolderPath);

			// delete the files that lock us from being able to copy back so hopefully we are trying to copy a whole patcher
			try
			{
				// These executables are deleted ahead of the copy, so a locked old copy cannot
				// leave a mix of old and new files.
				ZenlefenUtils.DeleteFileIgnoreRO(Path.Combine(destFolderPath, PatcherConstants.LAUNCHER_EXE));
				ZenlefenUtils.DeleteFileIgnoreRO(Path.Combine(destFolderPath, PatcherConstants.STEAM_LAUNCHER_EXE));
				ZenlefenUtils.DeleteFileIgnoreRO(Path.Combine(destFolderPath, PatcherConstants.DIAG_EXE));
				ZenlefenUtils.DeleteFileIgnoreRO(Path.Combine(destFolderPath, "HiPatchService.exe"));
				Log("Deleted service and launcher before starting copy");
			}
			catch (Exception ex)
			{
				Log("FAILED to delete EXEs before start\r\n" + ex.ToString());
			}

			bool copied = false;
			// The pause grows with each failed attempt: 1 s, then 2 s, up to 10 s. It also happens
			// after the last attempt, so ten failures take about 55 seconds.
			for (int tries = 1; tries <= 10; tries++)
			{
				try
				{
					ZenlefenUtils.RecursiveDirCopyNotClean(sourceFolderPath, destFolderPath);
				}
				catch (Exception ex)
				{
					Log("Error in copying: " + ex);
					Thread.Sleep(tries * 1000);	// pause longer as we try again
					continue;
				}
				copied = true;
				break;
			}
			if (!copied)
			{
				if (usingbackup)
				{
					if (backupDir != null)
					{
						Log("Restore backup");
						try
						{
							ZenlefenUtils.RecursiveDirCopyNoFail(backupDir, destFolderPath);
						}
						catch (Exception ex)
						{
							Log("Error in restore backup: " + ex);
						}
					}
				}
			}			
			// The backup is deleted whether or not the copy or the restore worked.
			try
			{
				ZenlefenUtils.DeleteDirectoryTree(backupDir);
			}
			catch { }



			Program.SetUpdateProgress(tempDir, 70);

			// restart the service
			bool started = false;
			// The service is restarted even after a failed copy, so it comes back on the restored
			// or old files. The copy failure is raised only after that.
			for (int tries = 0; tries < 10; tries++)
			{
				try
				{
					started = StartService();
					if (started)
						break;
				}
				catch { }
			}

			// A failed restart takes priority over a failed copy in the exception reported.
			if (started == false)
			{
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Failed to restart service for update");
			}

			if (copied == false)
			{
				Program.KillUpdateProgressWindow(tempDir);
				throw new Exception("Did not successfully update the patcher");
			}

			Log("Patcher self-update is complete!");
			Program.SetUpdateProgress(tempDir, 100);

			// This one-second pause comes before the exit marker is written, so the 100% value is
			// in place for a second first.
			Thread.Sleep(1000);

			Program.KillUpdateProgressWindow(tempDir);
		}

		private static void Launch(string program)
		{
			// Surrounding or embedded quotes are removed because ProcessStartInfo treats the whole
			// string as the file name.
			program = program.Replace("\"", "");

			Log("Launching " + program);
			ProcessStartInfo info = new ProcessStartInfo(program);
			Process.Start(info);
		}

		private static bool StartService()
		{
			Log("Start service");

			// The controller is closed on every path. Start or timeout failures are rethrown to
			// the caller, and a wait past 10 seconds throws from WaitForStatus.
			ServiceController service = new ServiceController("HiPatchService");
			try
			{
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
			}
			catch
			{
				service.Close();
				throw;
			}
			// The status is read again after the wait, and true is returned only for Running.
			ServiceControllerStatus status = service.Status;
			Log("Service status = " + status.ToString());
			service.Close();
			return (status == ServiceControllerStatus.Running);
		}

		/// <summary>
		/// Never throws: any error, including a missing service, comes back as false. A service
		/// that is already stopped returns true without any Stop call.
		/// </summary>
		private static bool StopService()
		{
			ServiceController service = null;
			try
			{
				Log("Stop service");

				service = new ServiceController("HiPatchService");
				if (service.Status == ServiceControllerStatus.Stopped)
				{
					Log("Service already stopped");
					service.Close();
					return true;
				}

				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
				ServiceControllerStatus status = service.Status;
				service.Close();
				Log("Service status = " + status.ToString());
				return (status == ServiceControllerStatus.Stopped);
			}
			catch
			{
				if (service != null)
					service.Close();
				return false;
			}
		}

		private static void TellDispatcherAboutInstall(bool newInstall)
		{
			string appConfigFile = HiPatchService.ApplicationConfigFile;

			try
			{
				string patcherURL = null;
				// Tries the keys DispatchURL0 to DispatchURL9 in turn and keeps the first one that
				// has a value.
				for (int t = 0; t < 10; t++)
				{
					patcherURL = ZenlefenConfigSettings.ReadSetting(appConfigFile, "DispatchURL" + t);
					if (patcherURL != null)
						break;
				}

				Guid guid;
				string guidtext = ZenlefenConfigSettings.ReadSetting(appConfigFile, "InstallID");
				// The new ID is saved to the config file, so later reports from this machine reuse
				// it.
				if (guidtext == null)
				{
					// we never set one up so make one now
					guid = Guid.NewGuid();
					ZenlefenConfigSettings.WriteSetting(appConfigFile, "InstallID", guid.ToString());
				}
				else
				{
					guid = new Guid(guidtext);
				}

				// A missing or non-numeric InstallSource throws here. Like every other error in
				// this method, it is only logged, so Main still returns 0.
				int installSrc = Int32.Parse(ZenlefenConfigSettings.ReadSetting(appConfigFile, "InstallSource"));

				var urllist = new List<string>();
				urllist.Add(patcherURL);
				PatcherServerAccess patchersrv = new PatcherServerAccess(urllist, guid, Environment.MachineName, false, OSVersionInfo.FullString, null, null);
				if (newInstall)
				{
					// report a new install, Add 5000 to distinquish from web installs that are 0-3 or 4000 
					patchersrv.ReportInstall(installSrc + 5000);
				}
				else
				{
					// or an uninstall.
					patchersrv.ReportUninstall(installSrc + 5000);
				}
			}
			catch (Exception ex)
			{
				Log("TellDispatcherAboutInstall Fail: " + ex.ToString());
			}
		}

		private static void BumpService()
		{
			// Asks the running service to check for updates at once. A service that cannot be
			// found, or an aborted thread, is logged or ignored rather than failing the command.
			PatcherGUIRemotingClient patcherAPI = null;
			try
			{
				try
				{
					Log("Attempting to connect to ZenleFen Update Service");
					patcherAPI = PatcherGUIRemotingClient.Connect();
					patcherAPI.API.CheckForUpdatesNow(-1);
					patcherAPI.Dispose();
				}
				catch (ThreadAbortException)
				{
					// User disconnect - ignore
				}
				catch (PatcherGUIRemotingClient.ServiceNotFoundException)
				{
					// Service not found or not running
					Log("Cannot connect to ZenleFen windows service");
					// ignore
				}

				// Waits five seconds after the request before returning.
				Thread.Sleep(5000);
			}
			catch (Exception ex)
			{
				// Other errors are logged here, and the client is disposed if it was already
				// created.
				Log("Bump Service Failed: " + ex.ToString());
				if (patcherAPI != null)
					patcherAPI.Dispose();
			}
		}
	}
}
