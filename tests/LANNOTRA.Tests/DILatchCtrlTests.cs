/*
 * Drives DILatchCtrl and DIOProtocol against a DconModule that listens on a free loopback port as
 * address 01 with 16 channels; xUnit builds a fresh module and form for each test, and Dispose
 * closes the form and stops the module. Latch state is checked through lamp BackColor, looked up
 * by the names DIH_LatchN and DIL_LatchN and expected to be Lime when latched and (0, 64, 0) when
 * not.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace LANNOTRA.Tests
{
    // DILatchCtrl as a host uses it, against the module's stand-in
    public class DILatchCtrlTests : IDisposable
    {
        private static readonly int latched = Color.Lime.ToArgb();
        private static readonly int notLatched = Color.FromArgb(0, 64, 0).ToArgb();
        /// <summary>
        /// Port 0 lets the listener pick a free port, which is read back through Port after Start.
        /// </summary>
        private readonly DconModule module = new DconModule(0, 0x01, 16);
        private readonly Form form = new Form();
        private readonly CIO io;

        public DILatchCtrlTests()
        {
            module.Start();
            io = new CIO(new CModule { address = 0x01, diCh = 16 }, "127.0.0.1", module.Port);
        }

        public void Dispose()
        {
            form.Dispose();
            module.Stop();
        }

        private DILatchCtrl Open(CIO io, bool offline)
        {
            DILatchCtrl ctrl = new DILatchCtrl(io, offline);
            form.Controls.Add(ctrl);
            form.Show();
            return ctrl;
        }

        private static int Back(Control ctrl, string name)
        {
            // A missing name gives null from the collection, so the lookup then fails with
            // NullReferenceException rather than with an assertion.
            return ctrl.Controls[name].BackColor.ToArgb();
        }

        private static void AssertLatched(DILatchCtrl ctrl, int[] high, int[] low)
        {
            // Checks all 16 channels: each listed one must be lit and every other one unlit, so a
            // stray latch fails too.
            for (int i = 0; i < 16; i++)
            {
                Assert.Equal(high.Contains(i) ? latched : notLatched, Back(ctrl, "DIH_Latch" + i));
                Assert.Equal(low.Contains(i) ? latched : notLatched, Back(ctrl, "DIL_Latch" + i));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(5)]
        [InlineData(12)]
        public void LaysOutHighAndLowRowsAndButton(int diCh)
        {
            // The control is built offline and never shown; only its layout is checked.
            DILatchCtrl ctrl = new DILatchCtrl(new CIO(new CModule { diCh = diCh }, "127.0.0.1", module.Port), true);
            Control high = ctrl.Controls["lbHiLatchDI"];
            Control low = ctrl.Controls["lbLoLatchDI"];
            Control button = ctrl.Controls["btnClrLatch"];

            Assert.Equal("High Latch", high.Text);
            Assert.Equal("Low Latch", low.Text);
            Assert.Equal("Clear DI Latch", button.Text);
            // One lamp per channel in each row, plus two labels and the button: 5 channels give 13
            // controls.
            Assert.Equal(2 * diCh + 3, ctrl.Controls.Count);
            for (int i = 0; i < diCh; i++)
            {
                Control h = ctrl.Controls["DIH_Latch" + i];
                Control l = ctrl.Controls["DIL_Latch" + i];
                Assert.Equal("CH:" + i.ToString("D2"), h.Text);
                Assert.Equal(h.Text, l.Text);
                Assert.True(high.Top <= h.Top && h.Bottom <= low.Top && low.Top <= l.Top && l.Bottom <= button.Top);
                Assert.True(ctrl.ClientRectangle.Contains(h.Bounds) && ctrl.ClientRectangle.Contains(l.Bounds));
            }
            Assert.True(ctrl.ClientRectangle.Contains(button.Bounds));
        }

        [Fact]
        public void UpdateColoursChannelsLatchedHighAndLow()
        {
            DILatchCtrl ctrl = Open(io, false);
            // Turning channel 9 on and then off sets both its latched-high and latched-low bits;
            // channel 3 only latches high.
            module.SetInput(3, true);
            module.SetInput(9, true);
            module.SetInput(9, false);

            ctrl.UpdateDILatch();

            AssertLatched(ctrl, new[] { 3, 9 }, new[] { 9 });
        }

        [Fact]
        public void ClearButtonClearsLatchesOnModule()
        {
            DILatchCtrl ctrl = Open(io, false);
            module.SetInput(12, true);
            module.SetInput(12, false);
            ctrl.UpdateDILatch();
            AssertLatched(ctrl, new[] { 12 }, new[] { 12 });

            ((Button)ctrl.Controls["btnClrLatch"]).PerformClick();
            // A fresh read after the click must show every lamp unlit, so the clear has to reach
            // the module.
            ctrl.UpdateDILatch();

            AssertLatched(ctrl, new int[0], new int[0]);
        }

        [Fact]
        public void OfflineNeitherReadsNorClears()
        {
            module.SetInput(3, true);
            DILatchCtrl offline = Open(io, true);

            offline.UpdateDILatch();
            ((Button)offline.Controls["btnClrLatch"]).PerformClick();

            // DarkGreen is (0, 100, 0), not the unlit colour, so offline lamps are expected to
            // differ from both online colours.
            Assert.Equal(Color.DarkGreen.ToArgb(), Back(offline, "DIH_Latch3"));
            DILatchCtrl online = Open(io, false);
            online.UpdateDILatch();
            // Channel 3 still reads latched high, which shows that the offline click sent no
            // clear.
            AssertLatched(online, new[] { 3 }, new int[0]);
        }

        [Fact]
        public void ZeroChannelsReportsInitDIFailedAndStillOpens()
        {
            StringWriter log = new StringWriter();
            TraceListener listener = new TextWriterTraceListener(log);
            Trace.Listeners.Add(listener);
            try
            {
                // With zero channels, the control is expected to report the failure through Trace
                // and still open.
                DILatchCtrl ctrl = Open(new CIO(new CModule { address = 0x01, diCh = 0 }, "127.0.0.1", module.Port), false);
                Assert.True(ctrl.Visible);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            // Read after the listener is removed; the report must be the first text written to the
            // log.
            Assert.StartsWith("InitDI failed : ", log.ToString());
        }

        [Fact]
        public void ProtocolErrors()
        {
            CmdDebug cmdLog = new CmdDebug("DIHiLatch");
            uint time = 0;
            byte[] check = Enumerable.Repeat((byte)1, 16).ToArray();

            // ?AA: invalid command
            Assert.Equal(-2, DIOProtocol.ReadDILatch(io, ref cmdLog, 2, ref time, check));
            // Latch type 2 sends "$01L2", which the module answers with "?01", failing the length
            // check; the failed read has still zeroed the ones the array was filled with.
            Assert.All(check, b => Assert.Equal(0, b));

            // no reply to another address
            CIO other = new CIO(new CModule { address = 0x02, diCh = 16 }, "127.0.0.1", module.Port);
            // The module stays silent for address 02 and closes the connection, so Send gets no
            // byte.
            Assert.Equal(-1, DIOProtocol.ReadDILatch(other, ref cmdLog, 1, ref time, check));

            // nobody listening
            module.Stop();
            // After Stop, Connect fails with SocketException, so both calls return -1.
            Assert.Equal(-1, DIOProtocol.ReadDILatch(io, ref cmdLog, 1, ref time, check));
            Assert.Equal(-1, DIOProtocol.ClearDILatch(io, ref cmdLog));
        }
    }
}
