/*
 * Flashes a firmware image over a serial port through a monitor program on the target.
 * upgradeBt_Click opens a Monitor, loads and runs two init applets, then uses r1290Flash to erase
 * 33554432 bytes of MT25QL01G flash and stream the hex-text image into the chip each marker line
 * selects, in ramBufferSize chunks. Monitor sends text commands ending in '#' and sends binary
 * data by XMODEM with CRC, while r1290Flash drives applets through words in memory at 0x20000000.
 * All work runs on the UI thread, so Application.DoEvents calls keep the window and progressTimer
 * alive, and the timer copies the shared progress field into the bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using System.IO;
using System.IO.Ports;

namespace WindowsFormsApplication1
{
    public partial class Form2 : Form
    {
        /// <summary>
        /// Points out of progressPb's Maximum of 200: erasing adds up to 100 and writing up to 100.
        /// progressTimer_Tick reads it.
        /// </summary>
        int progress;
        /// <summary>
        /// Full path from the open dialog. It stays null until a file is chosen, and in that case
        /// upgradeBt_Click stops early.
        /// </summary>
        string binaryFilePath;

        public Form2()
        {
            InitializeComponent();
            // Appends Major.Minor.Build of the executing assembly to the title.
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
            this.Text = this.Text + " v. " + version;
        }

        private partial class Monitor
        {
            /// <summary>
            /// Milliseconds of consecutive failed reads allowed. Each failure counts as one
            /// ReadTimeout of 100 ms, so the 51st timeout in a row rethrows.
            /// </summary>
            const int MONITOR_TIMEOUT = 5000;
            private SerialPort port;

            /// <summary>
            /// Opens with 8 data bits, no parity and one stop bit. Exceptions from creating or
            /// opening the port are caught here, and later reads then fail and count against
            /// MONITOR_TIMEOUT.
            /// </summary>
            public Monitor(string com, int baudrate)
            {
                try
                {
                    port = new SerialPort(com, baudrate, Parity.None, 8, StopBits.One);
                    // Short timeouts let the read loops poll in 100 ms steps and add each step to
                    // the failure count.
                    port.ReadTimeout = 100;
                    port.WriteTimeout = 100;
                    port.Open();
                }
                catch
                {
                }

            }

            /// <summary>
            /// Sends "N#" and waits for a two-byte reply whose content is not checked. Partial
            /// reads are stored at offset c, and each successful read resets the failure count l.
            /// </summary>
            public void setNormalMode()
            {
                string cmd;
                int c = 0;
                int l = 0;
                Byte[] line = new byte[2];
                cmd = "N#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
                while (c < 2)
                {
                    try
                    {
                        c += port.Read(line, c, 2 - c);
                        l = 0;
                    }
                    catch
                    {
                        l += port.ReadTimeout;
                        if (l > MONITOR_TIMEOUT)
                            throw;
                    }
                }
            }

            /// <summary>
            /// The command is W, then address and value as eight uppercase hex digits each, then
            /// '#'; for example, writeWord(0x0030000C, 1) sends W0030000C,00000001#. No reply is
            /// read.
            /// </summary>
            public void writeWord(uint address, uint value)
            {
                string cmd;
                cmd = "W" + address.ToString("X8") + "," + value.ToString("X8") + "#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
            }
            /// <summary>
            /// Sends w&lt;address&gt;,4# and reads four reply bytes, least significant first: bytes
            /// 01 02 03 04 give 0x04030201.
            /// </summary>
            public uint readWord(uint address)
            {
                string cmd;
                int c = 0;
                int l = 0;
                Byte[] line = new byte[4];
                cmd = "w" + address.ToString("X8") + "," + 4 + "#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
                while (c < 4)
                {
                    try
                    {
                        c += port.Read(line, c, 4 - c);
                        l = 0;
                    }
                    catch
                    {
                        l += port.ReadTimeout;
                        if (l > MONITOR_TIMEOUT)
                            throw;
                    }
                }
                return ((uint)line[3] << 24) + ((uint)line[2] << 16) + ((uint)line[1] << 8) + (uint)line[0];
            }
            /// <summary>
            /// Announces the transfer with S&lt;address&gt;,&lt;length&gt;#, both as eight hex
            /// digits, then drops incoming bytes until the receiver sends 'C' to start XMODEM-CRC.
            /// </summary>
            public void sendFile(Byte[] buffer, uint address, int length)
            {
                string cmd;
                int l = 0;
                Byte[] c = new Byte[1];
                cmd = "S" + address.ToString("X8") + "," + length.ToString("X8") + "#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
                do
                {
                    try
                    {
                        port.Read(c, 0, 1);
                        l = 0;
                    }
                    catch
                    {
                        l += port.ReadTimeout;
                        if (l > MONITOR_TIMEOUT)
                            throw;
                    }
                }
                while (c[0] != 'C');

                int remaining = 0;
                Byte blocknr = 0;
                // Packet layout is SOH 0x01, block number, its complement, 128 data bytes, then
                // two CRC bytes, 133 bytes in all.
                byte[] b = new byte[128 + 5];
                Byte[] crc = new Byte[2];
                while (remaining < length)
                {
                    // Block numbers start at 1, and the byte wraps from 255 to 0.
                    blocknr++;
                    b[0] = 0x01;
                    b[1] = blocknr;
                    b[2] = (byte)~blocknr;
                    // Bytes past length are padded with zeros. For example, length 300 sends three
                    // blocks, the last with 44 data bytes and 84 zeros.
                    for (int i = 0; i < 128; i++)
                        if (remaining + i < length) b[3 + i] = buffer[remaining + i]; else b[3 + i] = 0;
                    // The CRC covers only the 128 data bytes. crc[1] is stored before crc[0],
                    // which puts the high byte first on a little-endian machine.
                    crc = BitConverter.GetBytes(crc16(b, 3, 128));
                    b[b.Length - 1] = crc[0];
                    b[b.Length - 2] = crc[1];
                    // Resends the same packet until the reply byte is ACK 0x06. Any other byte, or
                    // a timeout, repeats the write, and remaining advances by 128 only on ACK.
                    do
                    {
                        try
                        {
                            port.Write(b, 0, b.Length);
                            port.Read(c, 0, 1);
                            l = 0;
                            if (c[0] == 0x06)
                            {
                                remaining += 128;
                                break;
                            }
                        }
                        catch
                        {
                            l += port.ReadTimeout;
                            if (l > MONITOR_TIMEOUT)
                                throw;
                        }
                    }
                    while (true);
                }
                // After the last block, EOT (0x04) must also be ACKed. With length 0, only EOT is
                // sent. c still holds the last block's ACK, so it is cleared first: a timed-out read
                // must not pass for the EOT's ACK.
                b[0] = 0x04;
                port.Write(b, 0, 1);
                c[0] = 0;
                do
                {
                    try
                    {
                        port.Read(c, 0, 1);
                        l = 0;
                    }
                    catch
                    {
                        l += port.ReadTimeout;
                        if (l > MONITOR_TIMEOUT)
                            throw;
                    }
                }
                while (c[0] != 0x06);
            }
            /// <summary>
            /// Sends G&lt;address&gt;# to run code at that address and waits for ACK 0x06. Callers
            /// read the applet's result words only after this returns.
            /// </summary>
            public void go(uint address)
            {
                string cmd;
                int l = 0;
                Byte[] c = new Byte[1];
                cmd = "G" + address.ToString("X8") + "#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
                do
                {
                    try
                    {
                        port.Read(c, 0, 1);
                        l = 0;
                    }
                    catch
                    {
                        l += port.ReadTimeout;
                        if (l > MONITOR_TIMEOUT)
                            throw;
                    }
                }
                while (c[0] != 0x06);
            }
            /// <summary>
            /// Sends the same G command but reads no reply and only sleeps one second.
            /// upgradeBt_Click calls it just before closing the port and reopening it at 460800
            /// baud.
            /// </summary>
            public void goAndWait(uint address)
            {
                string cmd;
                cmd = "G" + address.ToString("X8") + "#";
                try
                {
                    port.Write(cmd);
                }
                catch
                {
                }
                System.Threading.Thread.Sleep(1000);
            }

            /// <summary>
            /// Errors from closing are caught, including for a port that never opened.
            /// </summary>
            public void Close()
            {
                try
                {
                    port.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Drives flash applets through words from 536870912 (0x20000000) onward: +4 holds the
        /// command or status, +8 an error code, and +12 to +20 the arguments and results. A
        /// finished command leaves the bitwise complement of its code at +4: write 2 becomes
        /// 0xFFFFFFFD and buffer erase 8 becomes 0xFFFFFFF7. The inits write 0 there and expect
        /// 0xFFFFFFFF. Mismatches are only printed to the console.
        /// </summary>
        private class r1290Flash
        {
            /// <summary>
            /// At most one flag is true, because each init sets its own flag and clears the other.
            /// upgradeBt_Click uses the flags to skip an init that is already in place.
            /// </summary>
            bool at45db641eEnabled;
            bool mt25ql01gEnabled;

            /// <summary>
            /// Address and size of the RAM area the active applet reports for staging data. write
            /// sends each chunk there, so these are only valid after one of the inits.
            /// </summary>
            int _ramBufferSize;
            uint _ramBufferOffset;

            Monitor monitor;

            public bool at45db641e { get { return at45db641eEnabled; } }
            public bool mt25ql01g { get { return mt25ql01gEnabled; } }
            public int ramBufferSize { get { return _ramBufferSize; } }

            public r1290Flash(Monitor mon)
            {
                at45db641eEnabled = false;
                mt25ql01gEnabled = false;
                monitor = mon;
            }
            /// <summary>
            /// Loads the applet at 0x20000000, replacing any applet the other init loaded there,
            /// and go(536870912) runs it. Afterwards it reads back the staging area the applet
            /// reports, expected at 0x20007DF4.
            /// </summary>
            public void at45db641eInit()
            {
                byte[] fileBuffer = File.ReadAllBytes("./at45db641e-init-applet.bin");
                monitor.sendFile(fileBuffer, 0x20000000, fileBuffer.Length);
                monitor.writeWord(536870916, 0x00000000);          // Reset Init Status register
                monitor.writeWord(536870924, 1);                // Command #1 : init AT45DB641E
                monitor.writeWord(536870928, 0x00000000);          // 'ram buffer offset' reset
                monitor.writeWord(536870932, 0x00000000);          // 'ram buffer size' reset
                monitor.go(536870912);                      // Execute
                if (monitor.readWord(536870916) != 0xFFFFFFFF) System.Console.WriteLine("Error : Init Command not completed!");
                if (monitor.readWord(536870920) != 0x00000000) System.Console.WriteLine("Error : Init Command  failed!");
                if (monitor.readWord(536870924) != 0x00840000) System.Console.WriteLine("Error : Init Command  failed!");        // should be 8650752
                _ramBufferOffset = monitor.readWord(536870928);
                if (_ramBufferOffset != 0x20007DF4) System.Console.WriteLine("Error : Init Command  failed!");
                _ramBufferSize = (int)monitor.readWord(536870932);
                if (_ramBufferSize != 0x18C0) System.Console.WriteLine("Error : Init Command  failed!");       // should be 6336
                at45db641eEnabled = true;
                mt25ql01gEnabled = false;
            }
            /// <summary>
            /// Same sequence as at45db641eInit with the MT25QL01G applet. The expected result at
            /// +12, 0x02000000, equals the 33554432 bytes the erase loop in upgradeBt_Click covers,
            /// and the expected buffer is 0x40000 (262144) bytes.
            /// </summary>
            public void mt25ql01gInit()
            {
                byte[] fileBuffer = File.ReadAllBytes("./mt25ql01g-init-applet.bin");
                monitor.sendFile(fileBuffer, 0x20000000, fileBuffer.Length);
                monitor.writeWord(536870916, 0x00000000);          // Reset Init Status register
                monitor.writeWord(536870924, 1);                // Command #1 : init MT25QL01G
                monitor.writeWord(536870928, 0x00000000);          // 'ram buffer offset' reset
                monitor.writeWord(536870932, 0x00000000);          // 'ram buffer size' reset
                monitor.go(536870912);                      // Execute
                if (monitor.readWord(536870916) != 0xFFFFFFFF) System.Console.WriteLine("Error : Init Command not completed!");
                if (monitor.readWord(536870920) != 0x00000000) System.Console.WriteLine("Error : Init Command  failed!");
                if (monitor.readWord(536870924) != 0x02000000) System.Console.WriteLine("Error : Init Command  failed!");
                _ramBufferOffset = monitor.readWord(536870928);
                if (_ramBufferOffset != 0x20008A74) System.Console.WriteLine("Error : Init Command  failed!");
                _ramBufferSize = (int)monitor.readWord(536870932);
                if (_ramBufferSize != 0x40000) System.Console.WriteLine("Error : Init Command  failed!");
                at45db641eEnabled = false;
                mt25ql01gEnabled = true;
            }

            /// <summary>
            /// Copies length bytes into the staging area by XMODEM, then has the applet program
            /// them at flashOffset. Callers keep length within ramBufferSize. A result at +12 other
            /// than length is reported as discarded bytes.
            /// </summary>
            public void write(uint flashOffset, byte[] buffer, int length)
            {
                monitor.sendFile(buffer, _ramBufferOffset, length);
                monitor.writeWord(536870916, 0x00000002);          // Command : write
                monitor.writeWord(536870924, _ramBufferOffset);           // source offset
                monitor.writeWord(536870928, (uint)length);       // length
                monitor.writeWord(536870932, flashOffset);          // destitination offset
                monitor.go(536870912);                      // Execute
                if (monitor.readWord(536870916) != 0xFFFFFFFD) System.Console.WriteLine("Error : Write Command not completed!");
                if (monitor.readWord(536870920) != 0x00000000) System.Console.WriteLine("Error : Write Command failed!");
                if (monitor.readWord(536870924) != (uint)length) System.Console.WriteLine("Error : bytes have been discarded!");
            }

            /// <summary>
            /// Erases the region at flashOffset and returns the byte count the applet reports at
            /// +12. The caller advances flashOffset by that count.
            /// </summary>
            public uint bufferErase(uint flashOffset)
            {
                monitor.writeWord(536870916, 0x00000008);          // Command : buffer erase
                monitor.writeWord(536870924, flashOffset);          // destitination offset
                monitor.go(536870912);                      // Execute
                if (monitor.readWord(536870916) != 0xFFFFFFF7) System.Console.WriteLine("Error : Write Command not completed!");
                if (monitor.readWord(536870920) != 0x00000000) System.Console.WriteLine("Error : Write Command failed!");
                uint sizeErased = monitor.readWord(536870924);
                return sizeErased;
            }
            /// <summary>
            /// Command 1 takes no offset argument and expects 0xFFFFFFFE on completion.
            /// </summary>
            public void fullErase()
            {
                monitor.writeWord(536870916, 0x00000001);          // Command : full erase
                monitor.go(536870912);                      // Execute
                if (monitor.readWord(536870916) != 0xFFFFFFFE) System.Console.WriteLine("Error : Write Command not completed!");
                if (monitor.readWord(536870920) != 0x00000000) System.Console.WriteLine("Error : Write Command failed!");
            }
        }
        /// <summary>
        /// Counts the data bytes in the image so that write progress can be scaled. Each non-marker
        /// line adds its number of space-separated fields, split into at most 16, so a line of 16
        /// bytes adds 16.
        /// </summary>
        private int bintxtSize(string filename)
        {
            int count = 0;
            using (StreamReader sr = File.OpenText(filename))
            {
                string s = "";
                char[] delimiters = new char[] { ' ' };

                while ((s = sr.ReadLine()) != null)
                {
                    if (!s.StartsWith("@ AT45DB641E ") && !s.StartsWith("@ MT25QL01G "))
                        count += s.Split(delimiters, 16).Length;
                }
            }
            return count;
        }

        /// <summary>
        /// Without a chosen file, only the status text changes.
        /// </summary>
        private void upgradeBt_Click(object sender, EventArgs e)
        {
            if (binaryFilePath == null)
            {
                statusLb.Text = "Status : Unknown image file location";
                return;
            }

            // The button stays disabled until the finally block, so DoEvents cannot start a second
            // upgrade. The timer starts updating the bar.
            upgradeBt.Enabled = false;
            progressTimer.Enabled = true;
            progress = 0;

            int txtSize = bintxtSize(binaryFilePath);

            progressPb.Value = 0;
            // Replaces the designer value with 100 points for erasing plus 100 for writing.
            progressPb.Maximum = 200;
            statusLb.Text = "Status : Upgrading...";

            // Repaints the status label before the blocking serial work starts.
            Application.DoEvents();

            string comPort = USBSerialPortsCB.Text;

            // Starts at 115200 baud. The port name is the combo box text, which can be NONE.
            Monitor monitor = new Monitor(comPort, 115200);     // Connect to Monitor (XMODEM/115200)
            try
            {
                monitor.setNormalMode();
                // A mismatch is only printed, and the upgrade continues.
                if (monitor.readWord(0xFFFFF240) != 0x819A05A1) Console.WriteLine("R1290I not found!");

                byte[] fileBuffer = File.ReadAllBytes("./init-applet.bin");
                // The first applet goes to 0x00300000 and uses the same word layout as r1290Flash:
                // status at +4, error at +8, command at +12, then flags.
                monitor.sendFile(fileBuffer, 0x00300000, fileBuffer.Length);
                monitor.writeWord(0x00300004, 0);                   // Reset Init Status register
                monitor.writeWord(0x0030000C, 1);                   // Command #1 : init BIG flash NVM SRAM
                monitor.writeWord(0x00300010, 0);                   // 'initialized' flag reset
                monitor.writeWord(0x00300014, 0);                   // 'tcmb' flag reset
                monitor.writeWord(0x00300018, 0);                   // 'extram' flag reset
                monitor.writeWord(0x0030001C, 0);                   // 'totalmem' reset
                // Uses goAndWait rather than go, so no ACK is read at this rate. The port is
                // reopened at 460800 before the status words are checked.
                monitor.goAndWait(0x00300000);                      // Execute

                monitor.Close();
                monitor = new Monitor(comPort, 460800);
                if (monitor.readWord(0x00300004) != 0xffffffff) Console.WriteLine("Error : Init Command not completed!");
                if (monitor.readWord(0x00300008) != 0) Console.WriteLine("Error : Init Command  failed!");

                // Second applet at the same address, this time with the extram flag set and
                // totalmem 32. It is started with go, so its ACK is awaited.
                fileBuffer = File.ReadAllBytes("./extram-init-applet.bin");
                monitor.sendFile(fileBuffer, 0x00300000, fileBuffer.Length);
                monitor.writeWord(0x00300004, 0x00000000);          // Reset Init Status register
                monitor.writeWord(0x0030000C, 1);                   // Command #1 : init BIG flash NVM SRAM
                monitor.writeWord(0x00300010, 0);                   // 'initialized' flag reset
                monitor.writeWord(0x00300014, 0);                   // 'tcmb' flag reset
                monitor.writeWord(0x00300018, 1);                   // 'extram' flag
                monitor.writeWord(0x0030001C, 32);                  // 'totalmem'
                monitor.writeWord(0x00300020, 0);
                monitor.go(0x00300000);

                if (monitor.readWord(0x00300004) != 0xffffffff) Console.WriteLine("Error : Init Command not completed!");
                if (monitor.readWord(0x00300008) != 0) Console.WriteLine("Error : Init Command  failed!");

                // r1290Flash shares this Monitor, so the port stays open until the finally block
                // closes it.
                r1290Flash r1290flash = new r1290Flash(monitor);

                // Sized for the MT25QL01G after its init below, and replaced by a ramBufferSize array
                // whenever a marker line switches chip.
                byte[] buffer;

                uint flashOffset;
                int i=0;
                // Remainder carried between erase steps so that fractional points are not lost.
                long tempProgress = 0;

                // The MT25QL01G init runs first because the erase loop below works on that chip.
                r1290flash.mt25ql01gInit();
                buffer = new byte[r1290flash.ramBufferSize];
                // Erases 33554432 bytes in the step sizes bufferErase returns. Each step adds
                // (i*100)/33554432 points plus the carried remainder. With 65536-byte steps, each
                // step adds 6553600 to tempProgress, the sixth crosses 33554432 and adds one
                // point, and 512 steps add exactly 100.
                for (flashOffset = 0; flashOffset < 33554432; flashOffset += (uint)i)
                {
                    Application.DoEvents();
                    i=(int)r1290flash.bufferErase(flashOffset);
                    tempProgress += (i * 100) % 33554432;
                    Interlocked.Add(ref progress, (int)((((i * 100) / 33554432) + (tempProgress / 33554432))));
                    tempProgress %= 33554432;
                    Console.WriteLine(progress);
                }
                // The same carried-remainder scheme applies to writes, scaled by txtSize. Writing
                // as many bytes as bintxtSize counted adds 100 more points.
                long currProgress = 0;
                flashOffset = 0;
                i = 0;
                using (StreamReader sr = File.OpenText(binaryFilePath))
                {
                    string s = "";
                    char[] delimiters = new char[] { ' ' };


                    while ((s = sr.ReadLine()) != null)
                    {
                        Application.DoEvents();
                        // Marker line: flushes pending bytes to the current offset and switches
                        // chip only if needed. It then takes the new offset from the hex after the
                        // prefix, so "@ AT45DB641E 1000" gives 0x1000.
                        if (s.StartsWith("@ AT45DB641E "))
                        {
                            // Save local buffer & start new
                            if (i!=0)
                            {
                                r1290flash.write(flashOffset, buffer, i);
                                flashOffset += (uint)i;
                                currProgress += ((i * 100) % txtSize);
                                Interlocked.Add(ref progress, (int)((((i * 100) / txtSize) + (currProgress / txtSize))));
                                currProgress %= txtSize;
                                i = 0;
                            }
                            // The init reloads the applet and can change ramBufferSize, so the
                            // buffer is reallocated. Pending bytes were written first because the
                            // old buffer is dropped here.
                            if (r1290flash.at45db641e == false)
                            {
                                r1290flash.at45db641eInit();
                                buffer = new byte[r1290flash.ramBufferSize];
                            }
                            flashOffset = Convert.ToUInt32(s.Substring("@ AT45DB641E ".Length), 16);
                        }
                        else if (s.StartsWith("@ MT25QL01G "))
                        {
                        
                            // Save local buffer & start new
                            if (i!=0)
                            {
                                r1290flash.write(flashOffset, buffer, i);
                                flashOffset += (uint)i;
                                currProgress += ((i * 100) % txtSize);
                                Interlocked.Add(ref progress, (int)((((i * 100) / txtSize) + (currProgress / txtSize))));
                                currProgress %=txtSize;
                                i = 0;
                            }
                            // Same switch for the MT25QL01G. The offset set just below replaces
                            // the position reached by the flush.
                            if (r1290flash.mt25ql01g == false)
                            {
                                r1290flash.mt25ql01gInit();
                                buffer = new byte[r1290flash.ramBufferSize];
                            }
                            flashOffset = Convert.ToUInt32(s.Substring("@ MT25QL01G ".Length), 16);
                        }
                        else
                        {
                            // Data line: up to 16 space-separated hex bytes are appended at index
                            // i.
                            string[] stringarray = s.Split(delimiters, 16);
                            for (int x = 0; x < stringarray.Length; x++)
                            {
                                buffer[i + x] = Convert.ToByte(stringarray[x], 16);
                            }
                            i += stringarray.Length;
                            // Writes once fewer than 16 bytes remain free, so the next full line
                            // still fits. With the 6336-byte AT45DB641E buffer the limit is 6320:
                            // 395 full lines reach exactly 6320 and wait, and the 396th fills 6336
                            // and is written.
                            if (i > r1290flash.ramBufferSize - 16)
                            {
                                r1290flash.write(flashOffset, buffer, i);
                                // Advancing by the bytes written makes the next chunk follow on
                                // directly in flash.
                                flashOffset += (uint)i;
                                currProgress += ((i * 100) % txtSize);
                                Interlocked.Add(ref progress, (int)((((i * 100) / txtSize) + (currProgress / txtSize))));
                                currProgress %= txtSize;
                                i = 0;
                            }
                        }
                    }

                    //flush buffer 
                    if (i != 0)
                    {
                        // Writes the bytes left after the last line to the chip that is active.
                        r1290flash.write(flashOffset, buffer, i);
                        flashOffset += (uint)i;
                        currProgress += ((i * 100) % txtSize);
                        Interlocked.Add(ref progress, (int)((((i * 100) / txtSize) + (currProgress / txtSize))));
                        currProgress = currProgress % txtSize;
                        i = 0;
                    }
                }

                // Reached only if no exception escaped; otherwise the status still reads
                // Upgrading...
                statusLb.Text = "Status : Ready";
                Application.DoEvents();
            }
            finally
            {
                // Also runs when an exception, such as a read timeout or a missing applet file,
                // ends the upgrade, so the port is closed and the button and timer are reset.
                monitor.Close();
                upgradeBt.Enabled = true;

                progressTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Copies the shared counter into the bar once a second while the upgrade runs. Ticks are
        /// handled during the DoEvents calls in upgradeBt_Click.
        /// </summary>
        private void progressTimer_Tick(object sender, EventArgs e)
        {
            progressPb.Value = progress; // point to current global variable ..
            Application.DoEvents ();
        }

        private void browseBt_Click(object sender, EventArgs e)
        {
            // Cancel keeps the previous choice.
            DialogResult myResult = openFileDl.ShowDialog();
            if (myResult == DialogResult.OK)
            {
                // The box shows only the file name, while upgradeBt_Click opens the full path.
                filenameTb.Text = openFileDl.SafeFileName;
                binaryFilePath = openFileDl.FileName;
                statusLb.Text = "Status : Ready";
            }
        }

        private void USBSerialPortsCB_DropDown(object sender, EventArgs e)
        {
            // Rebuilt on every drop-down so that newly attached ports appear.
            string[] myPortList = SerialPort.GetPortNames();
            USBSerialPortsCB.Items.Clear();
            USBSerialPortsCB.Items.Add("NONE");
            USBSerialPortsCB.Items.AddRange(myPortList);
            // Selects the first port returned when any exist, otherwise NONE.
            USBSerialPortsCB.Text = USBSerialPortsCB.Items[USBSerialPortsCB.Items.Count > 1 ? 1 : 0].ToString(); // pick first usb .. if we see more than one .. pick first usb ?
        }
    }
}
