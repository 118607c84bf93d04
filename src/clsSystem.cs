namespace cctalk_Config
{
	public class clsSystem
	{
		/// <summary>
		/// The number of coins to dispense, set by frmTest; 0 means nothing is sent.
		/// </summary>
		public static int CoinsToDisp;
	}
}
