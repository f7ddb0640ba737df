namespace DalneTec.Devices.Api
{
	/// <summary>
	/// the event that will raise whenever the mjpeg server has changed.
	/// </summary>
	public class VideoServerChangedEventArgs : EventArgs
	{
		public VideoServerChangedEventArgs(string name)
		{
			// stored as given, with no null check, and fixed after construction.
			this.Name = name;
		}

		/// <summary>the new server's Name </summary>
		public string Name { get; }
	}
}
