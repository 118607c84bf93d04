/*
 * Drives the one shared frmMAIN through FormFixture, with tests run in ordinal name order from T1
 * to T8. Each test therefore starts from the port and hopper state the previous one left. A test
 * picks a port, fills the settings, clicks a button, then compares message boxes, enabled
 * controls, shown texts and the state lines the hopper process prints.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace cctalk_Config.Tests
{
	[TestCaseOrderer("cctalk_Config.Tests.ByName", "cctalk_Config.Tests")]
	public partial class JobsTests : IClassFixture<FormFixture>
	{
		/// <summary>
		/// These are the controls that a successfully opened port enables. Enabled returns them in
		/// this order, so tests compare against this array directly.
		/// </summary>
		private static readonly string[] Settings = { "gbCOIN_ID", "gbDEVICE_ID", "gbSERIAL_NUMBER", "gbADDRESS", "button1", "button2", "btnTEST" };
		private readonly FormFixture ui;

		public JobsTests(FormFixture ui)
		{
			this.ui = ui;
		}

		/// <summary>
		/// Reads Enabled on the form's own thread, because WinForms controls belong to the thread
		/// that created them.
		/// </summary>
		private string[] Enabled()
		{
			string[] enabled = null;
			this.ui.OnUi(() => enabled = Settings.Where(name => this.ui.Control<Control>(name).Enabled).ToArray());
			return enabled;
		}

		/// <summary>
		/// Returns the coin, device, serial and address fields, then the four info labels, each
		/// read through ui.Text on the form's thread.
		/// </summary>
		private string[] Shown()
		{
			return new[] { "cbCOIN_ID", "cbDEVICE_ID", "tbSERIAL_NUMBER", "tbADDRESS", "lbMANUFACTURER", "lbREVISION", "lbCAT", "lbBUILD" }.Select(this.ui.Text).ToArray();
		}

		/// <summary>
		/// Loses the replies to the button's job, which shows a Hardware Error, then checks that a
		/// Write of the serial number runs as a job of its own.
		/// </summary>
		private void WriteAfterAHardwareError(Hopper hopper, string button, string serial)
		{
			// STOP freezes the hopper process so the job's replies never arrive, and CONT after
			// the click lets it run again.
			hopper.Signal("STOP");
			this.ui.Click(button);
			hopper.Signal("CONT");
			Assert.StartsWith("cctalk Error: Hardware Error.", Assert.Single(this.ui.Boxes));
			// Lets the resumed process deal with frames queued while it was stopped before the
			// Write begins.
			Thread.Sleep(1000);
			// Ticks only ckSERIAL, so only the serial number is written.
			this.Fill("", "", serial, "", "ckSERIAL");
			this.ui.Click("button2");
			Assert.Equal(new[] { "Update: Update Successful" }, this.ui.Boxes);
		}

		/// <summary>
		/// Sets all four fields and ticks exactly the named boxes, unticking the rest, so no tick
		/// carries over from an earlier test.
		/// </summary>
		private void Fill(string coin, string device, string serial, string address, params string[] ticked)
		{
			this.ui.OnUi(() =>
			{
				this.ui.Control<ComboBox>("cbCOIN_ID").Text = coin;
				this.ui.Control<ComboBox>("cbDEVICE_ID").Text = device;
				this.ui.Control<TextBox>("tbSERIAL_NUMBER").Text = serial;
				this.ui.Control<TextBox>("tbADDRESS").Text = address;
				foreach (string name in new[] { "ckCOIN", "ckDEVICE", "ckSERIAL", "ckADDRESS" })
				{
					this.ui.Control<CheckBox>(name).Checked = ticked.Contains(name);
				}
			});
		}

		[Fact]
		public void T1_Start_ShowsInfoAndPortsAndKeepsSettingsDisabled()
		{
			// T1 runs before any port is picked, so the combo still reads Select and no setting is
			// enabled.
			Assert.Equal("CHL cctalk Config Manager", this.ui.Form.Text);
			Assert.Equal(frmMAIN.INFO_TEXT, this.ui.Text("lbINFO"));
			Assert.Equal("Select", this.ui.Text("cbCOMMS"));
			Assert.Empty(this.Enabled());
			string[] ports = null;
			this.ui.OnUi(() => ports = this.ui.Control<ComboBox>("cbCOMMS").Items.Cast<string>().ToArray());
			Assert.Contains(FormFixture.PortA, ports);
			Assert.Contains(FormFixture.PortB, ports);
		}

		[Fact]
		public void T2_OpenPort_EnablesSettingsAndSavesTheName_OrShowsAnError()
		{
			// Adds a name no hopper process listens on, so opening it fails.
			this.ui.OnUi(() => this.ui.Control<ComboBox>("cbCOMMS").Items.Add("/dev/ttyUSB_missing"));
			this.ui.Select("/dev/ttyUSB_missing");
			Assert.StartsWith("COM Port: Com port could not be opened.", Assert.Single(this.ui.Boxes));
			Assert.Empty(this.Enabled());

			// Blocks the saved-port file with a directory of the same name. Opening port B must
			// still show no message box and enable every setting.
			Directory.CreateDirectory(FormFixture.SavedPort);
			this.ui.Select(FormFixture.PortB);
			Directory.Delete(FormFixture.SavedPort);
			Assert.Empty(this.ui.Boxes);
			Assert.Equal(Settings, this.Enabled());

			// Opening a missing port after a good one disables the settings again.
			this.ui.Select("/dev/ttyUSB_missing");
			Assert.Empty(this.Enabled());
			this.ui.Select(FormFixture.PortA);
			Assert.Empty(this.ui.Boxes);
			Assert.Equal(Settings, this.Enabled());
			// The file holds the last port opened, PortA, followed by a line break.
			Assert.Equal(FormFixture.PortA + Environment.NewLine, File.ReadAllText(FormFixture.SavedPort));
		}

		[Fact]
		public void T3_ReadAll_ShowsTheValuesOfEachHopper()
		{
			this.ui.Select(FormFixture.PortA);
			this.ui.Click("button1");
			Assert.Empty(this.ui.Boxes);
			// The device ID is shown padded to 12 characters and the serial to 8 digits, for
			// example 70000 as 00070000.
			Assert.Equal(new[] { "GB100A", "SCH-700/U1S ", "00070000", "3", "Manufacturer: CHL", "Firmware Rev: V1.05", "Category: Payout", "Build Code: STD" }, this.Shown());

			this.ui.Select(FormFixture.PortB);
			this.ui.Click("button1");
			Assert.Equal(new[] { "EU050A", "SH-400      ", "00123456", "7", "Manufacturer: XYZ", "Firmware Rev: V2.00", "Category: Hopper", "Build Code: B2" }, this.Shown());
		}

		[Fact]
		public void T4_Write_StoresTheTickedSettingsAndShowsWhatIsReadBack()
		{
			Hopper hopper = this.ui.Hoppers[FormFixture.PortA];
			this.ui.Select(FormFixture.PortA);
			this.Fill("EU200A", "DH-750", "1234567", "5", "ckCOIN", "ckDEVICE", "ckSERIAL", "ckADDRESS");
			this.ui.Click("button2");
			Assert.Equal(new[] { "Update: Update Successful" }, this.ui.Boxes);
			// The hopper stores the serial as 1234567, while the form shows it padded to 8 digits
			// as 01234567.
			Assert.Equal(new[] { "5", "1234567", "DH-750      ", "EU200A" }, new[] { "address", "serial", "product", "coin" }.Select(hopper.State));
			Assert.Equal(new[] { "EU200A", "DH-750      ", "01234567", "5" }, this.Shown().Take(4));
		}

		[Fact]
		public void T5_Write_SendsOnlyWhatIsTickedAndFailsOnADeviceIdCutTo12()
		{
			Hopper hopper = this.ui.Hoppers[FormFixture.PortA];
			this.ui.Select(FormFixture.PortA);
			// With nothing ticked, the click must send no frame and show no box.
			this.Fill("EU200A", "DH-750", "", "", new string[0]);
			int frames = hopper.Frames;
			this.ui.Click("button2");
			Thread.Sleep(300);
			Assert.Equal(frames, hopper.Frames);
			Assert.Empty(this.ui.Boxes);

			// A 15-character device ID reaches the hopper cut to its first 12, ABCDEFGHIJKL, and
			// the update still reports failure.
			this.Fill("EU200A", "ABCDEFGHIJKLMNO", "", "", "ckDEVICE");
			this.ui.Click("button2");
			Assert.Equal(new[] { "Update: Update Failure" }, this.ui.Boxes);
			Assert.Equal("ABCDEFGHIJKL", hopper.State("product"));

			// Coin EU500A is written even though the empty serial and address make the update
			// fail.
			this.Fill("EU500A", "", "", "", "ckCOIN", "ckSERIAL", "ckADDRESS");
			this.ui.Click("button2");
			Assert.Equal(new[] { "Update: Update Failure" }, this.ui.Boxes);
			Assert.Equal("EU500A", hopper.State("coin"));

			// With Select as the coin ID, no later line may contain the checked byte run and the
			// coin stays EU500A, though one message box still appears.
			this.Fill("Select", "", "", "", "ckCOIN");
			// Here frames counts all printed lines, so Skip keeps only those printed after the
			// click.
			frames = hopper.Lines.Count;
			this.ui.Click("button2");
			Assert.Single(this.ui.Boxes);
			Assert.DoesNotContain(hopper.Lines.Skip(frames), line => line.Contains(" 255 119 11 "));
			Assert.Equal("EU500A", hopper.State("coin"));
		}

		[Fact]
		public void T6_NoReply_ShowsAHardwareErrorAndReadsAgainAfterwards()
		{
			Hopper hopper = this.ui.Hoppers[FormFixture.PortB];
			this.ui.Select(FormFixture.PortB);
			this.WriteAfterAHardwareError(hopper, "button1", "555");
			// A fresh Read All now succeeds and shows the written serial padded, 555 as 00000555.
			this.ui.Click("button1");
			Assert.Empty(this.ui.Boxes);
			Assert.Equal("00000555", this.ui.Text("tbSERIAL_NUMBER"));

			// An empty coin blanks the coin field, while the other values match the defaults seen
			// on port A in T3.
			this.ui.Restart("--coin=");
			this.ui.Click("button1");
			Assert.Empty(this.ui.Boxes);
			Assert.Equal(new[] { "", "SCH-700/U1S ", "00070000", "3" }, this.Shown().Take(4));
		}
	}
}
