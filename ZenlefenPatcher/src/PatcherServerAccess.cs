using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Zenlefen.Patcher.Data;

namespace Zenlefen.Patcher
{
	/// <summary>
	/// Client of the dispatch server: each request is filled with this site's facts, hashed, and
	/// posted as JSON to the URLs in order until one answers.
	/// </summary>
	public class PatcherServerAccess
	{
		List<string> URLs;
		Guid SiteID;
		string MachineName;
		bool Steam;
		string WinVer;
		byte[] MACAddress;
		ulong? PatcherVersion;

		public PatcherServerAccess(List<string> urls, Guid siteID, string machineName, bool steam, string winVer, byte[] macAddress, ulong? patcherVersion)
		{
			URLs = urls;
			SiteID = siteID;
			MachineName = machineName;
			Steam = steam;
			WinVer = winVer;
			MACAddress = macAddress;
			PatcherVersion = patcherVersion;
		}

		public void ReportInstall(int source)
		{
			HPPJ_REPORT_INSTALL request = new HPPJ_REPORT_INSTALL();
			request.Source = source;
			Send(request);
		}

		/// <summary>
		/// The uninstall request carries no source, so source is not sent.
		/// </summary>
		public void ReportUninstall(int source)
		{
			Send(new HPPJ_REPORT_UNINSTALL());
		}

		/// <summary>
		/// Throws when no URL answers, with the last failure inside.
		/// </summary>
		void Send(HPPJ_BASE request)
		{
			request.SiteID = SiteID;
			request.MachineName = MachineName;
			request.Steam = Steam;
			request.WinVer = WinVer;
			request.B = MACAddress;
			request.HPVer = PatcherVersion ?? 0;
			request.SetHash();
			string json = JsonConvert.SerializeObject(request);

			Exception last = null;
			foreach (string url in URLs)
			{
				try
				{
					using (WebClient client = new WebClient())
					{
						client.Headers[HttpRequestHeader.ContentType] = "application/json";
						client.UploadString(url, json);
					}
					return;
				}
				catch (Exception ex)
				{
					last = ex;
				}
			}
			throw new Exception("No dispatch server answered " + request.NAME, last);
		}
	}
}
