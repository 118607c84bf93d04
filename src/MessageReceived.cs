namespace cctalk_Config
{
	/// <summary>
	/// Hands a complete reply to every subscriber of DataRcvd. timer1_Tick calls DataRcvdOK once
	/// the reply is gathered in frmMAIN.strDataStream.
	/// </summary>
	public class MessageReceived
	{
		public delegate void MessageReceivedHandler(string msg);

		public static event MessageReceived.MessageReceivedHandler DataRcvd;

		public void DataRcvdOK()
		{
			if (MessageReceived.DataRcvd != null)
			{
				MessageReceived.DataRcvd(frmMAIN.strDataStream);
			}
		}
	}
}
