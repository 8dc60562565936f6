// Stand-in for the vendor CIU driver library: the driver. Each session it opens runs on a freshly
// simulated unit; every call is written as one line to CIU_<client>.log in LogDirectory.
namespace Keysight.UXM.Platform.CIU
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class CIUDriver : ICIUDriver
    {
        private readonly List<CIUManagement> sessions = new List<CIUManagement>();

        public CIUDriver(string clientName, params LoggingOptions[] logOptions)
        {
            this.ClientName = clientName;
        }

        public static string LogDirectory { get; set; }

        public static bool LimitLogFile { get; set; }

        public static uint MaximumLogFiles { get; set; }

        public static ulong MaximumLogFileSizeBytes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the unit's cards report a firmware mismatch at enumeration, until the unit reboots.
        /// </summary>
        public static bool FirmwareMismatch { get; set; }

        public string ClientName { get; }

        public bool CheckNetworkConnectivity { get; set; }

        public ICIUManagement CreateInstance(string address)
        {
            this.Log($"CreateInstance({address})");
            var session = new CIUManagement(this, address);
            this.sessions.Add(session);
            return session;
        }

        public void RemoveInstance(ICIUManagement instance)
        {
            this.Log($"RemoveInstance({instance.Address})");
            this.sessions.Remove(instance as CIUManagement);
        }

        public void ForceUnitReboot(string address, uint timeout)
        {
            this.Log($"ForceUnitReboot({address}, {timeout})");
            FirmwareMismatch = false;
            this.sessions.FindAll(s => s.Address == address).ForEach(s => s.Dispose());
        }

        /// <summary>
        /// Closes every session; the driver itself stays usable.
        /// </summary>
        public void Dispose()
        {
            this.Log("Dispose()");
            this.sessions.ForEach(s => s.Dispose());
            this.sessions.Clear();
        }

        internal void Log(string line)
        {
            Directory.CreateDirectory(LogDirectory);
            string file = Path.Combine(LogDirectory, $"CIU_{this.ClientName}.log");
            if (LimitLogFile && File.Exists(file) && (ulong)new FileInfo(file).Length >= MaximumLogFileSizeBytes)
            {
                // CIU_x.log becomes CIU_x.1.log, CIU_x.1.log becomes CIU_x.2.log and so on; at most
                // MaximumLogFiles files stay.
                for (uint i = MaximumLogFiles - 1; i > 0; i--)
                {
                    string older = Path.ChangeExtension(file, $"{i}.log");
                    if (File.Exists(older))
                    {
                        File.Move(older, Path.ChangeExtension(file, $"{i + 1}.log"), true);
                    }
                }

                File.Move(file, Path.ChangeExtension(file, "1.log"), true);
                File.Delete(Path.ChangeExtension(file, $"{MaximumLogFiles}.log"));
            }

            File.AppendAllText(file, $"{DateTime.Now:O} {line}{Environment.NewLine}");
        }
    }
}
