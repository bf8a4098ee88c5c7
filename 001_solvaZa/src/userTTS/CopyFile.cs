using System;

namespace solvaZa.userTTS
{
	/// <summary>
	/// Copy File from source file to destination file
	/// </summary>
	public class CopyFile
	{
		private string parm = null;

		private System.IO.FileStream inf = null;
		private System.IO.StreamReader reader = null;

		private System.IO.FileStream outf = null;
		private System.IO.StreamWriter writer = null;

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
				reader = new System.IO.StreamReader(inf);

				// Deleting first makes OpenWrite start from an empty file; without it a shorter
				// source would leave the old tail behind.
				System.IO.File.Delete(destPathFile);
				outf = System.IO.File.OpenWrite(destPathFile);
				writer = new System.IO.StreamWriter(outf);

				// Copies line by line, so every line ends with the writer's newline even if the
				// source's last line had none.
				while((parm = reader.ReadLine()) != null)
				{
					writer.WriteLine(parm);
					writer.Flush();
				}
			}
			catch(Exception )
			{
			}
			finally
			{
				// Readers and writers are closed before their streams; fields are never reset to
				// null, so a later call reuses them.
				if(reader != null) reader.Close();
				if(inf != null) inf.Close();
				if(writer != null) writer.Close();
				if(outf != null) outf.Close();
			}
		}
	}
}
