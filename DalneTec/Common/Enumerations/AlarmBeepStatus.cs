namespace DalneTec.Common.Enumerations
{
	/// <summary>
	/// Sound activation setting.
	/// </summary>
	public enum AlarmBeepStatus
	{
		/// <summary>
		/// Means the alarm will not have any sound.
		/// </summary>
		NoBeepSound = 0,

		/// <summary>
		/// Means the alarm will have a beep sound.
		/// </summary>
		BeepSound = 1,

		/// <summary>
		/// Means the alarm will play a WAV file, which might be a custom one too.
		/// </summary>
		PlayAudioFile = 2
	}
}
