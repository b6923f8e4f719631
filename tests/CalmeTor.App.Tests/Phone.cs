using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CalmeTor.App.Tests
{
    /// <summary>The app running on the Android host, driven through its screen as a user does.</summary>
    public sealed class Phone : IDisposable
    {
        private readonly Process _process;

        public Phone(string dataDirectory)
        {
            var host = typeof(Phone).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AndroidHost").Value;
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{dataDirectory}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            Screen = ReadScreen();
        }

        public string Screen { get; private set; }

        public static string NewDataDirectory() => Path.Combine(Path.GetTempPath(), "melvemex-phone-" + Guid.NewGuid().ToString("N"));

        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Screen = ReadScreen();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(10000))
                {
                    _process.Kill();
                }
            }
            _process.Dispose();
        }

        private string ReadScreen()
        {
            var screen = new StringBuilder();
            var read = _process.StandardOutput.ReadLineAsync();
            while (read.Wait(TimeSpan.FromSeconds(60)) && read.Result != null && read.Result != "> ")
            {
                screen.AppendLine(read.Result);
                read = _process.StandardOutput.ReadLineAsync();
            }
            return read.IsCompleted && read.Result == "> " ? screen.ToString() : throw new TimeoutException("Kein Bildschirm: " + screen);
        }
    }
}
