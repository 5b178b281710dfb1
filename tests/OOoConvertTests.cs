// Runs the built OOoConvert.exe under mono as a user does, on the display that the tests run
// under (xvfb-run), and answers its message boxes with xdotool.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Each test gets its own temporary folder with an empty out folder inside it, and Dispose deletes
/// that folder afterwards. ConvertsADocument runs the program once and checks that the expected
/// file is written. The other tests use ShowsBoxAndEnds, which keeps pressing Return on a window
/// titled exactly OOoConvert until the program exits. It then requires exit code 0 and an out
/// folder that is still empty.
/// </summary>
public class OOoConvertTests : IDisposable
{
    /// <summary>
    /// The path of the program under test comes from the assembly metadata entry keyed Program, and
    /// Single throws unless exactly one such entry exists.
    /// </summary>
    static readonly string Program = typeof(OOoConvertTests).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Program").Value;
    readonly string dir = Directory.CreateTempSubdirectory().FullName;
    readonly string outdir;

    public OOoConvertTests()
    {
        outdir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
    }

    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    string Source(string name)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllText(path, "A short note.\n");
        return path;
    }

    static Process Run(string command, params string[] args)
    {
        var start = new ProcessStartInfo(command, args);
        start.RedirectStandardOutput = true;
        return Process.Start(start);
    }

    static void EndsWithZero(Process program)
    {
        try
        {
            Assert.True(program.WaitForExit(60000), "the program hung");
            Assert.Equal(0, program.ExitCode);
        }
        finally
        {
            // Kill runs even when an assertion fails, so a hung program is ended after the 60
            // second wait.
            program.Kill(true);
        }
    }

    // The box must show, OK must end the program with exit code 0, and nothing may be written.
    void ShowsBoxAndEnds(string exe, params string[] args)
    {
        using Process program = Run("mono", new[] { exe }.Concat(args).ToArray());
        bool shown = false;
        // This polls every 500 ms for at most 60 seconds, and shown becomes true once any xdotool
        // run ends with 0, which it does only after finding the window.
        for (DateTime end = DateTime.Now.AddSeconds(60); !program.HasExited && DateTime.Now < end; Thread.Sleep(500))
        {
            using Process press = Run("xdotool", "search", "--name", "^OOoConvert$", "windowfocus", "key", "Return");
            press.WaitForExit();
            shown |= press.ExitCode == 0;
        }
        Assert.True(shown, "no OOoConvert box");
        EndsWithZero(program);
        Assert.Empty(Directory.GetFileSystemEntries(outdir));
    }

    /// <summary>
    /// Only the last extension is replaced: notes.txt.txt with PDF is expected as notes.txt.PDF.
    /// </summary>
    [Theory]
    [InlineData("notes.txt.txt", "PDF", "notes.txt.PDF", "%PDF")]
    [InlineData("notes", "doc", "notes.doc", "\u00D0\u00CF\u0011\u00E0")]
    [InlineData("notes.txt", "html", "notes.html", "<html")]
    [InlineData("notes.txt", "rtf", "notes.rtf", "{\\rtf")]
    public void ConvertsADocument(string name, string totype, string target, string content)
    {
        using Process program = Run("mono", Program, Source(name), outdir, totype);
        EndsWithZero(program);
        // Latin1 turns each byte into one char, so binary signatures such as the doc header are
        // compared byte for byte.
        string made = Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(outdir, target)));
        Assert.Contains(content, made);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    public void ChecksTheArguments(string fromfile)
    {
        string[] args = { fromfile, outdir, "pdf" };
        // For null the first element is dropped, so the program gets only outdir and pdf.
        ShowsBoxAndEnds(Program, fromfile == null ? args[1..] : args);
    }

    // A missing fromfile cannot be opened, no filter stores "xyz", and a program alone in its
    // folder finds no automation server.
    [Theory]
    [InlineData("missing.txt", "pdf", false)]
    [InlineData("notes.txt", "xyz", false)]
    [InlineData("notes.txt", "pdf", true)]
    public void ReportsAFailure(string name, string totype, bool alone)
    {
        Source("notes.txt");
        // The copy sits alone in the temporary folder, away from the files beside the built
        // program.
        string exe = alone ? Path.Combine(dir, "OOoConvert.exe") : Program;
        if (alone)
        {
            File.Copy(Program, exe);
        }
        ShowsBoxAndEnds(exe, Path.Combine(dir, name), outdir, totype);
    }
}
