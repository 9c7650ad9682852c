using System;

namespace Quest.MaintenancePlan.PL.Builder
{
	/// <summary>
	/// Exception thrown when building fails.
	/// </summary>
	internal class BuilderException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:System.Exception"/> class with default properties.
		/// </summary>
		public BuilderException(BuilderResult result)
		{
			// Without a message, Message falls back to the default text of Exception, so Result
			// carries the only detail.
			Result = result;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:System.Exception"/> class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		/// <param name="result"></param>
		public BuilderException(string message, BuilderResult result)
			: base(message)
		{
			Result = result;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:System.Exception"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception. </param><param name="result"></param><param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not null, the current exception is raised in a catch block that handles the inner exception.</param>
		public BuilderException(string message, BuilderResult result, Exception innerException)
			: base(message, innerException)
		{
			Result = result;
		}

		/// <summary>
		/// Every constructor sets it and it is read-only from outside, so the code given at
		/// construction is the one callers see.
		/// </summary>
		public BuilderResult Result { get; private set; }
	}
}
