// Example.exe host:port user password: logs in to the application server, stores a data packet
// and reads it back, runs a statement and asks for the server's date.
using KNmRdecbBD;
using System;
using System.Text;

class Example
{
    static void Main(string[] args)
    {
        using (KNmRdecb bridge = new KNmRdecb())
        {
            // The address is host:port, and KNmRdecbWCF is the service name that the server's
            // endpoint listens on.
            bridge.Set_Appserver(args[0], "KNmRdecbWCF");
            object dataOut;
            string error;
            int login = bridge.ProgramLogin(new object[] { args[1], args[2] }, out dataOut, out error);
            // A return of 1 means the server refused the credentials and gave its reason in error.
            if (login == 1)
            {
                Console.WriteLine("Login refused: " + error);
                return;
            }
            Console.WriteLine("Login: " + String.Join(", ", (object[])dataOut));

            object ownerData = "";
            int errorCount, records;
            object applied = bridge.AS_ApplyUpdates("customers", Encoding.UTF8.GetBytes("Ana;Luis"), 0, out errorCount, ref ownerData);
            // A call with no result comes back as DBNull rather than null, so the output shows
            // Null.
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "Null" : applied) + ", errors " + errorCount);

            object parameters = DBNull.Value;
            // A Count of -1 asks for every stored packet, returned joined into one byte array,
            // with their number in records; DBNull parameters stand for none.
            byte[] packet = (byte[])bridge.AS_GetRecords("customers", -1, out records, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString(packet) + " (" + records + " packets)");

            int sql = bridge.EjecutarSQL(new object[] { "select name from customers where id = ?", 7 }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + String.Join(", ", (object[])dataOut));

            Console.WriteLine("BuscarFechaServidor: " + bridge.BuscarFechaServidor());
        }
    }
}
