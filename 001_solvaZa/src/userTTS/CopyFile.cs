using System;

namespace solvaZa.userTTS
{
	/// <summary>
	/// Copy File from source file to destination file
	/// </summary>
	public class CopyFile
	{
		private System.IO.FileStream inf = null;

		private System.IO.FileStream outf = null;

		/// <summary>
		/// copyfile
		/// </summary>
		/// <param name="sourcePathFile"></param>
		/// <param name="destPathFile"></param>
		public void copyFile(string sourcePathFile, string destPathFile)
		{
			try
			{
				// Source is opened first, so a missing source throws before the destination is
				// deleted and leaves the destination untouched.
				inf = System.IO.File.OpenRead(sourcePathFile);

				// Deleting first makes OpenWrite start from an empty file; without it a shorter
				// source would leave the old tail behind.
				System.IO.File.Delete(destPathFile);
				outf = System.IO.File.OpenWrite(destPathFile);

				// Copies the bytes as they are, so encoding and line ends stay the source's.
				inf.CopyTo(outf);
			}
			catch(Exception )
			{
				// The caller learns that the destination may be missing or cut short.
				throw;
			}
			finally
			{
				// Fields are never reset to null, so a later call closes the streams again.
				if(inf != null) inf.Close();
				if(outf != null) outf.Close();
			}
		}
	}
}
