namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
	/// <summary>
	/// Enumerates the possible values of the Use Current/Defaults combobox.
	/// </summary>
	public enum DefaultVolumeSetting
	{
		/// <summary>
		/// The explicit values keep each choice tied to its place in the combobox, so do not
		/// renumber them.
		/// </summary>
		AllAudio = 0,
		MicVolumeOnly = 1
	}
}
