/*
 * Reads and writes a coin hopper's settings and test-dispenses coins over a serial port from a
 * single Windows Forms window. Each request method builds a frame from destination, data length,
 * source 1, header, data and a checksum, writes it and sets CommandIssued. timer1 then calls
 * Read_Serial every 10 ms to collect the reply into strDataStream as three-digit groups, until the
 * reply's length byte says it is complete, and calls MessageReceived.DataRcvdOK.
 * OnMessageReceivedDataRcvd, registered on MessageReceived.DataRcvd, parses the reply by
 * txMessageCommand and the mode flags. Read All, Write and Dispense are step machines: CommandCtr,
 * UpdateCtr and TestCtr pick the request, and the handler advances the counter and clicks the
 * job's button again to send the next one.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace cctalk_Config
{
	/// <summary>
	/// Every send overwrites the static tx fields and strDataStream, and the reply handler reads
	/// them back, so a new request has to wait until the previous reply has been handled or has
	/// timed out.
	/// </summary>
	public class frmMAIN : Form
	{
		public const string INFO_TEXT = "Contoso Hoppers Ltd  V2.1";

		/// <summary>
		/// Read All ends when CommandCtr reaches this in the reply handler.
		/// </summary>
		public const int COMMANDS_DONE = 8;
		/// <summary>
		/// Write and its verify end when UpdateCtr reaches this in the reply handler.
		/// </summary>
		public const int UPDATES_DONE = 12;
		/// <summary>
		/// Dispense ends when TestCtr reaches this in the reply handler.
		/// </summary>
		public const int TESTCTRDONE = 7;

		/// <summary>
		/// Read_Serial raises this with each one-byte buffer and, when anything is subscribed, then
		/// discards the port's input buffer.
		/// </summary>
		public event ReceiveDataEventHandler ReceiveData;

		public delegate void ReceiveDataEventHandler(byte[] data);

		public delegate void MessageReceivedDelegate();

		/// <summary>
		/// Header bytes. The reply handler switches on txMessageCommand, which holds the header of
		/// the last frame sent, to decide what a reply means.
		/// </summary>
		public const int POLL = 254;
		public const int SERIAL_NUMBER_REQUEST = 242;
		public const int MANUFACTURER_REQUEST = 246;
		public const int CATEGORY_REQUEST = 0xF5;
		public const int PRODUCT_CODE_REQUEST = 244;
		public const int BUILD_CODE_REQUEST = 0xC0;
		public const int SOFTWARE_REVISION_REQUEST = 0xF1;
		public const int COIN_ID_REQUEST = 0xAB;

		public const int ENABLE_HOPPER = 164;
		public const int HOPPER_STATUS_REQUEST = 0xA6;
		public const int DISPENSE = 0xA7;
		public const int SET_ADDRESS = 0xFB;
		public const int FACTORY_SETUP = 0xFF;

		/// <summary>
		/// The single data byte Enable sends for true or for false.
		/// </summary>
		public const int DEVICE_ENABLED = 0xA5;
		public const int DEVICE_DISABLED = 0xE0;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox tbSERIAL_NUMBER;
		private System.Windows.Forms.ComboBox cbCOIN_ID;
		private System.Windows.Forms.ComboBox cbDEVICE_ID;
		private System.Windows.Forms.TextBox tbADDRESS;
		private System.Windows.Forms.GroupBox gbCOIN_ID;
		private System.Windows.Forms.GroupBox gbDEVICE_ID;
		private System.Windows.Forms.GroupBox gbSERIAL_NUMBER;
		private System.Windows.Forms.GroupBox gbADDRESS;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.IO.Ports.SerialPort serialPort1;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Label lbMANUFACTURER;
		private System.Windows.Forms.Label lbREVISION;
		private System.Windows.Forms.Label lbCAT;
		private System.Windows.Forms.Label lbBUILD;
		private System.Windows.Forms.CheckBox ckCOIN;
		private System.Windows.Forms.CheckBox ckDEVICE;
		private System.Windows.Forms.CheckBox ckSERIAL;
		private System.Windows.Forms.CheckBox ckADDRESS;
		private System.Windows.Forms.ComboBox cbCOMMS;
		private System.Windows.Forms.Button btnTEST;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lbINFO;
		private System.Windows.Forms.Timer timer2;

		/// <summary>
		/// Reply bytes collected after the first CharsSent received bytes, each as three decimal
		/// digits plus a dash, so reply byte k starts at offset 4k; a reply 1, 0, 2, 0, 253 reads
		/// "001-000-002-000-253-".
		/// </summary>
		public static string strDataStream;
		public static string intDataStream;
		public static string newstr;
		/// <summary>
		/// Fields of the last frame sent. txMessageCommand also tells the reply handler which
		/// request a reply answers, and HopperError checks it.
		/// </summary>
		private static int txMessageTo;
		private static int txMessageByteCount;
		private static int txMessageFrom;
		private static int txMessageCommand;
		private static int txMessageCheckSum;
		/// <summary>
		/// Length of the last frame sent. Read_Serial skips this many received bytes before
		/// collecting, so the reply's length byte is the one that arrives at CharsSent + 2.
		/// </summary>
		private static int CharsSent;
		private static int CharsRcvd;
		private static bool CheckSumError;
		private static int AddressID;
		private static int NewAddressID;
		private static int CoinsDispensed;
		private static int CoinsRemaining;
		/// <summary>
		/// Counts checksum failures in a row during Read All and Write; a good reply resets it to
		/// 0.
		/// </summary>
		private static int CS_Error_Counter;
		private static int MessageTimer;
		private static int MessageTimer2;
		/// <summary>
		/// Data length read from reply byte 1; the text parsers count it down to 0 as they read
		/// groups.
		/// </summary>
		private static int NumberDataRcvd;
		/// <summary>
		/// Offset in newstr of the next data group, starting at 16 (reply byte 4) and stepping by
		/// 4.
		/// </summary>
		private static int DataOffset;
		private static int Bytes2Remove;
		private static string[] ports;
		/// <summary>
		/// After a serial-number reply Serial1 holds data byte 0 and Serial3 data byte 2, and
		/// DispenseHopperCoins sends them back in that order; SetSerialNumber overwrites them with
		/// the split it writes.
		/// </summary>
		private static int Serial1;
		private static int Serial2;
		private static int Serial3;
		private static int Serialnumber;
		private static int NewSerialNumber;
		private static string ProductID;
		private static string NewDeviceID;
		private static string CoinID;
		private static string NewCoinID;
		private static string ManufacturerID;
		private static string RevisionNumber;
		private static string CatID;
		private static string BuildCode;
		private static int NumberOfPorts;
		/// <summary>
		/// Set by every request method before writing and cleared by timer1_Tick when the reply is
		/// complete; RcvByteCtr only counts while it is set, and the completion check needs it as
		/// well.
		/// </summary>
		private bool CommandIssued;
		private bool ResponseReceived;
		/// <summary>
		/// Set by button1_Click and cleared after each parsed reply; while it is set, replies go to
		/// the Read All branch of the handler.
		/// </summary>
		private bool CheckButtonUsed;
		/// <summary>
		/// Set at Write step 8, so the read-back replies of steps 8 to 11 go to the verify branch.
		/// </summary>
		private bool Verifying;
		private bool CheckDone;
		private bool UpdateButtonUsed;
		private bool Dispensing;
		/// <summary>
		/// Cleared at Dispense step 1 and set only when the status reports every requested coin
		/// paid out and none left.
		/// </summary>
		private bool DispenseOK;
		private int ctr1;
		/// <summary>
		/// Dispense step 1 to 6; 0 means the next click asks for a quantity first, and TESTCTRDONE
		/// ends the job.
		/// </summary>
		private int TestCtr;
		/// <summary>
		/// Bytes received since the current request was sent; the buttons reset it before each
		/// send.
		/// </summary>
		private int RcvByteCtr;
		/// <summary>
		/// Bytes still owed for the current reply. The buttons start it at 1000 so it cannot reach
		/// 0 before Read_Serial replaces it with the real count from the length byte, and
		/// timer1_Tick treats 0 as a complete reply.
		/// </summary>
		private int Bytes2Rcv;
		/// <summary>
		/// Set when a Write or Dispense step's reply is accepted; the Write branch advances
		/// UpdateCtr only when it is set and then clears it.
		/// </summary>
		private bool Rcvd_OK;
		private bool Testing;
		/// <summary>
		/// Read All step index; each value from 0 to 7 selects one request in button1_Click.
		/// </summary>
		private int CommandCtr;
		/// <summary>
		/// Write step index; each value from 0 to 11 selects one request in button2_Click, and a
		/// setter whose box is unchecked moves it on without sending.
		/// </summary>
		private int UpdateCtr;
		/// <summary>
		/// Result of the last VerifyCheck; the verify branch sets it back to false after showing
		/// the result.
		/// </summary>
		public static bool VerifyOK;
		public static bool ReadingData;

		public frmMAIN()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Builds the layout and wires the Click, Tick, DataReceived, SelectedIndexChanged and Load
		/// handlers; the serial port gets a name here but is only opened by
		/// cbCOMMS_SelectedIndexChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(cctalk_Config.frmMAIN));
			this.tbSERIAL_NUMBER = new System.Windows.Forms.TextBox();
			this.cbCOIN_ID = new System.Windows.Forms.ComboBox();
			this.cbDEVICE_ID = new System.Windows.Forms.ComboBox();
			this.tbADDRESS = new System.Windows.Forms.TextBox();
			this.gbCOIN_ID = new System.Windows.Forms.GroupBox();
			this.ckCOIN = new System.Windows.Forms.CheckBox();
			this.gbDEVICE_ID = new System.Windows.Forms.GroupBox();
			this.ckDEVICE = new System.Windows.Forms.CheckBox();
			this.gbSERIAL_NUMBER = new System.Windows.Forms.GroupBox();
			this.ckSERIAL = new System.Windows.Forms.CheckBox();
			this.gbADDRESS = new System.Windows.Forms.GroupBox();
			this.ckADDRESS = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.lbMANUFACTURER = new System.Windows.Forms.Label();
			this.lbREVISION = new System.Windows.Forms.Label();
			this.lbCAT = new System.Windows.Forms.Label();
			this.lbBUILD = new System.Windows.Forms.Label();
			this.cbCOMMS = new System.Windows.Forms.ComboBox();
			this.btnTEST = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lbINFO = new System.Windows.Forms.Label();
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.gbCOIN_ID.SuspendLayout();
			this.gbDEVICE_ID.SuspendLayout();
			this.gbSERIAL_NUMBER.SuspendLayout();
			this.gbADDRESS.SuspendLayout();
			this.groupBox1.SuspendLayout();
			base.SuspendLayout();
			this.tbSERIAL_NUMBER.Location = new System.Drawing.Point(6, 21);
			this.tbSERIAL_NUMBER.Name = "tbSERIAL_NUMBER";
			this.tbSERIAL_NUMBER.Size = new System.Drawing.Size(121, 20);
			this.tbSERIAL_NUMBER.TabIndex = 0;
			this.cbCOIN_ID.FormattingEnabled = true;
			this.cbCOIN_ID.Items.AddRange(new object[]
			{
				"GB001A",
				"GB002A",
				"GB005A",
				"GB010A",
				"GB020A",
				"GB050A",
				"GB100A",
				"GB200A",
				"EU001A",
				"EU002A",
				"EU005A",
				"EU010A",
				"EU020A",
				"EU050A",
				"EU100A",
				"EU200A"
			});
			this.cbCOIN_ID.Location = new System.Drawing.Point(6, 21);
			this.cbCOIN_ID.Name = "cbCOIN_ID";
			this.cbCOIN_ID.Size = new System.Drawing.Size(121, 21);
			this.cbCOIN_ID.TabIndex = 0;
			this.cbCOIN_ID.Text = "Select";
			this.cbDEVICE_ID.FormattingEnabled = true;
			this.cbDEVICE_ID.Items.AddRange(new object[]
			{
				"SCH-700/U1S",
				"SH-400",
				"SA-595",
				"SA-595LC",
				"WH2/U1",
				"WH2",
				"CH-700",
				"DH-750",
				"DH-750/U1",
				"UDH-198"
			});
			this.cbDEVICE_ID.Location = new System.Drawing.Point(6, 21);
			this.cbDEVICE_ID.Name = "cbDEVICE_ID";
			this.cbDEVICE_ID.Size = new System.Drawing.Size(121, 21);
			this.cbDEVICE_ID.TabIndex = 0;
			this.cbDEVICE_ID.Text = "Select";
			this.tbADDRESS.Location = new System.Drawing.Point(6, 21);
			this.tbADDRESS.Name = "tbADDRESS";
			this.tbADDRESS.Size = new System.Drawing.Size(121, 20);
			this.tbADDRESS.TabIndex = 0;
			this.gbCOIN_ID.Controls.Add(this.ckCOIN);
			this.gbCOIN_ID.Controls.Add(this.cbCOIN_ID);
			this.gbCOIN_ID.Location = new System.Drawing.Point(25, 12);
			this.gbCOIN_ID.Name = "gbCOIN_ID";
			this.gbCOIN_ID.Size = new System.Drawing.Size(240, 63);
			this.gbCOIN_ID.TabIndex = 9;
			this.gbCOIN_ID.TabStop = false;
			this.gbCOIN_ID.Text = "Coin ID";
			this.ckCOIN.AutoSize = true;
			this.ckCOIN.Location = new System.Drawing.Point(160, 25);
			this.ckCOIN.Name = "ckCOIN";
			this.ckCOIN.Size = new System.Drawing.Size(51, 17);
			this.ckCOIN.TabIndex = 3;
			this.ckCOIN.Text = "Write";
			this.ckCOIN.UseVisualStyleBackColor = true;
			this.gbDEVICE_ID.Controls.Add(this.ckDEVICE);
			this.gbDEVICE_ID.Controls.Add(this.cbDEVICE_ID);
			this.gbDEVICE_ID.Location = new System.Drawing.Point(25, 81);
			this.gbDEVICE_ID.Name = "gbDEVICE_ID";
			this.gbDEVICE_ID.Size = new System.Drawing.Size(240, 63);
			this.gbDEVICE_ID.TabIndex = 10;
			this.gbDEVICE_ID.TabStop = false;
			this.gbDEVICE_ID.Text = "Device ID";
			this.ckDEVICE.AutoSize = true;
			this.ckDEVICE.Location = new System.Drawing.Point(160, 25);
			this.ckDEVICE.Name = "ckDEVICE";
			this.ckDEVICE.Size = new System.Drawing.Size(51, 17);
			this.ckDEVICE.TabIndex = 4;
			this.ckDEVICE.Text = "Write";
			this.ckDEVICE.UseVisualStyleBackColor = true;
			this.gbSERIAL_NUMBER.Controls.Add(this.ckSERIAL);
			this.gbSERIAL_NUMBER.Controls.Add(this.tbSERIAL_NUMBER);
			this.gbSERIAL_NUMBER.Location = new System.Drawing.Point(25, 150);
			this.gbSERIAL_NUMBER.Name = "gbSERIAL_NUMBER";
			this.gbSERIAL_NUMBER.Size = new System.Drawing.Size(240, 63);
			this.gbSERIAL_NUMBER.TabIndex = 11;
			this.gbSERIAL_NUMBER.TabStop = false;
			this.gbSERIAL_NUMBER.Text = "Serial Number";
			this.ckSERIAL.AutoSize = true;
			this.ckSERIAL.Location = new System.Drawing.Point(160, 24);
			this.ckSERIAL.Name = "ckSERIAL";
			this.ckSERIAL.Size = new System.Drawing.Size(51, 17);
			this.ckSERIAL.TabIndex = 5;
			this.ckSERIAL.Text = "Write";
			this.ckSERIAL.UseVisualStyleBackColor = true;
			this.gbADDRESS.Controls.Add(this.ckADDRESS);
			this.gbADDRESS.Controls.Add(this.tbADDRESS);
			this.gbADDRESS.Location = new System.Drawing.Point(25, 219);
			this.gbADDRESS.Name = "gbADDRESS";
			this.gbADDRESS.Size = new System.Drawing.Size(240, 63);
			this.gbADDRESS.TabIndex = 12;
			this.gbADDRESS.TabStop = false;
			this.gbADDRESS.Text = "Address";
			this.ckADDRESS.AutoSize = true;
			this.ckADDRESS.Location = new System.Drawing.Point(160, 24);
			this.ckADDRESS.Name = "ckADDRESS";
			this.ckADDRESS.Size = new System.Drawing.Size(51, 17);
			this.ckADDRESS.TabIndex = 6;
			this.ckADDRESS.Text = "Write";
			this.ckADDRESS.UseVisualStyleBackColor = true;
			this.button1.Location = new System.Drawing.Point(108, 306);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 0;
			this.button1.Text = "&Read All";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button2.Location = new System.Drawing.Point(190, 306);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 1;
			this.button2.Text = "&Write";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.progressBar1.Location = new System.Drawing.Point(25, 290);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(240, 10);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 15;
			this.serialPort1.PortName = "COM4";
			this.serialPort1.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			this.lbMANUFACTURER.AutoSize = true;
			this.lbMANUFACTURER.Location = new System.Drawing.Point(6, 11);
			this.lbMANUFACTURER.Name = "lbMANUFACTURER";
			this.lbMANUFACTURER.Size = new System.Drawing.Size(73, 13);
			this.lbMANUFACTURER.TabIndex = 16;
			this.lbMANUFACTURER.Text = "Manufacturer:";
			this.lbREVISION.AutoSize = true;
			this.lbREVISION.Location = new System.Drawing.Point(6, 25);
			this.lbREVISION.Name = "lbREVISION";
			this.lbREVISION.Size = new System.Drawing.Size(75, 13);
			this.lbREVISION.TabIndex = 17;
			this.lbREVISION.Text = "Firmware Rev:";
			this.lbCAT.AutoSize = true;
			this.lbCAT.Location = new System.Drawing.Point(6, 39);
			this.lbCAT.Name = "lbCAT";
			this.lbCAT.Size = new System.Drawing.Size(52, 13);
			this.lbCAT.TabIndex = 18;
			this.lbCAT.Text = "Category:";
			this.lbBUILD.AutoSize = true;
			this.lbBUILD.Location = new System.Drawing.Point(6, 53);
			this.lbBUILD.Name = "lbBUILD";
			this.lbBUILD.Size = new System.Drawing.Size(61, 13);
			this.lbBUILD.TabIndex = 19;
			this.lbBUILD.Text = "Build Code:";
			this.cbCOMMS.FormattingEnabled = true;
			this.cbCOMMS.Location = new System.Drawing.Point(25, 418);
			this.cbCOMMS.Name = "cbCOMMS";
			this.cbCOMMS.Size = new System.Drawing.Size(65, 21);
			this.cbCOMMS.TabIndex = 3;
			this.cbCOMMS.Text = "COMMS";
			this.cbCOMMS.SelectedIndexChanged += new System.EventHandler(this.cbCOMMS_SelectedIndexChanged);
			this.btnTEST.Location = new System.Drawing.Point(26, 306);
			this.btnTEST.Name = "btnTEST";
			this.btnTEST.Size = new System.Drawing.Size(75, 23);
			this.btnTEST.TabIndex = 2;
			this.btnTEST.Text = "&Dispense";
			this.btnTEST.UseVisualStyleBackColor = true;
			this.btnTEST.Click += new System.EventHandler(this.btnTEST_Click);
			this.groupBox1.Controls.Add(this.lbMANUFACTURER);
			this.groupBox1.Controls.Add(this.lbREVISION);
			this.groupBox1.Controls.Add(this.lbCAT);
			this.groupBox1.Controls.Add(this.lbBUILD);
			this.groupBox1.Location = new System.Drawing.Point(25, 335);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(238, 74);
			this.groupBox1.TabIndex = 21;
			this.groupBox1.TabStop = false;
			this.lbINFO.AutoSize = true;
			this.lbINFO.Location = new System.Drawing.Point(96, 421);
			this.lbINFO.Name = "lbINFO";
			this.lbINFO.Size = new System.Drawing.Size(14, 13);
			this.lbINFO.TabIndex = 22;
			this.lbINFO.Text = "A";
			this.timer2.Interval = 10;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(290, 450);
			base.Controls.Add(this.lbINFO);
			base.Controls.Add(this.groupBox1);
			base.Controls.Add(this.btnTEST);
			base.Controls.Add(this.cbCOMMS);
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.gbADDRESS);
			base.Controls.Add(this.gbSERIAL_NUMBER);
			base.Controls.Add(this.gbDEVICE_ID);
			base.Controls.Add(this.gbCOIN_ID);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.Name = "frmMAIN";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CHL cctalk Config Manager";
			base.Load += new System.EventHandler(this.frmMAIN_Load);
			this.gbCOIN_ID.ResumeLayout(false);
			this.gbCOIN_ID.PerformLayout();
			this.gbDEVICE_ID.ResumeLayout(false);
			this.gbDEVICE_ID.PerformLayout();
			this.gbSERIAL_NUMBER.ResumeLayout(false);
			this.gbSERIAL_NUMBER.PerformLayout();
			this.gbADDRESS.ResumeLayout(false);
			this.gbADDRESS.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// serialPort1 and both timers were created with components as their container, so
		/// disposing it releases them as well.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void ComPortError()
		{
			MessageBox.Show("Com port could not be opened." + Environment.NewLine + "Please try an alternative port.", "COM Port", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// Compares each value read back in Write steps 8 to 11 with what the setters stored, only
		/// for fields whose Write box is checked, so an unchecked field never fails it. With
		/// ckSERIAL alone checked, NewSerialNumber 197121 and a read-back of 197121, the result is
		/// true.
		/// </summary>
		private bool VerifyCheck()
		{
			frmMAIN.VerifyOK = true;
			if (this.ckCOIN.Checked && frmMAIN.CoinID != frmMAIN.NewCoinID)
			{
				frmMAIN.VerifyOK = false;
			}
			if (this.ckDEVICE.Checked && frmMAIN.ProductID != frmMAIN.NewDeviceID)
			{
				frmMAIN.VerifyOK = false;
			}
			if (this.ckSERIAL.Checked && frmMAIN.Serialnumber != frmMAIN.NewSerialNumber)
			{
				frmMAIN.VerifyOK = false;
			}
			if (this.ckADDRESS.Checked && frmMAIN.AddressID != frmMAIN.NewAddressID)
			{
				frmMAIN.VerifyOK = false;
			}
			return frmMAIN.VerifyOK;
		}

		/// <summary>
		/// Runs on a read timeout in Read_Serial and on a checksum error during Dispense; it stops
		/// timer1 so no further bytes are read for the current request.
		/// </summary>
		private void HopperError()
		{
			this.timer1.Enabled = false;
			this.progressBar1.Visible = false;
			// A timeout on the coin ID request shows no message. The timer restarts with Bytes2Rcv
			// at 0, so the next tick hands whatever has been gathered to the reply handler.
			if (frmMAIN.txMessageCommand == frmMAIN.COIN_ID_REQUEST)
			{
				this.timer1.Enabled = true;
				this.progressBar1.Visible = true;
				this.Bytes2Rcv = 0;
				return;
			}
			// Their buttons set these again, so a stopped Read All or Dispense resumes only when
			// its own button is clicked, and the replies to another job are not taken as its own.
			this.CheckButtonUsed = false;
			this.Testing = false;
			MessageBox.Show("Hardware Error." + Environment.NewLine + "Please disconnect & reconnect cctalk board.", "cctalk Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		private void UpdateDone()
		{
			MessageBox.Show("Update Successful.", "Update Successful", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Dispense step 6, a request with no data. For address 3 the sum is 3 + 0 + 1 + 166 = 170,
		/// so the checksum is 256 − 170 = 86.
		/// </summary>
		private void GetHopperStatus(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.HOPPER_STATUS_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageByteCount + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			// Reduces the sum to 1..256 and takes 256 minus it, so all frame bytes plus the
			// checksum add to a multiple of 256; a remainder of exactly 256 gives a checksum of 0.
			// Every sender reduces the same way.
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			// CharsSent has to match the frame length written below, or Read_Serial starts
			// collecting at the wrong byte.
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				1,
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Sends FACTORY_SETUP with one data byte, 15 when modein is true and 14 when false; Write
		/// sends the first at step 2 and the second at step 7. For address 3 and true: 3 + 1 + 1 +
		/// 255 + 15 = 275, reduced to 19, checksum 237.
		/// </summary>
		private void SetModeIn(int thisadrs, bool modein)
		{
			frmMAIN.txMessageTo = thisadrs;
			frmMAIN.txMessageByteCount = 1;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.FACTORY_SETUP;
			int dataByte;
			if (modein)
			{
				dataByte = 15;
			}
			else
			{
				dataByte = 14;
			}
			// The trailing 1 is the length byte.
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + dataByte + 1;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 6;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				1,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(dataByte),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 6);
		}

		/// <summary>
		/// Sends DISPENSE with four data bytes, the serial bytes read at Dispense step 2 and then
		/// the quantity. For address 3, serial bytes 1, 2, 3 and 10 coins: 3 + 4 + 1 + 167 + 1 + 2
		/// + 3 + 10 = 191, checksum 65. A quantity above 255 makes Convert.ToByte throw.
		/// </summary>
		private void DispenseHopperCoins(int thisadrs, int Quantity)
		{
			frmMAIN.txMessageTo = thisadrs;
			frmMAIN.txMessageByteCount = 4;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.DISPENSE;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageByteCount + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + frmMAIN.Serial1 + frmMAIN.Serial2 + frmMAIN.Serial3 + Quantity;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 9;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				4,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.Serial1),
				Convert.ToByte(frmMAIN.Serial2),
				Convert.ToByte(frmMAIN.Serial3),
				Convert.ToByte(Quantity),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 9);
		}

		/// <summary>
		/// Sends ENABLE_HOPPER with DEVICE_ENABLED or DEVICE_DISABLED. For address 3 and true: 3 +
		/// 1 + 1 + 164 + 165 = 334, reduced to 78, checksum 178.
		/// </summary>
		private void Enable(int thisadrs, bool enabled)
		{
			frmMAIN.txMessageTo = thisadrs;
			frmMAIN.txMessageByteCount = 1;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.ENABLE_HOPPER;
			int dataByte;
			if (enabled)
			{
				dataByte = frmMAIN.DEVICE_ENABLED;
			}
			else
			{
				dataByte = frmMAIN.DEVICE_DISABLED;
			}
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + 1 + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + dataByte;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 6;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				1,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(dataByte),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 6);
		}

		/// <summary>
		/// Write step 3. An unchecked box or a combo still on Select bumps UpdateCtr and sends
		/// nothing, and since button2_Click tests each step in turn, the next step goes out in the
		/// same click. Otherwise it sends the bytes 119 and 11 and the first six characters of the
		/// combo text; shorter text makes Substring throw.
		/// </summary>
		private void SetCoinID(int thisAddress)
		{
			if (!this.ckCOIN.Checked)
			{
				this.UpdateCtr++;
				return;
			}
			frmMAIN.NewCoinID = this.cbCOIN_ID.Text;
			if (frmMAIN.NewCoinID == "Select")
			{
				frmMAIN.NewCoinID = "";
				this.UpdateCtr++;
				return;
			}
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 8;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.FACTORY_SETUP;
			char c = Convert.ToChar(frmMAIN.NewCoinID.Substring(0, 1));
			char c2 = Convert.ToChar(frmMAIN.NewCoinID.Substring(1, 1));
			char c3 = Convert.ToChar(frmMAIN.NewCoinID.Substring(2, 1));
			char c4 = Convert.ToChar(frmMAIN.NewCoinID.Substring(3, 1));
			char c5 = Convert.ToChar(frmMAIN.NewCoinID.Substring(4, 1));
			char c6 = Convert.ToChar(frmMAIN.NewCoinID.Substring(5, 1));
			// Characters add as their code values, so "GB001A" contributes 71 + 66 + 48 + 48 + 49
			// + 65 = 347 to the sum.
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + 8 + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + 119 + 11 + c + c2 + c3 + c4 + c5 + c6;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 13;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				8,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				119,
				11,
				Convert.ToByte(c),
				Convert.ToByte(c2),
				Convert.ToByte(c3),
				Convert.ToByte(c4),
				Convert.ToByte(c5),
				Convert.ToByte(c6),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 13);
		}

		/// <summary>
		/// Write step 5, skipped like SetCoinID when unchecked, empty or 0; non-numeric text makes
		/// Convert.ToInt32 throw. The value is split into three bytes, so 16777216 or more makes
		/// Convert.ToByte throw on Serial3.
		/// </summary>
		private void SetSerialNumber(int thisAddress)
		{
			if (!this.ckSERIAL.Checked)
			{
				this.UpdateCtr++;
				return;
			}
			if (this.tbSERIAL_NUMBER.Text == "")
			{
				frmMAIN.NewSerialNumber = 0;
				this.UpdateCtr++;
				return;
			}
			frmMAIN.NewSerialNumber = Convert.ToInt32(this.tbSERIAL_NUMBER.Text);
			if (frmMAIN.NewSerialNumber == 0)
			{
				frmMAIN.NewSerialNumber = 0;
				this.UpdateCtr++;
				return;
			}
			int newSerialNumber = frmMAIN.NewSerialNumber;
			// For 197121: Serial3 = 3, remainder 513, Serial2 = 2, Serial1 = 1, sent as 3, 2, 1
			// after the bytes 119 and 2.
			frmMAIN.Serial3 = newSerialNumber / 65536;
			newSerialNumber -= frmMAIN.Serial3 * 65536;
			frmMAIN.Serial2 = newSerialNumber / 256;
			newSerialNumber -= frmMAIN.Serial2 * 256;
			frmMAIN.Serial1 = newSerialNumber;
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 5;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.FACTORY_SETUP;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + 5 + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + 119 + 2 + frmMAIN.Serial1 + frmMAIN.Serial2 + frmMAIN.Serial3;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 10;
			// Serial bytes go out most significant first.
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				5,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				119,
				2,
				Convert.ToByte(frmMAIN.Serial3),
				Convert.ToByte(frmMAIN.Serial2),
				Convert.ToByte(frmMAIN.Serial1),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 10);
		}

		/// <summary>
		/// Write step 6, skipped like the other setters; the frame carries the new address as its
		/// one data byte.
		/// </summary>
		private void SetAddress(int thisAddress)
		{
			if (!this.ckADDRESS.Checked)
			{
				this.UpdateCtr++;
				return;
			}
			if (this.tbADDRESS.Text == "")
			{
				frmMAIN.NewAddressID = 0;
				this.UpdateCtr++;
				return;
			}
			frmMAIN.NewAddressID = Convert.ToInt32(this.tbADDRESS.Text);
			// 0, like an empty box, means leave the address alone. A value above 255 makes
			// Convert.ToByte throw, and non-numeric text makes Convert.ToInt32 throw FormatException.
			if (frmMAIN.NewAddressID == 0)
			{
				frmMAIN.NewAddressID = 0;
				this.UpdateCtr++;
				return;
			}
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 1;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.SET_ADDRESS;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + 1 + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + frmMAIN.NewAddressID;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 6;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				1,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.NewAddressID),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 6);
			// From here on the remaining steps, the mode-off frame and the read-backs, are
			// addressed with the new value.
			frmMAIN.AddressID = frmMAIN.NewAddressID;
		}

		/// <summary>
		/// Characters past 127 take two to four bytes each, so the array can be longer than the
		/// string.
		/// </summary>
		public static byte[] StrToByteArray(string str)
		{
			return new UTF8Encoding().GetBytes(str);
		}

		/// <summary>
		/// ASCIIEncoding turns every character above 127 into '?'.
		/// </summary>
		public static byte[] ConvertStringToByteArray(string stringToConvert)
		{
			return new ASCIIEncoding().GetBytes(stringToConvert);
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException for surrogate code points and values past 0x10FFFF;
		/// values above 0xFFFF give a two-character string.
		/// </summary>
		private static string GetControlCharacterStr(int CharValue)
		{
			return char.ConvertFromUtf32(CharValue);
		}

		/// <summary>
		/// Write step 4, skipped like SetCoinID. The name is padded with spaces to 12 characters
		/// and sent after the bytes 119 and 3, so "SH-400" goes out followed by six spaces, and
		/// only the first 12 characters of a longer name are sent; the 19-byte frame is four header
		/// bytes, 14 data bytes and the checksum.
		/// </summary>
		private void SetDeviceID(int thisAddress)
		{
			if (!this.ckDEVICE.Checked)
			{
				this.UpdateCtr++;
				return;
			}
			frmMAIN.NewDeviceID = this.cbDEVICE_ID.Text;
			if (frmMAIN.NewDeviceID == "Select")
			{
				frmMAIN.NewDeviceID = "";
				this.UpdateCtr++;
				return;
			}
			while (frmMAIN.NewDeviceID.Length < 12)
			{
				frmMAIN.NewDeviceID += " ";
			}
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 14;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.FACTORY_SETUP;
			char c = Convert.ToChar(frmMAIN.NewDeviceID.Substring(0, 1));
			char c2 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(1, 1));
			char c3 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(2, 1));
			char c4 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(3, 1));
			char c5 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(4, 1));
			char c6 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(5, 1));
			char c7 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(6, 1));
			char c8 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(7, 1));
			char c9 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(8, 1));
			char c10 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(9, 1));
			char c11 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(10, 1));
			char c12 = Convert.ToChar(frmMAIN.NewDeviceID.Substring(11, 1));
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + 14 + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand + 119 + 3 + c + c2 + c3 + c4 + c5 + c6 + c7 + c8 + c9 + c10 + c11 + c12;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 19;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				14,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				119,
				3,
				Convert.ToByte(c),
				Convert.ToByte(c2),
				Convert.ToByte(c3),
				Convert.ToByte(c4),
				Convert.ToByte(c5),
				Convert.ToByte(c6),
				Convert.ToByte(c7),
				Convert.ToByte(c8),
				Convert.ToByte(c9),
				Convert.ToByte(c10),
				Convert.ToByte(c11),
				Convert.ToByte(c12),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 19);
		}

		private void BuildSerialNumber()
		{
			if (this.tbSERIAL_NUMBER.Text == "")
			{
				frmMAIN.Serialnumber = 0;
				return;
			}
			frmMAIN.Serialnumber = Convert.ToInt32(this.tbSERIAL_NUMBER.Text);
			frmMAIN.Serial1 = frmMAIN.Serialnumber / 65536;
			frmMAIN.Serialnumber -= 65536 * frmMAIN.Serial1;
			frmMAIN.Serial2 = frmMAIN.Serialnumber / 256;
			frmMAIN.Serial3 = frmMAIN.Serialnumber - 256 * frmMAIN.Serial2;
		}

		private void BuildAddress()
		{
			if (this.tbADDRESS.Text == "")
			{
				frmMAIN.NewAddressID = 0;
				return;
			}
			frmMAIN.NewAddressID = Convert.ToInt32(this.tbADDRESS.Text);
		}

		/// <summary>
		/// Sums every reply byte except the last from the three-digit groups, reduces like the
		/// senders and compares with the last byte. For "001-000-002-000-253-": five groups, 1 + 0
		/// + 2 + 0 = 3, 256 − 3 = 253, so CheckSumError is false.
		/// </summary>
		private void CheckTheCheckSum(string thisData)
		{
			int groups = thisData.Length / 4;
			int checkSum = 0;
			// An empty stream, from a coin ID request that timed out, has no checksum to check.
			if (groups == 0)
			{
				frmMAIN.CheckSumError = false;
				return;
			}
			while (groups != 1)
			{
				checkSum += Convert.ToInt32(thisData.Substring(0, 3));
				thisData = thisData.Remove(0, 4);
				groups--;
			}
			int receivedCheckSum = Convert.ToInt32(thisData.Substring(0, 3));
			while (checkSum > 256)
			{
				checkSum -= 256;
			}
			checkSum = 256 - checkSum;
			if (checkSum == receivedCheckSum)
			{
				frmMAIN.CheckSumError = false;
				return;
			}
			frmMAIN.CheckSumError = true;
		}

		/// <summary>
		/// Parses a completed reply and drives the three jobs: the Read All branch when
		/// CheckButtonUsed is set, otherwise the Write, verify or Dispense branch by the flags.
		/// Each branch advances its counter on a good reply and clicks the job's button to send the
		/// next request. In Read All, Write and verify a checksum error holds the counter so the
		/// same request is sent again; in Dispense it calls HopperError.
		/// </summary>
		private void OnMessageReceivedDataRcvd(string msg)
		{
			this.CheckTheCheckSum(frmMAIN.strDataStream);
			frmMAIN.newstr = frmMAIN.strDataStream;
			// This length byte sets how many three-digit groups the text cases read from offset
			// 16. An empty stream reads as a reply with no data.
			frmMAIN.NumberDataRcvd = (frmMAIN.newstr == "") ? 0 : Convert.ToInt32(frmMAIN.newstr.Substring(4, 3));
			if (this.CheckButtonUsed)
			{
				// txMessageCommand is the header of the request this reply answers.
				switch (frmMAIN.txMessageCommand)
				{
				// Each text case turns NumberDataRcvd groups from offset 16 into characters, so
				// groups "071-066-" would give "GB".
				case frmMAIN.COIN_ID_REQUEST:
				{
					frmMAIN.CoinID = "";
					frmMAIN.DataOffset = 16;
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.CoinID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.cbCOIN_ID.Text = frmMAIN.CoinID;
					break;
				}
				case frmMAIN.BUILD_CODE_REQUEST:
				{
					frmMAIN.DataOffset = 16;
					frmMAIN.BuildCode = "";
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.BuildCode += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.lbBUILD.Text = "Build Code: " + frmMAIN.BuildCode;
					break;
				}
				case frmMAIN.PRODUCT_CODE_REQUEST:
				{
					frmMAIN.ProductID = "";
					frmMAIN.DataOffset = 16;
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.ProductID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.cbDEVICE_ID.Text = frmMAIN.ProductID;
					break;
				}
				case frmMAIN.CATEGORY_REQUEST:
				{
					frmMAIN.DataOffset = 16;
					frmMAIN.CatID = "";
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.CatID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.lbCAT.Text = "Category: " + frmMAIN.CatID;
					break;
				}
				case frmMAIN.SOFTWARE_REVISION_REQUEST:
				{
					frmMAIN.DataOffset = 16;
					frmMAIN.RevisionNumber = "";
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.RevisionNumber += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.lbREVISION.Text = "Firmware Rev: " + frmMAIN.RevisionNumber;
					break;
				}
				case frmMAIN.MANUFACTURER_REQUEST:
				{
					frmMAIN.DataOffset = 16;
					frmMAIN.ManufacturerID = "";
					while (frmMAIN.NumberDataRcvd != 0)
					{
						frmMAIN.ManufacturerID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
						frmMAIN.DataOffset += 4;
						frmMAIN.NumberDataRcvd--;
					}
					this.lbMANUFACTURER.Text = "Manufacturer: " + frmMAIN.ManufacturerID;
					break;
				}
				// Data bytes 0, 1 and 2 weigh 1, 256 and 65536: bytes 1, 2, 3 give (3 × 256 + 2) ×
				// 256 + 1 = 197121, shown as "00197121".
				case frmMAIN.SERIAL_NUMBER_REQUEST:
				{
					frmMAIN.Serial1 = Convert.ToInt32(frmMAIN.newstr.Substring(16, 3));
					frmMAIN.Serial2 = Convert.ToInt32(frmMAIN.newstr.Substring(20, 3));
					frmMAIN.Serial3 = Convert.ToInt32(frmMAIN.newstr.Substring(24, 3));
					frmMAIN.Serialnumber = frmMAIN.Serial3 * 256;
					frmMAIN.Serialnumber += frmMAIN.Serial2;
					frmMAIN.Serialnumber *= 256;
					frmMAIN.Serialnumber += frmMAIN.Serial1;
					this.tbSERIAL_NUMBER.Text = frmMAIN.Serialnumber.ToString("#00000000");
					break;
				}
				// A reply to this header, like one to any unlisted header, returns before
				// CheckButtonUsed is cleared or CommandCtr moves, so no further request is sent.
				case 243:
					return;
				case frmMAIN.POLL:
				{
					// The reply's source byte at offset 8 becomes the device address that steps 1
					// to 7 are sent to.
					frmMAIN.AddressID = Convert.ToInt32(frmMAIN.newstr.Substring(8, 3));
					this.tbADDRESS.Text = frmMAIN.AddressID.ToString();
					break;
				}
				default:
					return;
				}
				// On a checksum error the decrement cancels this increment, so the click below
				// repeats the same step.
				this.CheckButtonUsed = false;
				this.CommandCtr++;
				if (frmMAIN.CheckSumError)
				{
					this.CommandCtr--;
					frmMAIN.CS_Error_Counter++;
				}
				else
				{
					frmMAIN.CS_Error_Counter = 0;
				}
				// Below COMMANDS_DONE the click sends the next request from button1_Click.
				if (this.CommandCtr != frmMAIN.COMMANDS_DONE)
				{
					this.button1.PerformClick();
					return;
				}
				this.CheckDone = true;
				this.CommandCtr = 0;
				this.progressBar1.Visible = false;
				this.progressBar1.Enabled = false;
				return;
			}
			else
			{
				// Write steps 0 to 7. Rcvd_OK is set when the header byte at offset 12 is 000 for
				// ENABLE_HOPPER and FACTORY_SETUP, and for any reply to SET_ADDRESS or POLL;
				// otherwise UpdateCtr stays and the same step is sent again.
				if (!this.Verifying && !this.Testing)
				{
					switch (frmMAIN.txMessageCommand)
					{
					case frmMAIN.ENABLE_HOPPER:
						if (frmMAIN.newstr.Substring(12, 3) == "000")
						{
							this.Rcvd_OK = true;
							// Pauses the UI thread 50 ms before the next step is sent.
							Thread.Sleep(50);
						}
						break;
					case frmMAIN.SET_ADDRESS:
						this.Rcvd_OK = true;
						break;
					case frmMAIN.FACTORY_SETUP:
						if (frmMAIN.newstr.Substring(12, 3) == "000")
						{
							this.Rcvd_OK = true;
							Thread.Sleep(50);
						}
						break;
					case frmMAIN.POLL:
					{
						frmMAIN.AddressID = Convert.ToInt32(frmMAIN.newstr.Substring(8, 3));
						this.Rcvd_OK = true;
						break;
					}
					}
					if (this.Rcvd_OK)
					{
						this.UpdateCtr++;
						this.Rcvd_OK = false;
						if (frmMAIN.CheckSumError)
						{
							this.UpdateCtr--;
							frmMAIN.CS_Error_Counter++;
						}
						else
						{
							frmMAIN.CS_Error_Counter = 0;
						}
					}
					// Step 8 sets Verifying before its poll goes out, so that reply and the later
					// read-backs arrive in the verify branch.
					if (this.UpdateCtr != frmMAIN.UPDATES_DONE)
					{
						this.button2.PerformClick();
						return;
					}
					this.UpdateCtr = 0;
					this.UpdateButtonUsed = false;
					this.progressBar1.Visible = false;
					this.progressBar1.Enabled = false;
					return;
				}
				else if (this.Verifying)
				{
					// Clearing the command makes no case match, so UpdateCtr stays and the same
					// read-back is requested again.
					if (frmMAIN.CheckSumError)
					{
						frmMAIN.txMessageCommand = 0;
					}
					switch (frmMAIN.txMessageCommand)
					{
					case frmMAIN.COIN_ID_REQUEST:
					{
						frmMAIN.CoinID = "";
						this.UpdateCtr++;
						frmMAIN.DataOffset = 16;
						while (frmMAIN.NumberDataRcvd != 0)
						{
							frmMAIN.CoinID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
							frmMAIN.DataOffset += 4;
							frmMAIN.NumberDataRcvd--;
						}
						this.cbCOIN_ID.Text = frmMAIN.CoinID;
						break;
					}
					case frmMAIN.SERIAL_NUMBER_REQUEST:
					{
						frmMAIN.Serial1 = Convert.ToInt32(frmMAIN.newstr.Substring(16, 3));
						frmMAIN.Serial2 = Convert.ToInt32(frmMAIN.newstr.Substring(20, 3));
						frmMAIN.Serial3 = Convert.ToInt32(frmMAIN.newstr.Substring(24, 3));
						frmMAIN.Serialnumber = frmMAIN.Serial3 * 256;
						frmMAIN.Serialnumber += frmMAIN.Serial2;
						frmMAIN.Serialnumber *= 256;
						frmMAIN.Serialnumber += frmMAIN.Serial1;
						this.tbSERIAL_NUMBER.Text = frmMAIN.Serialnumber.ToString("#00000000");
						this.UpdateCtr++;
						break;
					}
					case frmMAIN.PRODUCT_CODE_REQUEST:
					{
						frmMAIN.ProductID = "";
						this.UpdateCtr++;
						frmMAIN.DataOffset = 16;
						while (frmMAIN.NumberDataRcvd != 0)
						{
							frmMAIN.ProductID += Convert.ToChar(Convert.ToInt32(frmMAIN.newstr.Substring(frmMAIN.DataOffset, 3)));
							frmMAIN.DataOffset += 4;
							frmMAIN.NumberDataRcvd--;
						}
						this.cbDEVICE_ID.Text = frmMAIN.ProductID;
						break;
					}
					case frmMAIN.POLL:
					{
						frmMAIN.AddressID = Convert.ToInt32(frmMAIN.newstr.Substring(8, 3));
						this.tbADDRESS.Text = frmMAIN.AddressID.ToString();
						this.UpdateCtr++;
						break;
					}
					}
					if (this.UpdateCtr != frmMAIN.UPDATES_DONE)
					{
						this.button2.PerformClick();
						return;
					}
					this.UpdateCtr = 0;
					this.progressBar1.Visible = false;
					this.progressBar1.Enabled = false;
					// Only fields whose Write box is checked are compared; see VerifyCheck.
					if (this.VerifyCheck())
					{
						MessageBox.Show("Update Successful", "Update", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						MessageBox.Show("Update Failure", "Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					frmMAIN.VerifyOK = false;
					this.Verifying = false;
					// Only ckSERIAL is unchecked after each Write; the other boxes keep their
					// state.
					this.ckSERIAL.Checked = false;
					return;
				}
				else if (this.Testing && !frmMAIN.CheckSumError)
				{
					// Dispense steps 1 to 6. TestCtr advances after every checksum-good reply
					// whatever Rcvd_OK holds; only the status case can hold it back.
					switch (frmMAIN.txMessageCommand)
					{
					case frmMAIN.SERIAL_NUMBER_REQUEST:
					{
						frmMAIN.Serial1 = Convert.ToInt32(frmMAIN.newstr.Substring(16, 3));
						frmMAIN.Serial2 = Convert.ToInt32(frmMAIN.newstr.Substring(20, 3));
						frmMAIN.Serial3 = Convert.ToInt32(frmMAIN.newstr.Substring(24, 3));
						frmMAIN.Serialnumber = frmMAIN.Serial3 * 256;
						frmMAIN.Serialnumber += frmMAIN.Serial2;
						frmMAIN.Serialnumber *= 256;
						frmMAIN.Serialnumber += frmMAIN.Serial1;
						this.tbSERIAL_NUMBER.Text = frmMAIN.Serialnumber.ToString("#00000000");
						this.Rcvd_OK = true;
						break;
					}
					case frmMAIN.ENABLE_HOPPER:
						if (frmMAIN.newstr.Substring(12, 3) == "000")
						{
							this.Rcvd_OK = true;
						}
						break;
					case 165:
						break;
					case frmMAIN.HOPPER_STATUS_REQUEST:
						// While status data byte 1 is not 0, this decrement cancels the increment
						// below, so step 6 requests the status again.
						if (frmMAIN.newstr.Substring(20, 3) != "000")
						{
							this.TestCtr--;
						}
						else
						{
							frmMAIN.CoinsDispensed = Convert.ToInt32(frmMAIN.newstr.Substring(24, 3));
							frmMAIN.CoinsRemaining = Convert.ToInt32(frmMAIN.newstr.Substring(28, 3));
							// For 10 requested: 10 paid and 0 left shows success, 0 paid and 10
							// left shows the empty-hopper message, 6 paid and 4 left shows the
							// partial message, and any other mix shows nothing.
							if (frmMAIN.CoinsDispensed == clsSystem.CoinsToDisp && frmMAIN.CoinsRemaining == 0)
							{
								this.DispenseOK = true;
							}
							if (this.DispenseOK)
							{
								MessageBox.Show(clsSystem.CoinsToDisp + " Coins have been successfully dispensed.", "Dispense OK", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							}
							else if (frmMAIN.CoinsRemaining == clsSystem.CoinsToDisp)
							{
								MessageBox.Show(string.Concat(new string[]
								{
									"No Coins have been dispensed.",
									Environment.NewLine,
									Environment.NewLine,
									"The hopper maybe empty.",
									Environment.NewLine,
									Environment.NewLine,
									"If coins have been dispensed,",
									Environment.NewLine,
									"the sensor / counter maybe faulty."
								}), "Dispense Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
							else if (frmMAIN.CoinsRemaining + frmMAIN.CoinsDispensed == clsSystem.CoinsToDisp)
							{
								MessageBox.Show(string.Concat(new string[]
								{
									"Unable to complete dispense cycle",
									Environment.NewLine,
									frmMAIN.CoinsDispensed.ToString(),
									" Coins have been dispensed.",
									Environment.NewLine,
									frmMAIN.CoinsRemaining.ToString(),
									" Coins have not been dispensed.",
									Environment.NewLine,
									Environment.NewLine,
									"There maybe be insuffceint coins in the hopper.",
									Environment.NewLine,
									Environment.NewLine,
									"If the correct number of coins have been dispensed,",
									Environment.NewLine,
									"there maybe a problem with the sensor / counter."
								}), "Dispense Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
							this.Dispensing = false;
						}
						break;
					case frmMAIN.DISPENSE:
						if (frmMAIN.newstr.Substring(12, 3) == "000")
						{
							this.Rcvd_OK = true;
							this.Dispensing = true;
						}
						break;
					default:
						if (frmMAIN.txMessageCommand == frmMAIN.POLL)
						{
							frmMAIN.AddressID = Convert.ToInt32(frmMAIN.newstr.Substring(8, 3));
							this.tbADDRESS.Text = frmMAIN.AddressID.ToString();
							this.Rcvd_OK = true;
						}
						break;
					}
					// At TESTCTRDONE the job ends; below it the click sends the next step from
					// btnTEST_Click.
					this.TestCtr++;
					if (this.TestCtr != frmMAIN.TESTCTRDONE)
					{
						this.btnTEST.PerformClick();
						return;
					}
					this.Testing = false;
					this.TestCtr = 0;
					this.progressBar1.Visible = false;
					this.progressBar1.Enabled = false;
				}
				else if (this.Testing)
				{
					// A checksum error during Dispense is not retried here; TestCtr keeps its
					// step.
					this.HopperError();
				}
				return;
			}
		}

		/// <summary>
		/// Convert.ToChar(string) needs exactly one character; any other length throws
		/// FormatException.
		/// </summary>
		public static int ConvertStringToAsciiValue(string thisValue)
		{
			return Convert.ToInt32(Convert.ToChar(thisValue));
		}

		/// <summary>
		/// Sends POLL with no data. Read All, Write and Dispense poll address 0 and take the device
		/// address from the reply. For address 0: 0 + 1 + 254 = 255, checksum 1, frame 0, 0, 1,
		/// 254, 1.
		/// </summary>
		private void PollDevice(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.POLL;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				frmMAIN.POLL,
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Same five-byte shape as PollDevice; its three reply data bytes become Serialnumber. For
		/// address 3: 3 + 1 + 242 = 246, checksum 10.
		/// </summary>
		private void GetSerialNumber(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.SERIAL_NUMBER_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 4; the text reply goes to lbMANUFACTURER. For address 3: 3 + 1 + 246 =
		/// 250, checksum 6.
		/// </summary>
		private void GetManufacturer(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.MANUFACTURER_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 2 and Write step 10; the text reply fills cbDEVICE_ID and ProductID. For
		/// address 3: 3 + 1 + 244 = 248, checksum 8.
		/// </summary>
		private void GetProductCode(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.PRODUCT_CODE_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 3 and Write step 11; the text reply fills cbCOIN_ID and CoinID. For
		/// address 3: 3 + 1 + 171 = 175, checksum 81.
		/// </summary>
		private void GetCoinID(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.COIN_ID_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 5; the text reply goes to lbREVISION. For address 3: 3 + 1 + 241 = 245,
		/// checksum 11.
		/// </summary>
		private void GetRevision(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.SOFTWARE_REVISION_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 6; the text reply goes to lbCAT. For address 3: 3 + 1 + 245 = 249,
		/// checksum 7.
		/// </summary>
		private void GetCategory(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.CATEGORY_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Read All step 7, the last; the text reply goes to lbBUILD. For address 3: 3 + 1 + 192 =
		/// 196, checksum 60.
		/// </summary>
		private void GetBuild(int thisAddress)
		{
			frmMAIN.txMessageTo = thisAddress;
			frmMAIN.txMessageByteCount = 0;
			frmMAIN.txMessageFrom = 1;
			frmMAIN.txMessageCommand = frmMAIN.BUILD_CODE_REQUEST;
			frmMAIN.txMessageCheckSum = frmMAIN.txMessageTo + frmMAIN.txMessageFrom + frmMAIN.txMessageCommand;
			while (frmMAIN.txMessageCheckSum > 256)
			{
				frmMAIN.txMessageCheckSum -= 256;
			}
			frmMAIN.txMessageCheckSum = 256 - frmMAIN.txMessageCheckSum;
			this.CommandIssued = true;
			frmMAIN.strDataStream = "";
			frmMAIN.CharsSent = 5;
			this.serialPort1.Write(new byte[]
			{
				Convert.ToByte(frmMAIN.txMessageTo),
				0,
				Convert.ToByte(frmMAIN.txMessageFrom),
				Convert.ToByte(frmMAIN.txMessageCommand),
				Convert.ToByte(frmMAIN.txMessageCheckSum)
			}, 0, 5);
		}

		/// <summary>
		/// Adds every name from SerialPort.GetPortNames to cbCOMMS and sorts the list; with no
		/// ports the list stays empty.
		/// </summary>
		private void FindPorts()
		{
			frmMAIN.ports = SerialPort.GetPortNames();
			frmMAIN.NumberOfPorts = frmMAIN.ports.Length;
			int i = 0;
			while (frmMAIN.NumberOfPorts != 0)
			{
				this.cbCOMMS.Items.Add(frmMAIN.ports[i]);
				i++;
				frmMAIN.NumberOfPorts--;
			}
			this.cbCOMMS.Sorted = true;
		}

		private void frmMAIN_Load(object sender, EventArgs e)
		{
			this.lbINFO.Text = INFO_TEXT;
			// The settings and the Read, Write and Dispense buttons stay disabled until a port
			// opens in cbCOMMS_SelectedIndexChanged.
			this.gbCOIN_ID.Enabled = false;
			this.gbDEVICE_ID.Enabled = false;
			this.gbSERIAL_NUMBER.Enabled = false;
			this.gbADDRESS.Enabled = false;
			this.button1.Enabled = false;
			this.button2.Enabled = false;
			this.btnTEST.Enabled = false;
			this.Dispensing = false;
			this.FindPorts();
			try
			{
				// Reads the port name saved by cbCOMMS_SelectedIndexChanged and keeps its first
				// four characters, such as COM3; a missing file or text under four characters
				// throws and lands in the catch.
				System.IO.StreamReader streamReader = new System.IO.StreamReader("C:\\Program Files\\Contoso Hoppers Ltd\\cctalk\\chlcct.dll");
				string text = streamReader.ReadToEnd();
				text = text.Substring(0, 4);
				streamReader.Close();
				streamReader.Dispose();
				this.cbCOMMS.Text = text;
			}
			catch
			{
				// With no saved name the combo shows Select, and the settings folder is created so
				// a later save can succeed.
				this.cbCOMMS.Text = "Select";
				System.IO.Directory.CreateDirectory("C:\\Program Files\\Contoso Hoppers Ltd\\cctalk");
			}
			this.progressBar1.Visible = false;
			this.timer1.Enabled = false;
			this.cbDEVICE_ID.Sorted = true;
			MessageReceived.DataRcvd += new MessageReceived.MessageReceivedHandler(this.OnMessageReceivedDataRcvd);
		}

		/// <summary>
		/// Sends the Read All request for CommandCtr: 0 poll, 1 serial number, 2 product code, 3
		/// coin ID, 4 manufacturer, 5 revision, 6 category, 7 build code. The reply handler clicks
		/// this button again for every following step.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			this.CheckButtonUsed = true;
			this.progressBar1.Visible = true;
			this.progressBar1.Enabled = true;
			this.Bytes2Rcv = 1000;
			// Drops bytes left from an earlier exchange so the byte count starts with the new
			// reply.
			this.serialPort1.DiscardInBuffer();
			// Step 0 also clears every shown value, so nothing from an earlier read lingers.
			if (this.CommandCtr == 0)
			{
				this.CheckDone = false;
				this.RcvByteCtr = 0;
				this.lbBUILD.Text = "";
				this.lbCAT.Text = "";
				this.lbMANUFACTURER.Text = "";
				this.lbREVISION.Text = "";
				this.cbCOIN_ID.Text = "";
				this.cbDEVICE_ID.Text = "";
				this.tbSERIAL_NUMBER.Text = "";
				this.tbADDRESS.Text = "";
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.PollDevice(0);
			}
			if (this.CommandCtr == 1)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetSerialNumber(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 2)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetProductCode(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 3)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetCoinID(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 4)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetManufacturer(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 5)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetRevision(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 6)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetCategory(frmMAIN.AddressID);
			}
			if (this.CommandCtr == 7)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetBuild(frmMAIN.AddressID);
			}
		}

		/// <summary>
		/// Reads one byte per timer1 tick on the UI thread, blocking up to the 500 ms ReadTimeout;
		/// a timeout goes to HopperError. With CharsSent 5 and a reply 1, 0, 2, 0, 253: byte 6
		/// drops Bytes2Rcv to 999, byte 7 (length 0) sets it to 3, and bytes 8 to 10 bring it to 0.
		/// </summary>
		private void Read_Serial()
		{
			byte[] buffer = new byte[1];
			try
			{
				this.serialPort1.Read(buffer, 0, 1);
			}
			catch (TimeoutException)
			{
				this.HopperError();
				return;
			}
			if (this.ReceiveData != null)
			{
				this.ReceiveData(buffer);
				this.serialPort1.DiscardInBuffer();
			}
			int i = 0;
			while (i != buffer.Length)
			{
				if (this.CommandIssued)
				{
					this.RcvByteCtr++;
				}
				// Received bytes up to CharsSent are skipped; every later byte is appended and
				// counted off Bytes2Rcv.
				if (this.RcvByteCtr > frmMAIN.CharsSent)
				{
					frmMAIN.strDataStream = frmMAIN.strDataStream + buffer[i].ToString("#000") + "-";
					this.Bytes2Rcv--;
				}
				if (this.RcvByteCtr == frmMAIN.CharsSent + 2)
				{
					this.Bytes2Rcv = buffer[i] + 3;
				}
				i++;
			}
			frmMAIN.MessageTimer = 0;
		}

		private void serialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
		}

		/// <summary>
		/// Checks for a complete reply before reading, so no Read is attempted once Bytes2Rcv is 0.
		/// timer1 is already off when the reply is handed on, and the next step's button turns it
		/// back on.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			frmMAIN.MessageTimer++;
			if (this.Bytes2Rcv == 0 && this.CommandIssued)
			{
				this.CommandIssued = false;
				this.timer1.Enabled = false;
				new MessageReceived().DataRcvdOK();
				return;
			}
			this.Read_Serial();
		}

		/// <summary>
		/// Sends the Write step for UpdateCtr: 0 poll, 1 enable, 2 mode on, 3 coin ID, 4 device ID,
		/// 5 serial number, 6 address, 7 mode off, then read-backs 8 poll, 9 serial number, 10
		/// product code, 11 coin ID. The tests run in order without else, so a setter that skips
		/// and bumps UpdateCtr lets the next step go out in the same click.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			// With no Write box checked nothing is sent and UpdateCtr stays where it was.
			if (!this.ckADDRESS.Checked && !this.ckCOIN.Checked && !this.ckDEVICE.Checked && !this.ckSERIAL.Checked)
			{
				return;
			}
			this.progressBar1.Visible = true;
			this.progressBar1.Enabled = true;
			this.Bytes2Rcv = 1000;
			this.UpdateButtonUsed = true;
			this.serialPort1.DiscardInBuffer();
			if (this.UpdateCtr == 0)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.PollDevice(0);
			}
			if (this.UpdateCtr == 1)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.Enable(frmMAIN.AddressID, true);
			}
			if (this.UpdateCtr == 2)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetModeIn(frmMAIN.AddressID, true);
			}
			if (this.UpdateCtr == 3)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetCoinID(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 4)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetDeviceID(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 5)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetSerialNumber(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 6)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetAddress(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 7)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.SetModeIn(frmMAIN.AddressID, false);
			}
			if (this.UpdateCtr == 8)
			{
				// Verifying has to be set before this poll so its reply goes to the verify branch;
				// the cleared boxes are refilled by the read-backs, while the values to compare
				// were stored by the setters.
				this.Verifying = true;
				this.cbCOIN_ID.Text = "";
				this.cbDEVICE_ID.Text = "";
				this.tbSERIAL_NUMBER.Text = "";
				this.tbADDRESS.Text = "";
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.PollDevice(0);
			}
			if (this.UpdateCtr == 9)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetSerialNumber(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 10)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetProductCode(frmMAIN.AddressID);
			}
			if (this.UpdateCtr == 11)
			{
				this.timer1.Enabled = true;
				frmMAIN.MessageTimer = 0;
				this.RcvByteCtr = 0;
				this.GetCoinID(frmMAIN.AddressID);
			}
		}

		private void button3_Click(object sender, EventArgs e)
		{
			this.SetDeviceID(3);
		}

		/// <summary>
		/// Reopens at 9600 baud, 8 data bits and 500 ms timeouts. The name is saved only after Open
		/// succeeds, and a failed save leaves the port in use; on failure the controls are disabled
		/// again.
		/// </summary>
		private void cbCOMMS_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Closing first is needed because SerialPort does not allow PortName to change while
			// the port is open.
			this.serialPort1.Close();
			this.serialPort1.PortName = this.cbCOMMS.Text;
			this.serialPort1.BaudRate = 9600;
			this.serialPort1.DataBits = 8;
			this.serialPort1.WriteTimeout = 500;
			this.serialPort1.ReadTimeout = 500;
			try
			{
				this.serialPort1.Open();
			}
			catch
			{
				this.ComPortError();
				this.gbCOIN_ID.Enabled = false;
				this.gbDEVICE_ID.Enabled = false;
				this.gbSERIAL_NUMBER.Enabled = false;
				this.gbADDRESS.Enabled = false;
				this.button1.Enabled = false;
				this.button2.Enabled = false;
				this.btnTEST.Enabled = false;
				return;
			}
			try
			{
				System.IO.StreamWriter streamWriter = new System.IO.StreamWriter("C:\\Program Files\\Contoso Hoppers Ltd\\cctalk\\chlcct.dll");
				streamWriter.WriteLine(this.cbCOMMS.Text);
				streamWriter.Close();
				streamWriter.Dispose();
			}
			catch
			{
			}
			this.gbCOIN_ID.Enabled = true;
			this.gbDEVICE_ID.Enabled = true;
			this.gbSERIAL_NUMBER.Enabled = true;
			this.gbADDRESS.Enabled = true;
			this.button1.Enabled = true;
			this.button2.Enabled = true;
			this.btnTEST.Enabled = true;
		}

		/// <summary>
		/// Runs Dispense step TestCtr: 1 poll, 2 serial number, 3 enable, 4 dispense, 5 disable, 6
		/// status. At 0 it first shows frmTest; a quantity still 0 afterwards cancels, otherwise
		/// TestCtr becomes 1 and the poll goes out in the same click.
		/// </summary>
		private void btnTEST_Click(object sender, EventArgs e)
		{
			if (this.TestCtr == 0)
			{
				clsSystem.CoinsToDisp = 0;
				new frmTest().ShowDialog();
				if (clsSystem.CoinsToDisp == 0)
				{
					return;
				}
				this.TestCtr = 1;
			}
			this.progressBar1.Visible = true;
			this.progressBar1.Enabled = true;
			this.Bytes2Rcv = 1000;
			this.timer1.Enabled = true;
			frmMAIN.MessageTimer = 0;
			this.RcvByteCtr = 0;
			this.Testing = true;
			this.serialPort1.DiscardInBuffer();
			if (this.TestCtr == 1)
			{
				this.PollDevice(0);
				this.DispenseOK = false;
			}
			if (this.TestCtr == 2)
			{
				// The serial bytes read here are sent back in the dispense frame at step 4.
				this.GetSerialNumber(frmMAIN.AddressID);
			}
			if (this.TestCtr == 3)
			{
				this.Enable(frmMAIN.AddressID, true);
			}
			if (this.TestCtr == 4)
			{
				this.DispenseHopperCoins(frmMAIN.AddressID, clsSystem.CoinsToDisp);
			}
			if (this.TestCtr == 5)
			{
				// Sets Rcvd_OK and pauses the UI thread 100 ms before the disable frame goes out.
				this.Rcvd_OK = true;
				Thread.Sleep(100);
				this.Enable(frmMAIN.AddressID, false);
			}
			if (this.TestCtr == 6)
			{
				this.GetHopperStatus(frmMAIN.AddressID);
			}
		}

		private void timer2_Tick(object sender, EventArgs e)
		{
		}
	}
}
