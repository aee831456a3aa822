using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Zenlefen.Patcher.Data;

namespace Zenlefen.Patcher
{
	/// <summary>
	/// Connection to the patcher service's API over .NET Remoting, on the IPC port HiPatchService.
	/// </summary>
	public class PatcherGUIRemotingClient : IDisposable
	{
		public const string API_URL = "ipc://HiPatchService/PatcherAPI";

		public class ServiceNotFoundException : Exception
		{
			public ServiceNotFoundException(Exception inner) : base("Patcher service not found at " + API_URL, inner)
			{
			}
		}

		// one client channel a process: a second registration throws
		static IpcClientChannel Channel;

		public IPatcherServiceAPI API { get; private set; }

		/// <summary>
		/// Throws ServiceNotFoundException when no service answers.
		/// </summary>
		public static PatcherGUIRemotingClient Connect()
		{
			PatcherGUIRemotingClient client = new PatcherGUIRemotingClient();
			if (Channel == null)
			{
				Channel = new IpcClientChannel();
				ChannelServices.RegisterChannel(Channel, false);
			}
			try
			{
				client.API = (IPatcherServiceAPI)Activator.GetObject(typeof(IPatcherServiceAPI), API_URL);
				// a proxy connects only at its first call
				client.API.ToString();
			}
			catch (Exception ex)
			{
				client.Dispose();
				throw new ServiceNotFoundException(ex);
			}
			return client;
		}

		public void Dispose()
		{
			if (Channel != null)
				ChannelServices.UnregisterChannel(Channel);
			Channel = null;
		}
	}
}
