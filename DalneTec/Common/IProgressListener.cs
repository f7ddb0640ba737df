namespace DalneTec.Common
{
	/// <summary>
	/// Interface to listen the changes that may happen during the file transfer
	/// </summary>
	public interface IProgressListener
	{
		/// <summary>
		/// Updates the progress.
		/// </summary>
		/// <param name="progress">The progress.</param>
		void ProgressUpdated(double progress);

		/// <summary>
		/// Logs the updated.
		/// </summary>
		/// <param name="loggedLine">The logged line.</param>
		void LogUpdated(string loggedLine);
	}
}
