using System;
using System.Runtime.Serialization;

namespace GalvoMex.ExceptionHandling
{
	/// <summary>
	/// An Exception that The ExceptionHAndler Rethrows after handling one of its
	/// InnerExceptions. For Example:
	/// <code>
	///	try
	///	{
	///		// do something that throws an exception!
	///	}
	///	catch(Exception e)
	///	{
	///		// pass it to the handler! (rethrow)
	///		ExceptionHandler.HandleException(e);
	///		// This exception will be of type <c>RethrownException</c>
	///	}
	/// </code>
	/// </summary>
	[Serializable]
	public class RethrownException : Exception
	{
		#region Constructors
		/// <summary>
		/// Fixed text; the real error is available only through InnerException.
		/// </summary>
		const string DEFAULT_MESSAGE = "Exception rethrown by ExceptionHandler. See inner exception value.";

		/// <summary>
		/// Initializes a new instance of the <see cref="RethrownException"/> class.
		/// </summary>
		/// <param name="inner">The inner.</param>
		public RethrownException(Exception inner) : base(DEFAULT_MESSAGE, inner)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RethrownException"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected RethrownException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	} //RethrownException
} //GalvoMex.ExceptionHandling
