// Stand-in for the application server that KNmRdecb talks to: the real one can't be had here.
// It hosts IKNmRdecbWCF with one service instance per session and answers from the requests,
// keeping its data in memory. Start: AppServer.exe PORT; it runs until its standard input ends.
using KNmRdecbBD.ServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace AppServer
{
    // Under Mono a FaultException's text reaches the client only with IncludeExceptionDetailInFaults.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IKNmRdecbWCF
    {
        // The stored data packets of each provider, shared by all sessions.
        static readonly Dictionary<string, List<byte[]>> providers = new Dictionary<string, List<byte[]>>();

        readonly string sessionId = Guid.NewGuid().ToString();
        readonly Dictionary<string, int[]> processes = new Dictionary<string, int[]>();
        string user, company = "", program = "";

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKNmRdecbWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmRdecbWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            while (Console.ReadLine() != null) { }
            host.Close();
        }

        void LoggedIn()
        {
            if (user == null) throw new FaultException("The session has not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length < 2 || String.IsNullOrEmpty(pDataIN[0] as string)
                || String.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "User and password are required";
                return 1;
            }
            user = (string)pDataIN[0];
            pDataOUT = new object[] { user, sessionId };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            lock (providers)
            {
                if (!providers.ContainsKey(ProviderName)) providers[ProviderName] = new List<byte[]>();
                providers[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            lock (providers) return String.Join(",", providers.Keys.OrderBy(name => name));
        }

        // Returns the provider's packets joined, the first Count of them when Count > 0, and in
        // OwnerData the command and parameters that came with the request.
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            List<byte[]> packets;
            lock (providers)
            {
                if (!providers.TryGetValue(ProviderName, out packets)) throw new FaultException("Unknown provider " + ProviderName);
                packets = packets.Take(Count > 0 ? Count : packets.Count).ToList();
            }
            RecsOut = packets.Count;
            OwnerData = (CommandText ?? "<null>") + " " + Params.Length + ":" + String.Join(",", Params);
            return packets.SelectMany(packet => packet).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return ProviderName + ":" + String.Join(",", Data);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return ProviderName + " params for " + OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            OwnerData = ProviderName + " request " + RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            OwnerData = ProviderName + " ran " + CommandText + " with " + Params;
        }

        // Hands back the session's company and program, then the input.
        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = new object[] { company, program }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            program = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(name => (object)(company + "/" + pStTipUsua + "/" + pStCodUsua + "/" + name + "?" + pStParams)).ToArray();
        }

        // The number of entries of the requested report.
        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        // Answers with the statement's command word and its values; there is no database here.
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pDataOUT = null;
            string statement = (Convert.ToString(pDataIN[0]) ?? "").Trim();
            if (statement.Length == 0)
            {
                pStError = "Empty statement";
                return 1;
            }
            pStError = "";
            pDataOUT = new object[] { statement.Split(' ')[0].ToUpperInvariant() }.Concat(pDataIN.Skip(1)).ToArray();
            return 0;
        }

        // Starts a process with a step for each input item; pDataOut holds its id.
        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            LoggedIn();
            string id = Guid.NewGuid().ToString();
            processes[id] = new int[] { 0, pDataIn.Length };
            pDataOut = new object[] { id };
            pStError = "";
            return 0;
        }

        // Moves the process {id} a step on; pDataOut holds the steps done and all its steps.
        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            LoggedIn();
            pDataOut = null;
            int[] steps;
            if (!processes.TryGetValue(Convert.ToString(pDataIn[0]), out steps))
            {
                pStError = "Unknown process " + pDataIn[0];
                return 1;
            }
            steps[0] = Math.Min(steps[0] + 1, steps[1]);
            pDataOut = new object[] { steps[0], steps[1] };
            pStError = "";
            return 0;
        }
    }
}
