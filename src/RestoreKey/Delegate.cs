/*
 * Declares delegate signatures: one passes a message with two integers, two pass a ProgressBar
 * with an integer value.
 */
using System.Windows.Forms;

namespace RestoreKey
{
	public delegate void UpdateFiLeDelegate(string msg1,int count,int nb);
	
	public delegate void IncreaseProgressBarDelegateHandler(ProgressBar pgb, int value);
	/// <summary>
	/// Internal, unlike the other two, so only code in this assembly can use it.
	/// </summary>
	internal delegate void SetProgressBarDelegateHandler(ProgressBar pgb,int value);

}
