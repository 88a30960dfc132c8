/*
 * A WinForms control that shows one High Latch and one Low Latch indicator label for each digital
 * input channel of the module in the given CIO, plus a button that clears the latches. The
 * constructor builds the designer controls and then lays out the channel labels, resizing the
 * control to fit them. UpdateDILatch reads the high latches and then the low latches through
 * DIOProtocol, and recolors each label from the returned per-channel bytes. In offline mode no
 * DIOProtocol call is made, so the labels keep their initial white-on-DarkGreen look.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LANNOTRA
{
    public class DILatchCtrl : UserControl
    {
        private Label lbLoLatchDI;
        private Label lbHiLatchDI;
        private Button btnClrLatch;
        /// <summary>
        /// Supplies module.diCh, the channel count that sizes every label array and read buffer,
        /// and is passed to each DIOProtocol call.
        /// </summary>
        private CIO gIO;
        private Color offColor;
        private Color onColor;
        private Color offForeColor;
        private Color onForeColor;
        /// <summary>
        /// Label index equals channel number, and each label's text shows that number as two
        /// digits, such as "CH:03".
        /// </summary>
        private Label[] lbHiLatch;
        private Label[] lbLoLatch;
        private System.ComponentModel.IContainer components = null;

        public string assemName = string.Empty;
        public string assemVer = string.Empty;
        public string protoVer = string.Empty;
        /// <summary>
        /// When true, clicking Clear and calling UpdateDILatch skip all device calls.
        /// </summary>
        private bool OffLineFlag = false;

        public DILatchCtrl(CIO io, bool ifOffline)
            : base()
        {
            gIO = io;
            OffLineFlag = ifOffline;
            lbHiLatch = new Label[gIO.module.diCh];

            onColor = Color.Lime;
            onForeColor = Color.DimGray;
            offColor = Color.FromArgb(0, 64, 0);
            offForeColor = Color.LightGray;

            // Must run before InitDI, because InitDI positions labels relative to lbHiLatchDI,
            // lbLoLatchDI and btnClrLatch and moves those controls.
            InitializeComponent();

            InitDI(gIO.module.diCh);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Chooses one of three layouts by channel count: one label beside each caption, one row of
        /// up to eight, or a grid eight wide under each caption. With zero channels the else branch
        /// indexes lbHiLatch[-1], which throws and is caught below.
        /// </summary>
        private void InitDI(int diCh)
        {

            int orgX_Hi = 127;
            int orgX_Lo = 127;

            const int width = 60;
            const int interval = 18;

            const int posX = 15;
            const int posY = 25;

            try
            {
                lbHiLatch = new Label[diCh];
                lbLoLatch = new Label[diCh];

                if (diCh == 1)
                {
                    int i = 0;

                    lbHiLatch[i] = new Label(); // DI High
                    lbHiLatch[i].Width = width;
                    lbHiLatch[i].Height = interval - 3;
                    lbHiLatch[i].Name = "DIH_Latch" + i.ToString();
                    lbHiLatch[i].Text = "CH:" + String.Format("{0:D2}", i);
                    lbHiLatch[i].ForeColor = Color.White;
                    lbHiLatch[i].BackColor = Color.DarkGreen;
                    lbHiLatch[i].Location = new Point(lbHiLatchDI.Left + lbHiLatchDI.Width, lbHiLatchDI.Top);
                    this.Controls.Add(lbHiLatch[i]);

                    // Moves the Low caption from its designer position at y 166 to 10 pixels under
                    // the High caption, so the two rows sit close together.
                    lbLoLatchDI.Top = lbHiLatchDI.Top + lbHiLatchDI.Height + 10;

                    lbLoLatch[i] = new Label(); // DI Low
                    lbLoLatch[i].Width = width;
                    lbLoLatch[i].Height = interval - 3;
                    lbLoLatch[i].Name = "DIL_Latch" + i.ToString();
                    lbLoLatch[i].Text = "CH:" + String.Format("{0:D2}", i);
                    lbLoLatch[i].ForeColor = Color.White;
                    lbLoLatch[i].BackColor = Color.DarkGreen;
                    lbLoLatch[i].Location = new Point(lbLoLatchDI.Left + lbLoLatchDI.Width, lbLoLatchDI.Top);
                    this.Controls.Add(lbLoLatch[i]);

                    // Puts the button under the single Low label.
                    btnClrLatch.Left = lbLoLatch[i].Left;
                    btnClrLatch.Top = lbLoLatchDI.Top + lbLoLatchDI.Height + 10;
                    this.Height = btnClrLatch.Top + btnClrLatch.Height + 10;

                    // With one channel the first test always holds. The width then leaves room for
                    // four labels: x plus 4 times 60 plus 20.
                    if (diCh <= 4)
                        this.Width = lbLoLatch[0].Left + 4 * lbLoLatch[diCh - 1].Width + 20;
                    else
                        this.Width = lbLoLatch[diCh - 1].Left + lbLoLatch[diCh - 1].Width + 30;
                }
                else if (diCh > 1 && diCh <= 8)
                {
                    for (int i = 0; i < diCh; i++)
                    {
                        lbHiLatch[i] = new Label(); // DI High
                        lbHiLatch[i].Width = width;
                        lbHiLatch[i].Height = interval - 3;
                        lbHiLatch[i].Name = "DIH_Latch" + i.ToString();
                        lbHiLatch[i].Text = "CH:" + String.Format("{0:D2}", i);
                        lbHiLatch[i].ForeColor = Color.White;
                        lbHiLatch[i].BackColor = Color.DarkGreen;
                        // Columns start at the fixed x of 127 and step by 60 plus 15. For example,
                        // channel 3 sits at 127 + 3 * 75 = 352.
                        lbHiLatch[i].Location = new Point(orgX_Hi + i * (lbHiLatch[i].Width + posX), lbHiLatchDI.Top);
                        this.Controls.Add(lbHiLatch[i]);
                    }

                    lbLoLatchDI.Top = lbHiLatchDI.Top + lbHiLatchDI.Height + 10;

                    for (int j = 0; j < diCh; j++)
                    {
                        lbLoLatch[j] = new Label(); // DI
                        lbLoLatch[j].Width = width;
                        lbLoLatch[j].Height = interval - 3;
                        lbLoLatch[j].Name = "DIL_Latch" + j.ToString();
                        lbLoLatch[j].Text = "CH:" + String.Format("{0:D2}", j);
                        lbLoLatch[j].ForeColor = Color.White;
                        lbLoLatch[j].BackColor = Color.DarkGreen;
                        lbLoLatch[j].Location = new Point(orgX_Lo + j * (lbHiLatch[j].Width + posX), lbLoLatchDI.Top);
                        this.Controls.Add(lbLoLatch[j]);
                    }
                    btnClrLatch.Left = orgX_Lo;
                    btnClrLatch.Top = lbLoLatchDI.Top + lbLoLatchDI.Height + 10;
                    this.Height = btnClrLatch.Top + btnClrLatch.Height + 10;

                    // Four or fewer channels reserve the width of four labels, 127 + 240 + 20 =
                    // 387. More channels use the last label's right edge plus 30; for eight
                    // channels that is 652 + 60 + 30 = 742.
                    if (diCh <= 4)
                        this.Width = lbLoLatch[0].Left + 4 * lbLoLatch[diCh - 1].Width + 20;
                    else
                        this.Width = lbLoLatch[diCh - 1].Left + lbLoLatch[diCh - 1].Width + 30;

                }
                else
                {
                    for (int i = 0; i < diCh; i++)
                    {
                        // Eight labels per row: px is the column and py is the row. Rows are posY
                        // - 5 = 20 pixels apart.
                        int px = i % 8;
                        int py = i / 8;

                        lbHiLatch[i] = new Label(); // DI High
                        lbHiLatch[i].Width = width;
                        lbHiLatch[i].Height = interval - 3;
                        lbHiLatch[i].Name = "DIH_Latch" + i.ToString();
                        lbHiLatch[i].Text = "CH:" + String.Format("{0:D2}", i);
                        lbHiLatch[i].ForeColor = Color.White;
                        lbHiLatch[i].BackColor = Color.DarkGreen;
                        // Labels go below the caption rather than beside it. For example, channel
                        // 9 (px 1, py 1) lands at x 20 + 75 = 95 and y 10 + 19 + 10 + 20 = 59,
                        // using the designer caption bounds.
                        lbHiLatch[i].Location = new Point(lbHiLatchDI.Left + px * (lbHiLatch[i].Width + posX), lbHiLatchDI.Top + lbHiLatchDI.Height + 10 + py * (posY - 5));
                        this.Controls.Add(lbHiLatch[i]);
                    }

                    lbLoLatchDI.Left = lbHiLatchDI.Left;
                    // The Low caption is placed 20 pixels below the last High row, so it moves
                    // down as the grid gets taller.
                    lbLoLatchDI.Top = lbHiLatch[diCh - 1].Top + lbHiLatch[diCh - 1].Height + 20;

                    for (int i = 0; i < diCh; i++)
                    {
                        int px = i % 8;
                        int py = i / 8;

                        lbLoLatch[i] = new Label(); // DI
                        lbLoLatch[i].Width = width;
                        lbLoLatch[i].Height = interval - 3;
                        lbLoLatch[i].Name = "DIL_Latch" + i.ToString();
                        lbLoLatch[i].Text = "CH:" + String.Format("{0:D2}", i);
                        lbLoLatch[i].ForeColor = Color.White;
                        lbLoLatch[i].BackColor = Color.DarkGreen;
                        lbLoLatch[i].Location = new Point(lbHiLatchDI.Left + px * (lbLoLatch[i].Width + posX), lbLoLatchDI.Top + lbLoLatchDI.Height + 10 + py * (posY - 5));
                        this.Controls.Add(lbLoLatch[i]);
                    }

                    btnClrLatch.Left = lbHiLatchDI.Left;
                    btnClrLatch.Top = lbLoLatch[diCh - 1].Top + lbLoLatch[diCh - 1].Height + 20;
                    this.Height = btnClrLatch.Top + btnClrLatch.Height + 10;
                    // Index 7 exists because this branch runs only when there are more than eight
                    // channels. A full row of eight sets the width.
                    this.Width = lbLoLatch[7].Left + lbLoLatch[7].Width + 5;

                }

            }
            catch (Exception ex)
            {
                // A layout failure is reported through EventCenter instead of being thrown, and it
                // can leave some labels unbuilt.
                EventCenter.Raise(ex.Message, "InitDI failed ");
            }
        }
        #region InitializeComponent
        void InitializeComponent()
        {
            this.lbLoLatchDI = new System.Windows.Forms.Label();
            this.lbHiLatchDI = new System.Windows.Forms.Label();
            this.btnClrLatch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbLoLatchDI
            // 
            this.lbLoLatchDI.Location = new System.Drawing.Point(20, 166);
            this.lbLoLatchDI.Name = "lbLoLatchDI";
            this.lbLoLatchDI.Size = new System.Drawing.Size(83, 19);
            this.lbLoLatchDI.Text = "Low Latch";
            // 
            // lbHiLatchDI
            // 
            this.lbHiLatchDI.Location = new System.Drawing.Point(20, 10);
            this.lbHiLatchDI.Name = "lbHiLatchDI";
            this.lbHiLatchDI.Size = new System.Drawing.Size(83, 19);
            this.lbHiLatchDI.Text = "High Latch";
            // 
            // btnClrLatch
            // 
            this.btnClrLatch.Location = new System.Drawing.Point(20, 247);
            this.btnClrLatch.Name = "btnClrLatch";
            this.btnClrLatch.Size = new System.Drawing.Size(117, 24);
            this.btnClrLatch.TabIndex = 111;
            this.btnClrLatch.Text = "Clear DI Latch";
            this.btnClrLatch.Click += new System.EventHandler(this.btnClrLatch_Click);
            // 
            // DILatchCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lbLoLatchDI);
            this.Controls.Add(this.lbHiLatchDI);
            this.Controls.Add(this.btnClrLatch);
            this.Name = "DILatchCtrl";
            this.Size = new System.Drawing.Size(561, 291);
            this.ResumeLayout(false);

        }

        #endregion

        #region CMD Click

        /// <summary>
        /// A log object is created even when offline. The labels are not recolored here; they
        /// change only on the next UpdateDILatch.
        /// </summary>
        private void btnClrLatch_Click(object sender, EventArgs e)
        {
            CmdDebug cmdLog = new CmdDebug("ClearDILatch");

            if (!OffLineFlag)
                DIOProtocol.ClearDILatch(gIO, ref cmdLog);
        }
        #endregion

        #region Update

        /// <summary>
        /// High latches are read before low latches. Both return codes are discarded.
        /// </summary>
        public void UpdateDILatch()
        {
            ReadDIHiLatch();
            ReadDILoLatch();
        }

        #endregion

        #region  DI latch processing

        /// <summary>
        /// The third ReadDILatch argument is 1 here and 0 in ReadDILoLatch. The call fills check
        /// with one byte per channel, which then drives each label's color. When offline it returns
        /// 0 and leaves the labels as they are; the time value is read but not used.
        /// </summary>
        private Int16 ReadDIHiLatch()
        {
            short retValue = 0;
            uint time = 0;
            byte[] check = new byte[gIO.module.diCh];
            CmdDebug cmdLog = new CmdDebug("DIHiLatch");

            if (!OffLineFlag)
            {
                retValue = DIOProtocol.ReadDILatch(gIO, ref cmdLog, 1, ref time, check);

                for (int i = 0; i < gIO.module.diCh; i++)
                {
                    // Assumes lbHiLatch holds one label per channel. If InitDI failed partway, a
                    // null entry would make SetColor throw.
                    SetColor(lbHiLatch[i], check[i]);
                }
            }
            return retValue;
        }

        private Int16 ReadDILoLatch()
        {
            uint time = 0;
            byte[] check = new byte[gIO.module.diCh];
            short retValue = 0;
            CmdDebug cmdLog = new CmdDebug("DILoLatch");

            if (!OffLineFlag)
            {
                retValue = DIOProtocol.ReadDILatch(gIO, ref cmdLog, 0, ref time, check);

                for (int i = 0; i < gIO.module.diCh; i++)
                {
                    SetColor(lbLoLatch[i], check[i]);
                }
            }
            return retValue;
        }
        #endregion

        #region Common Function

        /// <summary>
        /// Only a byte equal to 1 gives the on colors. Zero, 2 or any other value gives the off
        /// colors.
        /// </summary>
        private void SetColor(Label di, byte on)
        {
            if (on == 1)
            {
                di.BackColor = onColor;
                di.ForeColor = onForeColor;
            }
            else
            {
                di.BackColor = offColor;
                di.ForeColor = offForeColor;
            }
        }
        #endregion
    }
}
