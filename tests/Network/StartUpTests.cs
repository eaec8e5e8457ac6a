using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Network.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void TheStartProgram_GoesThroughLoadingToTheWorldWithTheServersHero()
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            foreach (var arg in new[] { "Start.dll", "900", "", Path.Combine(AppContext.BaseDirectory, "device") })
                start.ArgumentList.Add(arg);
            start.Environment["GAME_DATA_DIR"] = dataDir;

            using (var process = Process.Start(start))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                Assert.Equal(0, process.ExitCode);
                Assert.Contains("POST /user/connectdevice/", output);
                Assert.Contains("GET /static/item_templates", output);
                Assert.Contains("POST /client/init/", output);
                Assert.Contains("screen: World", output);
                Assert.Contains("hero: Aldra, level 12", output);
                Assert.Contains("item 9003: Emberblade, level 1", output);
            }
            Directory.Delete(dataDir, true);
        }
    }
}
