/*
 * Connects one KNmIctel proxy and sends the SQL only when ProgramLogin returns 0, so a refused
 * login prints its code and error text and stops there. Each call's code, output items and error
 * go to the console, then the proxy is disposed.
 */
using System;
using KNmIctelBD;

namespace Example
{
    /// <summary>
    /// Does the COM client's part: connects, logs in and runs one SQL text.
    /// Arguments: host port user sql.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var proxy = new KNmIctel();
            proxy.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            int code = proxy.ProgramLogin(new object[] { args[2] }, out dataOut, out error);
            Print("ProgramLogin", code, dataOut, error);
            if (code == 0)
            {
                code = proxy.EjecutarSQL(new object[] { args[3] }, out dataOut, out error);
                Print("EjecutarSQL", code, dataOut, error);
            }
            proxy.Dispose();
        }

        private static void Print(string call, int code, object dataOut, string error)
        {
            Console.WriteLine(call + ": " + code);
            // A null or non-array output prints no items, as when a login over a dead channel
            // gives 0 for its output.
            foreach (var item in dataOut as object[] ?? new object[0])
                Console.WriteLine("  " + item);
            if (!string.IsNullOrEmpty(error))
                Console.WriteLine("  error: " + error);
        }
    }
}
