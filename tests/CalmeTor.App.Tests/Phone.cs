using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CalmeTor.Core.Database;

namespace CalmeTor.App.Tests
{
    /// <summary>The app running on the Android host, driven through its screen as a user does.</summary>
    public sealed class Phone : IDisposable
    {
        private readonly Process _process;

        public Phone(string dataDirectory, string options = "")
        {
            // The host path comes from the "AndroidHost" assembly metadata; Single throws if that
            // entry is missing or given twice.
            var host = typeof(Phone).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AndroidHost").Value;
            // The options are appended unquoted, so one string can carry several switches with
            // their values.
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{host}\" --data \"{dataDirectory}\" {options}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // The constructor blocks until the first prompt, so a new Phone always has a Screen.
            Screen = ReadScreen();
        }

        public string Screen { get; private set; }

        /// <summary>
        /// The "N" GUID keeps every directory unique, so tests running side by side never share a
        /// database.
        /// </summary>
        public static string NewDataDirectory() => Path.Combine(Path.GetTempPath(), "melvemex-phone-" + Guid.NewGuid().ToString("N"));

        /// <summary>A new data directory whose database, encrypted with the PIN, holds the rows.</summary>
        public static string SeededDataDirectory(string pin, params object[] rows)
        {
            var data = NewDataDirectory();
            using (var database = new DatabaseContext(Path.Combine(data, "app_database", DatabaseContext.DatabaseName)))
            {
                database.SetPin(pin);
                // The rows may be of mixed types; false inserts them without an enclosing
                // transaction.
                database.Connection.InsertAll(rows, false);
            }
            // Logout is static rather than part of the context, so it is called explicitly once
            // the database is closed.
            DatabaseContext.Logout();
            return data;
        }

        /// <summary>The rows of a table in the database of a data directory.</summary>
        public static List<T> Rows<T>(string dataDirectory, string pin) where T : new()
        {
            using var database = new DatabaseContext(Path.Combine(dataDirectory, "app_database", DatabaseContext.DatabaseName));
            database.Login(pin);
            var rows = database.Connection.Table<T>().ToList();
            DatabaseContext.Logout();
            return rows;
        }

        /// <summary>
        /// Every command must end in a prompt; otherwise ReadScreen throws after 60 seconds.
        /// </summary>
        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Screen = ReadScreen();
        }

        /// <summary>Looks at the screen until it shows the text (the app waits for a server).</summary>
        public string WaitFor(string text)
        {
            // At most 30 waits. The last screen is returned even if the text never appeared, so
            // callers assert on it.
            for (var i = 0; i < 30 && !Screen.Contains(text); i++)
            {
                Do("wait");
            }
            return Screen;
        }

        /// <summary>Taps the control that shows the text (a button, or the tappable area above the text).</summary>
        public string Tap(string text) => Do("tap " + Number(text));

        /// <summary>Types into the entry below a title.</summary>
        public string Type(string title, string text)
        {
            var lines = Lines();
            // The entry is the line right after the title, matched after trimming. A missing
            // title, or a title on the last line, makes First throw.
            var entry = lines.SkipWhile(l => l.Trim() != title).Skip(1).First();
            return Do($"type {NumberOf(entry)} {text}");
        }

        /// <summary>The number of the first control below a title that shows the text (or of the tappable area above the text).</summary>
        public int Below(string title, string text)
        {
            var tappable = 0;
            foreach (var line in Lines().SkipWhile(l => l.Trim() != title).Skip(1))
            {
                // Text on a line without a number belongs to the nearest numbered line above it,
                // or to 0 if there is none.
                tappable = NumberOf(line) > 0 ? NumberOf(line) : tappable;
                if (line.Contains(text))
                {
                    return tappable;
                }
            }
            throw new InvalidOperationException($"{text} ist unter {title} nicht zu sehen:\n{Screen}");
        }

        /// <summary>The number of the control that shows the text.</summary>
        public int Number(string text)
        {
            var tappable = 0;
            foreach (var line in Lines())
            {
                // A numbered line that shows the text wins outright.
                var number = NumberOf(line);
                if (number > 0 && line.Contains(text))
                {
                    return number;
                }
                // A "(antippen)" line claims the unnumbered text lines after it, up to the next
                // such line. Without a number, it resets the claim to 0.
                if (line.Contains("(antippen)"))
                {
                    tappable = number;
                }
                else if (line.Contains(text) && tappable > 0)
                {
                    return tappable;
                }
            }
            throw new InvalidOperationException($"{text} ist nicht zu sehen:\n{Screen}");
        }

        /// <summary>A phone whose app has the PIN set and shows the main menu.</summary>
        public static Phone AtMainMenu(string dataDirectory, string pin, string options = "")
        {
            var phone = new Phone(dataDirectory, options);
            // A new directory asks for the PIN twice, a seeded one only once.
            phone.Do("type 1 " + pin);
            if (phone.Screen.Contains("Bitte wiederholen Sie die PIN."))
            {
                phone.Do("type 1 " + pin);
            }
            phone.Tap("MelveMex App öffnen");
            return phone;
        }

        private string[] Lines() => Screen.Split('\n');

        private static int NumberOf(string line)
        {
            var trimmed = line.Trim();
            // "  [12] Einstellungen" gives 12. A line without a leading bracket, or without a
            // number in it, gives 0.
            return trimmed.StartsWith("[") && int.TryParse(trimmed.Substring(1, trimmed.IndexOf(']') - 1), out var number) ? number : 0;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                // The app gets up to 10 seconds to quit cleanly before the process is killed.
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
            // Lines are collected up to the "> " prompt, which is left out. Each line may take 60
            // seconds, and null means the app has exited.
            while (read.Wait(TimeSpan.FromSeconds(60)) && read.Result != null && read.Result != "> ")
            {
                screen.AppendLine(read.Result);
                read = _process.StandardOutput.ReadLineAsync();
            }
            // Only a seen prompt counts as a screen; a timeout or the end of output throws with
            // what was read so far.
            return read.IsCompleted && read.Result == "> " ? screen.ToString() : throw new TimeoutException("Kein Bildschirm: " + screen);
        }
    }
}
