using System;
using System.IO;

namespace HadSdpSupport.IO
{
	/// <summary>
	/// Provides functionality specific to files.
	/// </summary>
	static class FileHelper
	{
		/// <summary>
		/// Check existence. Throws an exception if the file is not found.
		/// </summary>
		/// <param name="filePath">The absolute or relative file path.</param>
		internal static void AssertFileExists(string filePath)
		{
			// Null is rejected first because File.Exists returns false for null and would report
			// it as a missing file.
			if (filePath == null)
				throw new ArgumentNullException("filePath", "File path cannot be null.");

			if (File.Exists(filePath) == false)
				throw new FileNotFoundException("File not found at given file path.", filePath);
		}
	}
}
