namespace SharedObjects {
	/// <summary>
	/// An interface to simply output text that comes from system classes to the UI
	/// </summary>
	public interface ILogging	{
		/// <summary>
		/// Writes text to the screen
		/// </summary>
        /// <param name="text">The text</param>
		void appendText(string text);
		
		/// <summary>
		/// Writes a line feed to the screen
		/// </summary>
		void appendTextLn();
		
		/// <summary>
		/// Writes text including a line feed
		/// </summary>
		/// <param name="text">The text</param>
		void appendTextLn(string text);
	}
}
