using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

namespace API.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of App.config's schooldb connection, with
    /// src/schooldb.sql and data.sql, then adds the fee terms through SqlClient: terms 1 to 3 are
    /// the two months before this one and this month, term 4 is session 2's.
    /// </summary>
    public class StandIn : IDisposable
    {
        readonly Process process;

        public StandIn()
        {
            string tests = Folder(), root = Path.Combine(tests, "..", "..");
            string connection = ConfigurationManager.ConnectionStrings["schooldb"].ConnectionString;
            int port = int.Parse(new SqlConnectionStringBuilder(connection).DataSource.Split(',')[1]);
            process = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} \"{2}\" \"{3}\"",
                Path.Combine(root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll"), port,
                Path.Combine(root, "src", "schooldb.sql"), Path.Combine(tests, "data.sql"))) { UseShellExecute = false });
            // Polls up to 100 times, 300 ms apart. Once tries reaches 100 or the process has
            // exited, the filter fails, the SocketException propagates and the fixture fails.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException) when (tries < 100 && !process.HasExited)
                {
                    Thread.Sleep(300);
                }
            }
            using (var con = new SqlConnection(connection))
            using (var cmd = new SqlCommand("INSERT INTO FeeTermSchedule VALUES (1, @m0, 1, 1), (2, @m1, 1, 1), (3, @m2, 1, 1), (4, @m0, 1, 2)", con))
            {
                for (int i = 0; i < 3; i++)
                    cmd.Parameters.AddWithValue("@m" + i, Month(i - 2));
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public static string Month(int fromNow)
        {
            return DateTime.Now.AddMonths(fromNow).ToString("MMMM", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so paths resolve from
        /// the source tree rather than the output folder. Two levels up from tests/API.Tests is the
        /// root.
        /// </summary>
        static string Folder([CallerFilePath] string path = null)
        {
            return Path.GetDirectoryName(path);
        }

        public void Dispose()
        {
            // Waiting after the kill ensures the process has ended before the fixture is done.
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
