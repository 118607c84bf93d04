/*
 * Checks the Dispense button against the hopper process. A payout within stock lowers the stock,
 * and an empty or short stock gives an error naming the coins paid and the coins missing. A
 * cancelled or zero answer sends no frame at all. These tests reuse the shared form and the port B
 * process left by earlier tests.
 */
using System;
using System.Threading;
using Xunit;

namespace cctalk_Config.Tests
{
	public partial class JobsTests
	{
		[Fact]
		public void T7_Dispense_PaysTheCoinsAskedFor()
		{
			Hopper hopper = this.ui.Restart("--stock 12");
			this.ui.DispenseAnswer = 5;
			this.ui.Click("btnTEST");
			Assert.Equal(new[] { "Dispense OK: 5 Coins have been successfully dispensed." }, this.ui.Boxes);
			// 12 in stock minus the 5 paid leaves 7.
			Assert.Equal("7", hopper.State("stock"));
		}

		[Fact]
		public void T8_Dispense_ReportsAnEmptyOrShortHopperAndSendsNothingForNoCoins()
		{
			this.ui.DispenseAnswer = 5;
			this.ui.Restart("--stock 0");
			this.ui.Click("btnTEST");
			Assert.StartsWith("Dispense Error: No Coins have been dispensed.", Assert.Single(this.ui.Boxes));

			Hopper hopper = this.ui.Restart("--stock 3");
			this.ui.Click("btnTEST");
			// Stock 3 against 5 asked: 3 are paid, 2 are short, and the stock ends at 0.
			Assert.StartsWith("Dispense Error: Unable to complete dispense cycle" + Environment.NewLine + "3 Coins have been dispensed." + Environment.NewLine + "2 Coins have not been dispensed.", Assert.Single(this.ui.Boxes));
			Assert.Equal("0", hopper.State("stock"));

			foreach (int? answer in new int?[] { null, 0 })
			{
				int frames = hopper.Frames;
				this.ui.DispenseAnswer = answer;
				this.ui.Click("btnTEST");
				// Waits so that a frame sent late would still show up in the count.
				Thread.Sleep(300);
				Assert.Equal(frames, hopper.Frames);
				Assert.Empty(this.ui.Boxes);
			}

			this.ui.DispenseAnswer = 5;
			this.WriteAfterAHardwareError(hopper, "btnTEST", "777");
		}
	}
}
