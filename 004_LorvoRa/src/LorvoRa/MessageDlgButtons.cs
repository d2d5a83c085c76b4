namespace LorvoRa
{
	/// <summary>
	/// The button styles of MessageDlg and MessageCtrl (the int style they take)
	/// </summary>
	public class MessageDlgButtons
	{
		/// <summary>
		/// Values are MessageCtrl styles; styles 1, 2, 6 and 7 have no name here.
		/// </summary>
		public const int OkCancel = 0;
		public const int YesNo = 3;
		public const int OK = 4;
		public const int Ok = OK;
		public const int RetryCancel = 5;
	}

	// callers name the same styles Buttons and MsgButtons
	public class Buttons : MessageDlgButtons { }
	public class MsgButtons : MessageDlgButtons { }
}
