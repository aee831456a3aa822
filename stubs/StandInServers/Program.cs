// Stand-ins for two servers that the patcher talks to and that this repository does not hold:
//   service           the patcher service HiPatchService (another program): serves
//                     IPatcherServiceAPI over .NET Remoting on the IPC port HiPatchService and
//                     prints each call. Its executable is not named HiPatchService.exe, so
//                     updatepatcher's process check does not wait for it.
//   dispatch [PREFIX] the dispatch server (a game's server): listens with HttpListener on PREFIX
//                     (default: DispatchURL0 of HiPatchService.exe.config beside this program),
//                     answers 403 to a request whose hash is wrong, else prints it and answers OK.
using System;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Zenlefen.Patcher.Data;
using Zenlefen.Utilities;

namespace Zenlefen.StandIns
{
    public class PatcherServiceAPI : MarshalByRefObject, IPatcherServiceAPI
    {
        public void CheckForUpdatesNow(int productID)
        {
            Console.WriteLine("CheckForUpdatesNow(" + productID + ")");
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode == "service")
            {
                ChannelServices.RegisterChannel(new IpcServerChannel("HiPatchService"), false);
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(PatcherServiceAPI), "PatcherAPI", WellKnownObjectMode.Singleton);
                Console.WriteLine("Patcher service stand-in at ipc://HiPatchService/PatcherAPI");
                Thread.Sleep(Timeout.Infinite);
            }
            else if (mode == "dispatch")
            {
                string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HiPatchService.exe.config");
                RunDispatch(args.Length > 1 ? args[1] : ZenlefenConfigSettings.ReadSetting(config, "DispatchURL0"));
            }
            else
            {
                Console.Error.WriteLine("usage: ZenlefenStandIns.exe service | dispatch [URL prefix]");
                return 1;
            }
            return 0;
        }

        static void RunDispatch(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Dispatch stand-in listening on " + prefix);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int code = 200;
                string answer = "OK";
                try
                {
                    JObject json = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    Type type = typeof(HPPJ_BASE).Assembly.GetType("Zenlefen.Patcher.Data.HPPJ_" + (string)json["NAME"], true);
                    HPPJ_BASE request = (HPPJ_BASE)json.ToObject(type);
                    if (request.HashIsOK)
                    {
                        Console.WriteLine(request.ToString());
                    }
                    else
                    {
                        code = 403;
                        answer = "Bad hash";
                        Console.WriteLine("Refused " + request.NAME + ": bad hash");
                    }
                }
                catch (Exception ex)
                {
                    code = 400;
                    answer = ex.Message;
                    Console.WriteLine("Bad request: " + ex.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = code;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
