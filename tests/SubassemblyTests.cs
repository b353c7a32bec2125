/*
 * Runs the example program under mono in a throwaway folder and checks its exit code, its output
 * and the proxy DLL it leaves behind. The constructor copies the built example files into the
 * folder, Start runs one process and collects its streams, and Dispose deletes the folder. The
 * tests cover a first start, reuse and rebuild of the proxy by template write time, and three
 * broken setups.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The plug-in's static constructor runs once per process, so each test starts the example
// with mono in a fresh folder that holds the example's output and no proxy DLL.
public class SubassemblyTests : IDisposable {
    const string Values = " Bordstein_rechteckig_mit_Rinnsteinen 8e234ec821014bd885dd613a37dc1c97 10.5.604.0";

    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    string Template => Path.Combine(folder, "ProxyDllTemplate.tpl");
    string ProxyDll => Path.Combine(folder, "8e234ec821014bd885dd613a37dc1c97_Proxy.dll");

    public SubassemblyTests() {
        // The name of the folder above the test output folder is used as the build configuration,
        // so the example is copied from the same configuration.
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        string example = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "example", "bin", configuration, "net48");
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "Example.exe", "Example.exe.config", "Subassembly.dll", "ProxyDllTemplate.tpl" })
            File.Copy(Path.Combine(example, file), Path.Combine(folder, file));
    }

    public void Dispose() => Directory.Delete(folder, true);

    (int ExitCode, string Output, string Error) Start() {
        var start = new ProcessStartInfo("mono", Path.Combine(folder, "Example.exe")) {
            RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
        using Process process = Process.Start(start)!;
        // Stderr is read asynchronously while stdout is read to its end, so neither pipe can fill
        // up and stall the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    [Fact]
    public void FirstStartCompilesTheProxyAndForwardsEachCall() {
        var (exitCode, output, error) = Start();

        Assert.True(exitCode == 0, error);
        // Each call prints one line, in call order; RemoveEmptyEntries drops the empty entry after
        // the final newline.
        Assert.Equal(new[] { "GetLogicalNames" + Values, "GetInputParameters" + Values, "GetOutputParameters" + Values, "Draw" + Values },
            output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.True(File.Exists(ProxyDll));
    }

    [Fact]
    public void ProxyIsKeptUntilTemplateIsNewer() {
        Assert.Equal(0, Start().ExitCode);
        DateTime compiled = File.GetLastWriteTimeUtc(ProxyDll);

        Assert.Equal(0, Start().ExitCode);
        // An unchanged write time shows that the second start reused the proxy instead of
        // compiling it again.
        Assert.Equal(compiled, File.GetLastWriteTimeUtc(ProxyDll));

        File.WriteAllText(Template, File.ReadAllText(Template).Replace("\"Draw\"", "\"Redraw\""));
        // The template is edited and dated a minute after the proxy, so the next start must
        // rebuild; "Redraw" in the output proves the new proxy runs.
        File.SetLastWriteTimeUtc(Template, compiled.AddMinutes(1));
        var (exitCode, output, _) = Start();

        Assert.Equal(0, exitCode);
        Assert.Contains("Redraw" + Values, output);

        // With no template, the proxy that is already built still loads.
        File.Delete(Template);
        Assert.Contains("Redraw" + Values, Start().Output);
    }

    // Error paths

    [Fact]
    public void NoTemplateAndNoProxyFailsTypeInitialization() {
        File.Delete(Template);
        var (exitCode, _, error) = Start();

        Assert.NotEqual(0, exitCode);
        Assert.Contains("TypeInitializationException", error);
    }

    [Fact]
    public void ProxyClassUnderAnotherNameFailsWithItsCause() {
        // The template still compiles, but the class that is looked up is missing, so the failure
        // comes before any call prints.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("class %SubassemblyClassName_Proxy%", "class Other"));
        var (exitCode, output, error) = Start();

        Assert.NotEqual(0, exitCode);
        Assert.Equal("", output);
        Assert.Contains("TypeLoadException", error);
    }

    [Fact]
    public void TemplateThatDoesNotCompileIsReportedWithItsErrors() {
        // Dropping the semicolon breaks compilation; compiler error codes are reported and no
        // proxy is written.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%\";", "%Version_Proxy%\""));
        var (exitCode, _, error) = Start();

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Failed to compile assembly from source!", error);
        Assert.Matches(@"error CS\d{4}", error);
        Assert.False(File.Exists(ProxyDll));
    }
}
