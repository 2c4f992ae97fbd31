/*
 * Event data holding a reference-type subject; only this assembly can create it, and handlers may
 * set AddUnderRoot.
 */
using System;

namespace GalvoMex.Collections
{
	public class ParentLessSubjectFoundEventArgs<TSubject> : EventArgs where TSubject : class
	{
		internal ParentLessSubjectFoundEventArgs(TSubject subject)
		{
			Subject = subject;
		}

		public TSubject Subject { get; private set; }
		public bool AddUnderRoot { get; set; }
	}
}
