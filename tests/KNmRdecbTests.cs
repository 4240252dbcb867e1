/*
 * Runs each test against a live AppServerService host on its own port, reached through a KNmRdecb
 * bridge over net.tcp. The constructor opens the host and points the bridge at it, and Dispose
 * aborts the host. Helpers log in, store and read packets, and drop every server session to show
 * how the bridge recovers. The test bodies and helpers share the dataOut and error fields, and
 * each call overwrites them. Provider names carry the port because stored packets live in a static
 * dictionary that every host in the process shares.
 */
using AppServer;
using KNmRdecbBD;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Xunit;

public class KNmRdecbTests : IDisposable
{
    static int lastPort = 18600;
    /// <summary>
    /// xUnit makes a new instance for each test, so each one takes the next port, starting at
    /// 18601.
    /// </summary>
    readonly int port = Interlocked.Increment(ref lastPort);
    readonly string provider;
    readonly KNmRdecb bridge = new KNmRdecb();
    ServiceHost host;
    object dataOut;
    string error;

    public KNmRdecbTests()
    {
        provider = "provider" + port;
        host = AppServerService.Open(port);
        bridge.Set_Appserver("localhost:" + port, "KNmRdecbWCF");
    }

    public void Dispose()
    {
        host.Abort();
    }

    int Login(string password)
    {
        return bridge.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
    }

    // The server ends every session, then listens again on the same address.
    void DropSessions()
    {
        // Stored packets live in a static dictionary, so they survive the restart; per-session
        // state such as the logged-in user does not.
        host.Abort();
        host = AppServerService.Open(port);
    }

    object Store(string text)
    {
        object ownerData = "";
        int errorCount;
        return bridge.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(text), 0, out errorCount, ref ownerData);
    }

    string GetRecords(object parameters, string commandText, out int records, out object ownerData)
    {
        ownerData = "";
        // A Count of -1 returns every stored packet, because the server's Take uses the full count
        // when Count is not above zero.
        byte[] packet = (byte[])bridge.AS_GetRecords(provider, -1, out records, 0, commandText, ref parameters, ref ownerData);
        Assert.Equal("", parameters);
        return Encoding.UTF8.GetString(packet);
    }

    [Fact]
    public void LoginIsAcceptedRefusedOrReportsTheTransportFailure()
    {
        Assert.Equal(0, Login("secret"));
        Assert.Equal("ana", ((object[])dataOut)[0]);

        Assert.Equal(1, Login(""));
        Assert.Equal("User and password are required", error);

        // The call meets a dropped session, and the test expects 0, not the refusal code 1, with
        // dataOut set to 0 and the failure text in error.
        DropSessions();
        Assert.Equal(0, Login("secret"));
        Assert.Equal(0, dataOut);
        Assert.NotEmpty(error);
    }

    [Fact]
    public void DataProviderCallsReachTheServer()
    {
        Login("secret");
        Assert.Equal(DBNull.Value, Store("Ana;Luis"));
        Assert.Contains(provider, (string)bridge.AS_GetProviderNames());

        int records;
        object ownerData;
        Assert.Equal("Ana;Luis", GetRecords(DBNull.Value, null, out records, out ownerData));
        Assert.Equal(1, records);
        // The server echoes "command count:values", so a null command arrives as an empty string
        // and DBNull as one value that prints empty, giving " 1:".
        Assert.Equal(" 1:", ownerData);
        GetRecords(5, "select", out records, out ownerData);
        Assert.Equal("select 1:5", ownerData);
        GetRecords(new object[] { "a", "b" }, "select", out records, out ownerData);
        Assert.Equal("select 2:a,b", ownerData);

        Assert.Equal(provider + ":", bridge.AS_DataRequest(provider, DBNull.Value));
        Assert.Equal(provider + ":x,y", bridge.AS_DataRequest(provider, new object[] { "x", "y" }));
        object owner = "mine";
        Assert.Equal(provider + " params for mine", bridge.AS_GetParams(provider, ref owner));
        Assert.Equal("row", bridge.AS_RowRequest(provider, "row", 2, ref owner));
        Assert.Equal(provider + " request 2", owner);
        object parameters = 3;
        bridge.AS_Execute(provider, "update", ref parameters, ref owner);
        Assert.Equal(provider + " ran update with 3", owner);
    }

    [Fact]
    public void ALostSessionLogsInAgainAndRetriesOnce()
    {
        Login("secret");
        Store("Ana");
        int records;
        object ownerData;

        // The private field com holds the bridge's current channel, read before the drop so the
        // old channel's state can be checked afterwards.
        IClientChannel lost = (IClientChannel)typeof(KNmRdecb).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bridge);
        DropSessions();
        // The call fails on the dead session, and the bridge logs in again with the last
        // credentials and retries once, so the packet stored earlier is still read.
        Assert.Equal("Ana", GetRecords(DBNull.Value, "", out records, out ownerData));
        Assert.Equal(CommunicationState.Closed, lost.State);
        DropSessions();
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));

        // A refused login replaces the credentials the bridge keeps, so the retry's login after
        // the next drop is refused and its reason comes out as a COMException.
        Assert.Equal(1, Login(""));
        DropSessions();
        COMException refused = Assert.Throws<COMException>(() => GetRecords(DBNull.Value, "", out records, out ownerData));
        Assert.Equal("User and password are required", refused.Message);
    }

    [Fact]
    public void ServerCallsAnswerForTheSession()
    {
        Login("secret");
        Assert.Equal(0, bridge.EjecutarSQL(new object[] { "select name from t where id = ?", 7 }, out dataOut, out error));
        Assert.Equal(new object[] { "SELECT", 7 }, dataOut);
        Assert.Equal(1, bridge.EjecutarSQL(new object[] { " " }, out dataOut, out error));
        Assert.Equal("Empty statement", error);

        bridge.AsignaEmpresa(new object[] { "acme" });
        bridge.ActualizarSalidas("P01");
        Assert.Equal(1, bridge.Generic(new object[] { "x" }, out dataOut));
        // Company and program are kept per session, so Generic puts them before the input, giving
        // {acme, P01, x}, and returns the input's length of 1.
        Assert.Equal(new object[] { "acme", "P01", "x" }, dataOut);
        Assert.Equal(1, bridge.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "acme", "P01", "" }, dataOut);

        Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        bridge.BuscarPathProgramaArreglo(new object[] { "nomina" }, "a=1", "A", "u1", out dataOut);
        Assert.Equal(new object[] { "acme/A/u1/nomina?a=1" }, dataOut);
        Assert.Equal(2, bridge.GenerarRMT(new object[] { 1, 2 }));
    }

    [Fact]
    public void ALongProcessReportsItsProgressUntilDone()
    {
        Login("secret");
        Assert.Equal(0, bridge.procesar(new object[] { "a", "b", "c" }, out dataOut, out error));
        object id = ((object[])dataOut)[0];
        int calls = 0;
        object[] steps;
        do
        {
            Assert.Equal(0, bridge.progreso(new object[] { id }, out dataOut, out error));
            steps = (object[])dataOut;
            calls++;
        } while (!steps[0].Equals(steps[1]));
        Assert.Equal(3, calls);
    }

    [Fact]
    public void FailuresReachTheCallerAsTheCodeSays()
    {
        // Before login the server throws a FaultException, and the bridge raises it as a
        // COMException with the same message.
        COMException fault = Assert.Throws<COMException>(() => bridge.Generic(new object[] { "x" }, out dataOut));
        Assert.Equal("The session has not logged in", fault.Message);

        Login("secret");
        Assert.Throws<InvalidCastException>(() => bridge.Generic("x", out dataOut));
        Assert.Throws<InvalidCastException>(() => bridge.AS_DataRequest(provider, "x"));
        COMException wrapped = Assert.Throws<COMException>(() => bridge.GenerarRMT("x"));
        Assert.StartsWith("System.InvalidCastException", wrapped.Message);
    }

    [Fact]
    public void DisposeEndsTheSession()
    {
        Login("secret");
        bridge.Dispose();
        Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
    }
}
