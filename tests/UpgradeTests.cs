/*
 * Runs the whole Upgrade Firmware path over a pseudo-terminal. A Python script plays the board and
 * keeps each chip's flash as a file in a temporary folder. Part writes image text in the marker
 * format, WithBoard sets up and tears down the board and the form around a test body, and
 * AssertFlash compares a flash file byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

// Runs Upgrade Firmware against the board's stand-in (stubs/board.py); needs LD_PRELOAD of
// stubs/ptyioctl.so, as the README's test command sets it.
public class UpgradeTests
{
    /// <summary>
    /// A marker line with a hex offset, then rows of up to 16 hex bytes. For example, 0x1234 gives
    /// "@ AT45DB641E 1234", and 7000 bytes give 438 rows.
    /// </summary>
    static IEnumerable<string> Part(string chip, int offset, byte[] data)
    {
        yield return "@ " + chip + " " + offset.ToString("X");
        for (int i = 0; i < data.Length; i += 16)
            yield return string.Join(" ", data.Skip(i).Take(16).Select(b => b.ToString("X2")));
    }

    static void AssertFlash(string file, int size, int offset, byte[] data)
    {
        // Every byte outside the written range must read 0xFF.
        byte[] expected = Enumerable.Repeat((byte)0xFF, size).ToArray();
        data.CopyTo(expected, offset);
        Assert.True(expected.SequenceEqual(File.ReadAllBytes(file)), file);
    }

    // Serves the board's stand-in on a pseudo-terminal in a new folder, with its flash files there,
    // and runs a Form2 from workingFolder (stubs when null) with that port chosen.
    static void WithBoard(string workingFolder, Action<string, Form2> upgrade)
    {
        string stubs = AppDomain.CurrentDomain.BaseDirectory;
        // TrimEnd makes GetDirectoryName drop the last folder and not just a trailing slash.
        while (!Directory.Exists(Path.Combine(stubs, "stubs")))
            stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
        stubs = Path.Combine(stubs, "stubs");
        string oldDirectory = Directory.GetCurrentDirectory();
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        string port = Path.Combine(dir, "ttyBOARD");
        Process board = Process.Start(new ProcessStartInfo("python3", "board.py " + port + " " + dir)
            { WorkingDirectory = stubs, UseShellExecute = false });
        try
        {
            // Waits up to 100 × 50 ms for the script to create the port, then goes on either way.
            for (int wait = 0; !File.Exists(port) && wait < 100; wait++)
                Thread.Sleep(50);
            // The form loads its applet files relative to the current directory, so the folder
            // chosen here decides whether they are found.
            Directory.SetCurrentDirectory(workingFolder ?? stubs);
            using (var form = new Form2())
            {
                form.Show();
                FormsTests.Field<ComboBox>(form, "USBSerialPortsCB").Text = port;
                upgrade(dir, form);
            }
        }
        finally
        {
            // Runs even when an assertion fails, so the next test starts with the old directory
            // and no leftover board process.
            Directory.SetCurrentDirectory(oldDirectory);
            board.Kill();
            Directory.Delete(dir, true);
        }
    }

    static void Choose(Form2 form, string image)
    {
        // Sets the private image path directly, so no file dialog is needed.
        typeof(Form2).GetField("binaryFilePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, image);
    }

    [Fact]
    public void UpgradeWritesEveryImageByteAtItsMarkerOffset()
    {
        // A fixed seed gives the same image bytes on every run.
        var random = new Random(1);
        byte[] at45 = new byte[7000], mt25 = new byte[300];
        random.NextBytes(at45);
        random.NextBytes(mt25);

        // An AT45DB641E part longer than one RAM buffer, then an image that starts with MT25QL01G.
        foreach (bool withAt45 in new[] { true, false })
            WithBoard(null, (dir, form) =>
            {
                // Starts as all zeros, so the final check only passes if the flash file reads 0xFF
                // outside the written range.
                File.WriteAllBytes(Path.Combine(dir, "MT25QL01G.bin"), new byte[0x2000000]);
                string image = Path.Combine(dir, "image.txt");
                File.WriteAllLines(image, (withAt45 ? Part("AT45DB641E", 0x1234, at45) : new string[0])
                    .Concat(Part("MT25QL01G", 0x20000, mt25)));
                Choose(form, image);
                FormsTests.Field<Button>(form, "upgradeBt").PerformClick();
                Assert.Equal("Status : Ready", FormsTests.Field<Label>(form, "statusLb").Text);
                Assert.True(FormsTests.Field<Button>(form, "upgradeBt").Enabled);
                Assert.Equal(200, FormsTests.Field<int>(form, "progress"));
                if (withAt45)
                    AssertFlash(Path.Combine(dir, "AT45DB641E.bin"), 0x840000, 0x1234, at45);
                AssertFlash(Path.Combine(dir, "MT25QL01G.bin"), 0x2000000, 0x20000, mt25);
            });
    }

    [Fact]
    public void FailedUpgradeClosesThePortAndEnablesTheButtonAgain()
    {
        // Run from a folder without the applets: init-applet.bin is missing once the port is open.
        WithBoard(Path.GetTempPath(), (dir, form) =>
        {
            string image = Path.Combine(dir, "image.txt");
            File.WriteAllLines(image, Part("MT25QL01G", 0, new byte[16]));
            Choose(form, image);
            // An equal count of open descriptors afterwards shows that the port was closed even
            // though the click threw.
            int openFiles = Directory.GetFiles("/proc/self/fd").Length;
            // The click handler runs synchronously, so its exception reaches the test here.
            Assert.Throws<FileNotFoundException>(() => FormsTests.Field<Button>(form, "upgradeBt").PerformClick());
            Assert.Equal(openFiles, Directory.GetFiles("/proc/self/fd").Length);
            Assert.True(FormsTests.Field<Button>(form, "upgradeBt").Enabled);
            Assert.False(FormsTests.Field<System.Windows.Forms.Timer>(form, "progressTimer").Enabled);
        });
    }
}
