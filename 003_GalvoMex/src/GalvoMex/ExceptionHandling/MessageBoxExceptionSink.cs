using System.Windows.Forms;

namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// Implementation of the <see cref="ExceptionSink"></see> class designed to
	/// post exceptions to a messagebox.
	/// </summary>
	public class MessageBoxExceptionSink : ExceptionSink
	{
		#region Public Methods

		/// <summary>
		/// Logs the exception to a messagebox dialog.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="source">The source that caused the exception.</param>
		public override void LogException(string message, string source)
		{
			// Modal and blocking: the calling thread waits until the user closes the dialog. The
			// source goes into the caption, so an empty source leaves only "Exception!" there.
			MessageBox.Show(message, string.Format("{0} Exception!", source),
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion
	} //MessageBoxExceptionSink
} //GalvoMex.ExceptionHandling
