/*
 * Writes diagnostic lines to HadSdpSupport.txt under the common application data folder, and opens
 * that file on the first write. WriteLine is Conditional("LOGGER"), so builds without that symbol
 * drop the calls and never create the file.
 */
using System;
using System.IO;

namespace HadSdpSupport.IO
{
	static class Logger
	{
		static StreamWriter writer = null;
		static StreamWriter Writer
		{
			get
			{
				if (writer == null)
				{
					string commonDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

					//E.g. C:\ProgramData\DortaTor\HadSdpSupport
					string logDir = Path.Combine(commonDir, @"DortaTor\HadSdpSupport");

					//Ex. C:\ProgramData\DortaTor\HadSdpSupport\HadSdpSupport.txt
					string logFile = Path.Combine(logDir, "HadSdpSupport.txt");
					if (Directory.Exists(logDir) == false)
						Directory.CreateDirectory(logDir);
					
					// Passing false overwrites the previous log; AutoFlush writes each line to
					// disk without a Close call.
					writer = new StreamWriter(logFile, false);
					writer.AutoFlush = true;
				}
				return writer;
			}
		}
		
		[System.Diagnostics.Conditional("LOGGER")]
		static internal void WriteLine(string message)
		{
			Writer.WriteLine(message);
		}
	}
}
