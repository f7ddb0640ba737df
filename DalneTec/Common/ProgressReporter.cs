namespace DalneTec.Common
{
	/// <summary>
	/// Passes the progress (0 to 100) and the log lines of a long job to its listener, if one is set.
	/// </summary>
	public class ProgressReporter
	{
		private double _progress;

		public IProgressListener ProgressListener { get; set; }

		public double Progress
		{
			get => _progress;
			set
			{
				_progress = value;
				ProgressListener?.ProgressUpdated(value);
			}
		}

		public void LogLine(string line)
		{
			ProgressListener?.LogUpdated(line);
		}
	}
}
