/*
 * Sends command byte sequences, read from bracketed sections of XCCmdFile.txt, over a serial port,
 * and decodes the framed replies into a colored hex log. XCMangler_Load fills the command list and
 * the highlight table CmdPropArray from text files. Choosing a port opens sPort, and SendCmd_Click
 * writes the chosen section. Received bytes reach UpdateLogTextBox1 through DataReceived, or
 * through the RxPoll timer under Mono, and are decoded on the UI thread with state kept in fields
 * across calls. Each finished frame is printed as two lines and optionally appended to
 * XCCmdLog.txt, and a reply whose second half starts with 0x11 sends the ACPReset section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace XCMangler
{
    /// <summary>
    /// One form holds the controls, the serial port and the frame decode state, so sending,
    /// receiving and logging all share this instance's fields.
    /// </summary>
    public class XCMangler : Form
    {
        /// <summary>
        /// Text of the log line being built: the sync and length bytes are written here as they
        /// arrive and kept across calls until the frame is printed, after which it is emptied.
        /// </summary>
        public string cmdstr = "";
        /// <summary>
        /// Disposing components also disposes sPort and RxPoll, which were created with it as their
        /// container, and disposing the port closes it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox XCSelectedCmd;
        private System.Windows.Forms.Button SendCmd;
        private System.Windows.Forms.Button ExitApp;
        private System.Windows.Forms.Label lbCommPort;
        private System.Windows.Forms.ComboBox SelectCommPort;
        private System.Windows.Forms.RichTextBox LogTextBox1;
        /// <summary>
        /// Runs at 38400 baud with odd parity; the 500 ms timeouts bound each ReadByte and Write,
        /// so a read in a half-received frame throws instead of waiting forever.
        /// </summary>
        public System.IO.Ports.SerialPort sPort;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.RichTextBox LogTextBox2;
        /// <summary>
        /// Format provider for the ToString("X2") calls, which render each byte as two uppercase
        /// hex digits, e.g. 14 as "0E".
        /// </summary>
        private System.Globalization.NumberFormatInfo numberInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
        private System.Windows.Forms.CheckBox EnableLog1;
        private System.Windows.Forms.Timer RxPoll;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.XCSelectedCmd = new System.Windows.Forms.ComboBox();
            this.SendCmd = new System.Windows.Forms.Button();
            this.ExitApp = new System.Windows.Forms.Button();
            this.SelectCommPort = new System.Windows.Forms.ComboBox();
            this.lbCommPort = new System.Windows.Forms.Label();
            this.LogTextBox1 = new System.Windows.Forms.RichTextBox();
            this.sPort = new System.IO.Ports.SerialPort(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.LogTextBox2 = new System.Windows.Forms.RichTextBox();
            this.EnableLog1 = new System.Windows.Forms.CheckBox();
            this.RxPoll = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // XCSelectedCmd
            // 
            this.XCSelectedCmd.FormattingEnabled = true;
            this.XCSelectedCmd.Items.AddRange(new object[] {
            "Reset",
            "SendSystemID",
            "GetSPIStatus",
            "GetUID",
            "SelectBank 1",
            "SelectBank 2"});
            this.XCSelectedCmd.Location = new System.Drawing.Point(14, 15);
            this.XCSelectedCmd.Margin = new System.Windows.Forms.Padding(4);
            this.XCSelectedCmd.Name = "XCSelectedCmd";
            this.XCSelectedCmd.Size = new System.Drawing.Size(259, 22);
            this.XCSelectedCmd.TabIndex = 0;
            // 
            // SendCmd
            // 
            this.SendCmd.Location = new System.Drawing.Point(281, 15);
            this.SendCmd.Margin = new System.Windows.Forms.Padding(4);
            this.SendCmd.Name = "SendCmd";
            this.SendCmd.Size = new System.Drawing.Size(88, 22);
            this.SendCmd.TabIndex = 1;
            this.SendCmd.Text = "SendCmd";
            this.SendCmd.UseVisualStyleBackColor = true;
            this.SendCmd.Click += new System.EventHandler(this.SendCmd_Click);
            // 
            // ExitApp
            // 
            this.ExitApp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ExitApp.Location = new System.Drawing.Point(716, 15);
            this.ExitApp.Margin = new System.Windows.Forms.Padding(4);
            this.ExitApp.Name = "ExitApp";
            this.ExitApp.Size = new System.Drawing.Size(88, 22);
            this.ExitApp.TabIndex = 2;
            this.ExitApp.Text = "Close";
            this.ExitApp.UseVisualStyleBackColor = true;
            this.ExitApp.Click += new System.EventHandler(this.ExitApp_Click);
            // 
            // SelectCommPort
            // 
            this.SelectCommPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SelectCommPort.DisplayMember = "Com1";
            this.SelectCommPort.FormattingEnabled = true;
            this.SelectCommPort.Items.AddRange(new object[] {
            "COM1",
            "COM2"});
            this.SelectCommPort.Location = new System.Drawing.Point(619, 15);
            this.SelectCommPort.Margin = new System.Windows.Forms.Padding(4);
            this.SelectCommPort.Name = "SelectCommPort";
            this.SelectCommPort.Size = new System.Drawing.Size(89, 22);
            this.SelectCommPort.TabIndex = 4;
            this.SelectCommPort.Tag = "";
            this.SelectCommPort.SelectedIndexChanged += new System.EventHandler(this.SelectCommPort_SelectedIndexChanged);
            // 
            // lbCommPort
            // 
            this.lbCommPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbCommPort.AutoSize = true;
            this.lbCommPort.Location = new System.Drawing.Point(616, -3);
            this.lbCommPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lbCommPort.Name = "lbCommPort";
            this.lbCommPort.Size = new System.Drawing.Size(70, 14);
            this.lbCommPort.TabIndex = 5;
            this.lbCommPort.Text = "CommPort:";
            // 
            // LogTextBox1
            // 
            this.LogTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LogTextBox1.BackColor = System.Drawing.SystemColors.WindowFrame;
            this.LogTextBox1.ForeColor = System.Drawing.Color.Black;
            this.LogTextBox1.Location = new System.Drawing.Point(14, 206);
            this.LogTextBox1.Margin = new System.Windows.Forms.Padding(4);
            this.LogTextBox1.MaxLength = 106954752;
            this.LogTextBox1.Name = "LogTextBox1";
            this.LogTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.LogTextBox1.Size = new System.Drawing.Size(790, 334);
            this.LogTextBox1.TabIndex = 6;
            this.LogTextBox1.Text = "";
            // 
            // sPort
            // 
            this.sPort.BaudRate = 38400;
            this.sPort.Parity = System.IO.Ports.Parity.Odd;
            this.sPort.ReadTimeout = 500;
            this.sPort.WriteTimeout = 500;
            this.sPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.sPort_DataReceived);
            // 
            // LogTextBox2
            // 
            this.LogTextBox2.Location = new System.Drawing.Point(-1, -14);
            this.LogTextBox2.Name = "LogTextBox2";
            this.LogTextBox2.Size = new System.Drawing.Size(10, 13);
            this.LogTextBox2.TabIndex = 7;
            this.LogTextBox2.TabStop = false;
            this.LogTextBox2.Text = "";
            this.LogTextBox2.Visible = false;
            // 
            // EnableLog1
            // 
            this.EnableLog1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.EnableLog1.AutoSize = true;
            this.EnableLog1.Location = new System.Drawing.Point(619, 44);
            this.EnableLog1.Name = "EnableLog1";
            this.EnableLog1.Size = new System.Drawing.Size(124, 18);
            this.EnableLog1.TabIndex = 8;
            this.EnableLog1.Text = "Enable Logging";
            this.EnableLog1.UseVisualStyleBackColor = true;
            // 
            // RxPoll
            // 
            // Mono's SerialPort never raises DataReceived, so under Mono the port is polled instead.
            this.RxPoll.Enabled = Type.GetType("Mono.Runtime") != null;
            this.RxPoll.Interval = 50;
            this.RxPoll.Tick += new System.EventHandler(this.RxPoll_Tick);
            // 
            // XCMangler
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(819, 552);
            this.Controls.Add(this.EnableLog1);
            this.Controls.Add(this.LogTextBox2);
            this.Controls.Add(this.LogTextBox1);
            this.Controls.Add(this.lbCommPort);
            this.Controls.Add(this.SelectCommPort);
            this.Controls.Add(this.ExitApp);
            this.Controls.Add(this.SendCmd);
            this.Controls.Add(this.XCSelectedCmd);
            this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ImeMode = System.Windows.Forms.ImeMode.On;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "XCMangler";
            this.Text = "XCMangler";
            this.Load += new System.EventHandler(this.XCMangler_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Highlight rules from XCCmdDisplayProp.txt, one per row: column 0 the section name, 1 a
        /// one-based character offset into the log line, 2 a length, 3 a color name. Rows fill from
        /// 0 without gaps, so the first null name ends HighLighter's scan.
        /// </summary>
        string[,] CmdPropArray = new string[1024, 4];

        public XCMangler()
        {
            InitializeComponent();
        }

        private void XCMangler_Load(object sender, EventArgs e)
        {

            // Each name overwrites the box text, so the last port name returned stays shown.
            foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
            {
                SelectCommPort.Text = s;
            }

            LogTextBox1.ForeColor = System.Drawing.Color.White;

            #region Get XC Cmd Properties    
            if (System.IO.File.Exists("XCCmdDisplayProp.txt"))
            {
                System.IO.FileStream fs = new System.IO.FileStream("XCCmdDisplayProp.txt", System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
                System.IO.StreamReader r = new System.IO.StreamReader(fs);
                String Cmd = "";
                int cnt = 0;
                while (!r.EndOfStream)
                {
                    String temp = r.ReadLine();
                    // Lines with a ';' or shorter than seven characters are skipped; seven is
                    // exactly a header like "[AA BB]".
                    if (!temp.Contains(";") && temp.Length >= 7)
                    {
                        // Once all 1024 rows hold rules, further lines are read and ignored.
                        if (cnt < CmdPropArray.GetLength(0))
                        {
                            // The section name is the line minus its first and last character, so
                            // "[AA BB]" gives "AA BB". cnt is not advanced, so the next rule line
                            // overwrites this row.
                            if (temp.Contains("["))
                            {
                                CmdPropArray[cnt, 0] = temp.Substring(1, temp.Length - 2);
                                Cmd = CmdPropArray[cnt, 0];
                            }
                            else
                            {
                                // A rule line is offset,length,color and is tagged with the latest
                                // section name; only these lines advance cnt.
                                CmdPropArray[cnt, 0] = Cmd;
                                string[] TempPropArray = temp.Split(',');
                                CmdPropArray[cnt, 1] = TempPropArray[0];
                                CmdPropArray[cnt, 2] = TempPropArray[1];
                                CmdPropArray[cnt, 3] = TempPropArray[2];
                                cnt++;
                            }
                        }
                    }
                }
                r.Close();
            }
            #endregion
            #region Show available command (list box)
            if (System.IO.File.Exists("XCCmdFile.txt"))
            {
                System.IO.FileStream fs2 = new System.IO.FileStream("XCCmdFile.txt", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.StreamReader r2 = new System.IO.StreamReader(fs2);
                // Each "[name]" line becomes one list entry, replacing the designer's default
                // items; the byte lines under it are read later by ACPSendCmd.
                XCSelectedCmd.Items.Clear();
                while (!r2.EndOfStream)
                {
                    String cmdname = r2.ReadLine();
                    if (cmdname.Contains("["))
                    {
                        XCSelectedCmd.Items.Add(cmdname.Substring(1, cmdname.Length - 2));
                    }
                }
                r2.Close();
            }
            #endregion
        }

        /// <summary>
        /// The combo box text can also be typed, so a name absent from XCCmdFile.txt sends nothing.
        /// </summary>
        private void SendCmd_Click(object sender, EventArgs e)
        {
            // Nothing can be written before a port is opened from the CommPort box.
            if (sPort.IsOpen)
                ACPSendCmd(XCSelectedCmd.Text);
            else
                MessageBox.Show("Choose a CommPort first.");
        }

        /// <summary>
        /// Scans XCCmdFile.txt for lines containing "[strCommand]" and writes the lines after each,
        /// up to a blank line or the end of the file, to sPort. Each line holds space-separated hex
        /// bytes sent one at a time, with a 160 ms pause after each line. Callers run on the UI
        /// thread, so the form does not respond while a section is sent. A missing file or unknown
        /// name sends nothing.
        /// </summary>
        private void ACPSendCmd(string strCommand)
        {
            byte[] TxCmd = new byte[32];
            int CkSum = 0;

            if (System.IO.File.Exists("XCCmdFile.txt"))
            {
                System.IO.FileStream fs = new System.IO.FileStream("XCCmdFile.txt", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.StreamReader r2 = new System.IO.StreamReader(fs);
                while (!r2.EndOfStream)
                {
                    String Cmd = r2.ReadLine();
                    // Matching includes the brackets, so "Reset" does not match "[ACPReset]"; the
                    // scan goes on after the block, so a repeated header is sent again.
                    if (Cmd.Contains("[" + strCommand + "]"))
                    {
                        while (Cmd != "")
                        {
                            Cmd = r2.ReadLine();
                            if (Cmd == null)
                                break;
                            CkSum = 0;
                            // Empty tokens from repeated spaces are not sent but still advance
                            // index; TxCmd has 32 slots, so a line can hold at most 32 tokens.
                            string[] ReadCmdByte = Cmd.Split(' ');
                            int index = 0;
                            foreach (string temp in ReadCmdByte)
                            {
                                if (temp != "")   //To Avoid out of range String can not be parsed
                                {
                                    // Tokens are parsed as base-16 text such as "A5"; text that is
                                    // not hex throws FormatException out to the caller.
                                    TxCmd[index] = Convert.ToByte(temp, 16);
                                    sPort.Write(TxCmd, index, 1);
                                }
                                index++;
                            }
                            for (int i = 3; i < index - 2; i++)
                            {
                                CkSum ^= TxCmd[i];
                            }
                            System.Threading.Thread.Sleep(160);
                        }
                    }
                }
                r2.Close();
            }
        }

        /// <summary>
        /// The port is closed first because PortName cannot be changed while it is open.
        /// </summary>
        private void SelectCommPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sPort.IsOpen == true)
            {
                sPort.Close();
            }
            // InitializeComponent attaches the handler too, so it is detached before it is
            // attached again below, and runs once for each receive event.
            sPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(sPort_DataReceived);

            sPort.PortName = SelectCommPort.Text;
            try
            {
                sPort.Open();
            }
            catch (Exception ex)
            {
                // A port that is absent or in use is reported and left closed.
                MessageBox.Show(ex.Message);
                return;
            }
            // Attached only after Open succeeds, so a failed open leaves no handler attached.
            sPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(sPort_DataReceived);
        }

        /// <summary>
        /// Shared by the worker-thread event, the UI-thread re-run and RxPoll_Tick; e may be null
        /// and is never read.
        /// </summary>
        private void sPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                // Exceptions such as a TimeoutException after the 500 ms ReadTimeout are
                // discarded; the rest of a partial frame is decoded on the next call.
                UpdateLogTextBox1();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs on the UI thread, so the decode starts at once without BeginInvoke.
        /// </summary>
        private void RxPoll_Tick(object sender, EventArgs e)
        {
            if (sPort.IsOpen && sPort.BytesToRead != 0)
                sPort_DataReceived(sPort, null);
        }

        /// <summary>
        /// Appends one line to XCCmdLog.txt in the current directory while Enable Logging is
        /// checked; otherwise the text is dropped. The writer is disposed after each line, so the
        /// file is not held open.
        /// </summary>
        void WriteLogEntry(string strLog)
        {
            string Filename = "XCCmdLog.txt";
            if (EnableLog1.Checked)
            {
                if (System.IO.File.Exists(Filename))
                {
                    using (System.IO.StreamWriter w = System.IO.File.AppendText(Filename))
                    {
                        w.WriteLine(strLog);
                    }
                }
                else
                {
                    using (System.IO.StreamWriter w = System.IO.File.CreateText(Filename))
                    {
                        w.WriteLine(strLog);
                    }
                }
            }
        }

        // The decode state is kept between calls, as a frame may arrive in more than one piece.
        private int[] RxBuffer = new int[2048];
        /// <summary>
        /// Next write slot in RxBuffer for the frame in progress.
        /// </summary>
        private int cnt = 0;
        /// <summary>
        /// Twice the frame's length byte N; half of it splits RxBuffer into the two printed lines.
        /// </summary>
        private int OrgDataLen = 0;
        /// <summary>
        /// 255 means no sync byte seen yet; otherwise it holds the 0x0E or 0x07 that opened the
        /// frame.
        /// </summary>
        private int RestByte = 255;
        /// <summary>
        /// Data bytes still to read in the current half.
        /// </summary>
        private int DataLenRemain = 0;
        /// <summary>
        /// Data bytes still to read in the whole frame, starting at 2 × N.
        /// </summary>
        private int RemainDataLen = 0;
        private bool oddDataLen = false;
        private bool setMode = false;

        /// <summary>
        /// A frame is a sync byte 0x0E or 0x07, a length byte N, then two halves of N data bytes,
        /// each followed by one extra byte that is read and not kept; for N == 1 each half is one
        /// byte with no extra. Example: 0E 02 AA BB xx CC DD yy fills RxBuffer with AA BB CC DD and
        /// prints "0E 02 AA BB " and "      CC DD ".
        /// </summary>
        private void UpdateLogTextBox1()
        {

            // DataReceived fires on a worker thread, so the decode is re-run on the UI thread
            // through sPort_DataReceived, which discards its exceptions. BeginInvoke does not
            // wait for the UI thread, which may be in sPort.Close waiting for this handler.
            if (this.LogTextBox1.InvokeRequired)
            {
                System.IO.Ports.SerialDataReceivedEventHandler d = new System.IO.Ports.SerialDataReceivedEventHandler(sPort_DataReceived);
                this.BeginInvoke(d, new object[] { sPort, null });
            }
            else
            {
                #region SPI LOOPBACK Decode

                int i = 0;
                bool NewCmd = false;

                // The loop may stop between any two steps; since every counter is a field, the
                // next call resumes there, e.g. just after the sync byte.
                while (sPort.BytesToRead != 0)
                {
                    if (DataLenRemain == 0 && RemainDataLen == 0)
                    {
                        if (RestByte == 255)
                        {
                            RestByte = sPort.ReadByte();
                            // Bytes before a sync byte are dropped, one per pass.
                            if (RestByte == 0x0E || RestByte == 0x07)
                            {
                                ///Pritn Remaining byte
                                cmdstr = RestByte.ToString("X2", numberInfo) + " ";
                                continue;
                            }
                            else
                            {
                                RestByte = 255;
                                continue;
                            }
                        }
                        else
                        {
                            DataLenRemain = sPort.ReadByte();
                            // An odd N sets oddDataLen, which makes the pair loop below drop one
                            // padding byte at the end.
                            if (DataLenRemain % 2 != 0)    //Transfer Data is odd
                                oddDataLen = true;
                            cmdstr = cmdstr + DataLenRemain.ToString("X2", numberInfo) + " ";
                            // N == 1 is handled as a single-byte frame: setMode makes the loop
                            // read one byte and leave.
                            if (DataLenRemain == 0x01)     //SPI Set Mode
                                setMode = true;
                            // Both halves are counted together: N = 4 sets RemainDataLen and
                            // OrgDataLen to 8, while DataLenRemain covers only the first 4.
                            RemainDataLen = DataLenRemain * 2;
                            OrgDataLen = RemainDataLen;
                        }
                    }
                    while (DataLenRemain > 0)
                    {
                        if (setMode)
                        {
                            RxBuffer[cnt] = sPort.ReadByte();
                            cnt++;
                            DataLenRemain--;
                            RemainDataLen--;
                            break;
                        }
                        for (int j = 0; j < 2; j++)
                        {
                            RxBuffer[cnt] = sPort.ReadByte();
                            if (oddDataLen && DataLenRemain == 0)
                            {
                                //Discard Last padding byte
                                // Once the count is exhausted on an odd frame, the byte just read
                                // is the padding. cnt does not advance, so the next byte read
                                // overwrites it.
                            }
                            else
                            {
                                cnt++;
                                DataLenRemain--;
                                RemainDataLen--;
                            }
                        }
                    }

                    if (DataLenRemain == 0)
                    {
                        // For even N the byte after the half's data lands in the slot at cnt
                        // without advancing it, so the next data byte overwrites it; for odd N the
                        // padding was already read in the pair loop.
                        if (!oddDataLen)
                            RxBuffer[cnt] = sPort.ReadByte();

                        // Arms the second half with the bytes left; zero left means the frame is
                        // complete.
                        DataLenRemain = RemainDataLen;
                        if (RemainDataLen == 0)
                        {
                            NewCmd = true;
                            // OrgDataLen / 2 is N, the index of the second half's first byte, so
                            // this reset section is sent before the frame is printed.
                            if (RxBuffer[OrgDataLen / 2] == 0x11)   //System Reset Req
                                ACPSendCmd("ACPReset");
                        }
                    }

                    if (NewCmd)
                    {
                        NewCmd = false;
                        cnt = 0;

                        if (RxBuffer.Length > 0)
                        {
                            int SPICmdLen = OrgDataLen / 2;
                            for (i = 0; i < SPICmdLen; i++)
                            {
                                cmdstr = cmdstr + RxBuffer[i].ToString("X2", numberInfo) + " ";
                            }
                            WriteLogEntry(cmdstr);
                            LogTextBox1.AppendText(cmdstr);
                            // LogTextBox1.Text.Length - cmdstr.Length is where the appended line
                            // starts; its first two characters, the sync byte, turn orange and
                            // characters 3–4, the length byte, green.
                            LogTextBox1.Select(LogTextBox1.Text.Length - cmdstr.Length, 2);
                            LogTextBox1.SelectionColor = System.Drawing.Color.Orange;
                            LogTextBox1.Select(3 + LogTextBox1.Text.Length - cmdstr.Length, 2);
                            LogTextBox1.SelectionColor = System.Drawing.Color.Green;
                            // Each byte adds three characters, so a length over 9 means at least
                            // two data bytes, e.g. "0E 02 AA BB " is 12, which HighLighter's
                            // five-character lookup needs.
                            if (cmdstr.Length > 9)
                                HighLighter();
                            LogTextBox1.AppendText("\n");
                            cmdstr = "";
                            // i carries on from N, so RxBuffer[N] to RxBuffer[2N-1] form the
                            // indented second line, shown in white.
                            for (; i < OrgDataLen; i++)
                            {
                                cmdstr = cmdstr + RxBuffer[i].ToString("X2", numberInfo) + " ";
                            }
                            WriteLogEntry("      " + cmdstr);
                            LogTextBox1.SelectionColor = System.Drawing.Color.White;
                            LogTextBox1.AppendText("      " + cmdstr + "\n");
                            cmdstr = "";

                            // Resetting these makes the next pass wait for a new sync byte.
                            RestByte = 255;
                            setMode = false;
                            oddDataLen = false;
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Applies every rule whose name contains characters 6–10 of cmdstr, the first two data
        /// bytes such as "AA BB". Offsets count from 1 at the line start: offset 7, length 5 and
        /// color Red on "0E 02 AA BB " turn "AA BB" red. Positions are counted back from the end of
        /// the text, so it must run before the newline is appended.
        /// </summary>
        public void HighLighter()
        {
            for (int i = 0; CmdPropArray[i, 0] != null; i++)
            {
                if (CmdPropArray[i, 0].Contains(cmdstr.Substring(6, 5)))
                {
                    // Offset and length go through Convert.ToInt32, which throws on text that is
                    // not a number; the color goes through Color.FromName.
                    LogTextBox1.Select(Convert.ToInt32(CmdPropArray[i, 1]) + LogTextBox1.Text.Length - cmdstr.Length - 1, Convert.ToInt32(CmdPropArray[i, 2]));
                    LogTextBox1.SelectionColor = System.Drawing.Color.FromName(CmdPropArray[i, 3]);
                }
            }
        }
        /// <summary>
        /// Closes the active form, which is this one when its Close button is clicked.
        /// </summary>
        private void ExitApp_Click(object sender, EventArgs e)
        {
            Form.ActiveForm.Close();
        }
    }
}
