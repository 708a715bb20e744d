/*
 * Starts stubs/printserver.py under python3 as a child process on port 8089 and blocks until a GET
 * on its root URL succeeds. Tests then use the helpers, which share one static HttpClient and
 * block on each call's Result: posting a generated PNG as a job, finding a job in the job list,
 * and calling the agent sign-in endpoint. Dispose kills that process and waits for it to exit.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace PELDERIX.ServerConnection.Tests
{
    /// <summary>
    /// Runs stubs/printserver.py, the stand-in print server, on the port that App.config names.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string Url = "http://localhost:8089";
        private static readonly HttpClient client = new HttpClient();
        private readonly Process process;

        public StandIn()
        {
            // The script path is quoted so a repository path containing spaces reaches python3 as
            // one argument.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(RepoRoot, "stubs", "printserver.py") + "\" 8089") { UseShellExecute = false, RedirectStandardError = true });
            // Reading stderr asynchronously keeps the pipe drained while the server runs.
            process.BeginErrorReadLine();
            // Connection errors while the server is still starting are swallowed by WaitFor until
            // the 10-second default runs out.
            WaitFor(() => client.GetAsync(Url).Result.IsSuccessStatusCode, "the stand-in to answer");
        }

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>Gives the stand-in a job: a small PNG for the printer, for the agent.</summary>
        public int AddJob(string printer, Guid agent)
        {
            var png = new MemoryStream();
            using (var bitmap = new Bitmap(120, 60))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.Black, 10, 10, 100, 40);
                // Produces a 120×60 white image with a black rectangle, written into the stream
                // before the bitmap is disposed.
                bitmap.Save(png, ImageFormat.Png);
            }
            var response = client.PostAsync(Url + "/jobs?printer=" + printer + "&agent=" + agent, new ByteArrayContent(png.ToArray())).Result;
            // A non-success status throws; otherwise the response body must be the new job's
            // integer id.
            return int.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        /// <summary>The job as the stand-in lists it, with its PrintedDT.</summary>
        public JObject Job(int id)
        {
            foreach (JObject job in JArray.Parse(client.GetStringAsync(Url + "/jobs").Result))
            {
                if ((int)job["Id"] == id) return job;
            }
            // No listed job has that id.
            return null;
        }

        /// <summary>Registers as the agent does, and returns the server's answer: Agent and AuthToken.</summary>
        public JObject SignIn(Guid agent)
        {
            return JObject.Parse(client.GetStringAsync(Url + "/api/agent3?token=" + agent).Result);
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            // The condition is polled every 200 ms, so the default 10 seconds gives about 50
            // tries.
            var until = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition()) return;
                }
                catch (Exception) when (DateTime.Now < until)
                {
                }
                // After the deadline, a false result raises TimeoutException, and an exception
                // from the condition is no longer caught, so it propagates.
                if (DateTime.Now >= until) throw new TimeoutException("Waited " + seconds + " s for " + what);
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
