/*
 * Drives the WinForms windows directly, reading and clicking their private controls through
 * reflection. One test starts the real program entry point on a thread of its own and follows the
 * switch from the first window to the second. Parallel runs are turned off because these tests
 * share Application.OpenForms, and the upgrade tests change the process-wide current directory.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormsTests
{
    /// <summary>
    /// GetField returns null for an unknown or non-private name, so a misspelt control name
    /// surfaces as a NullReferenceException, not as an assertion failure.
    /// </summary>
    internal static T Field<T>(object form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    [Fact]
    public void UpgradeWithoutImageAsksForItAndConnectsNothing()
    {
        using (var form = new Form2())
        {
            form.Show();
            // A port path that cannot exist shows that the missing image is reported before any
            // port is opened.
            Field<ComboBox>(form, "USBSerialPortsCB").Text = "/nonexistent/port";
            Field<Button>(form, "upgradeBt").PerformClick();
            Assert.Equal("Status : Unknown image file location", Field<Label>(form, "statusLb").Text);
            Assert.True(Field<Button>(form, "upgradeBt").Enabled);
            Assert.False(Field<System.Windows.Forms.Timer>(form, "progressTimer").Enabled);
        }
    }

    [Fact]
    public void PortListOpensWithNoneThenTheMachinesPorts()
    {
        using (var form = new Form2())
        {
            form.Show();
            var box = Field<ComboBox>(form, "USBSerialPortsCB");
            // The test expects opening the drop-down to refill the list.
            box.DroppedDown = true;
            string[] ports = SerialPort.GetPortNames();
            Assert.Equal(new[] { "NONE" }.Concat(ports), box.Items.Cast<string>());
            Assert.Equal(ports.Length > 0 ? ports[0] : "NONE", box.Text);
        }
    }

    static Form OpenForm<T>()
    {
        // Polls for up to 200 × 50 ms (about 10 s). The array copy lets the form list change on
        // the program thread while it is enumerated.
        for (int wait = 0; wait < 200; wait++, Thread.Sleep(50))
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                if (f is T && f.Visible) return f;
        throw new TimeoutException(typeof(T).Name + " did not open");
    }

    [Fact]
    public void NextOpensUpgradeWindowInPlaceAndClosingEitherWindowEndsTheProgram()
    {
        foreach (bool next in new[] { true, false })
        {
            // WinForms needs an STA thread, and the entry point blocks in its message loop until
            // the last window closes.
            var program = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            Form welcome = OpenForm<Form1>();
            // BeginInvoke runs the click on the thread that owns the window.
            welcome.BeginInvoke(new Action(() => Field<Button>(welcome, next ? "nextBt" : "closeBt").PerformClick()));
            if (next)
            {
                Form upgrade = OpenForm<Form2>();
                Assert.False(welcome.Visible);
                Assert.Equal(welcome.Location, upgrade.Location);
                upgrade.BeginInvoke(new Action(upgrade.Close));
            }
            // Within 10 s the program must return, after the welcome Close button or after closing
            // the upgrade window.
            Assert.True(program.Join(10000));
        }
    }
}
