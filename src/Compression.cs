/*
 * Compresses and decompresses byte arrays with GZip in memory, and archives the trace directory.
 * Both GZip methods report the length of the compressed side through their out parameter.
 * Ziptraces runs BelrabexCp with LOGCLOSE and waits for it to exit, then zips the trace
 * directory's files into Traceweb.zip. It deletes webtrace.log only after a successful save, and
 * it logs failures instead of throwing them.
 */
using System;
using System.IO;
using System.Threading;
using Ionic.Zip;
using log4net;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Belrabex.Utilities
{
	public static class Compression
	{
		/// <summary>
		/// This runs in the static field initializer, so the current method is the type initializer
		/// and its declaring type is Compression.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Decompress with GZIP and fill the nrDecompressByte with the length of the compressed input data
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="nrDecompressByte">The nr decompress byte.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] Decompress(byte[] data, out int nrDecompressByte)
		{
			var input = new MemoryStream();
			input.Write(data, 0, data.Length);
			input.Flush();
			// Writing leaves the position at the end of the stream. Without this rewind,
			// GZipStream would read nothing and the result would be empty.
			input.Position = 0;

			var gzip = new GZipStream(input, CompressionMode.Decompress);

			var output = new MemoryStream();
			output.Position = 0;

			const int size = 100;
			var buffer = new byte[size];
			int n;
			while (true)
			{
				// Read returns 0 only at the end of the decompressed data. For 250 output bytes
				// the loop might get 100, 100 and 50, then 0, and stop.
				n = gzip.Read(buffer, 0, size);

				if (n > 0)
				{
					output.Write(buffer, 0, n);
					output.Flush();
				}
				else
				{
					break;
				}
			}
			gzip.Close();
			input.Close();

			// This reports the compressed input length, not the length of the returned array.
			nrDecompressByte = data.Length;
			return output.ToArray();
		}

		/// <summary>
		/// Compress with GZIP
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="nrDecompressByte">The nr decompress byte.</param>
		/// <returns></returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] Compress(byte[] value, out int nrDecompressByte)
		{
			var stream = new MemoryStream();
			var zip = new GZipStream(stream, CompressionMode.Compress);
			zip.Write(value, 0, value.Length);
			// Closing the GZipStream flushes the final compressed block and the gzip footer into
			// stream, and ToArray still works on the closed MemoryStream.
			zip.Close();

			var result = stream.ToArray();
			nrDecompressByte = result.Length;

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Ziptraces()
		{
			var fp = Path.Combine(CommonHeimdalData.HeimdalCommonDataDirectory, "Traceweb.zip");

			if (File.Exists(fp))
			{
			    File.Delete(fp);
			}
			var dir = CommonHeimdalData.TraceDirectory;

			try
			{
				var startInfo = new ProcessStartInfo
					{
						FileName = "BelrabexCp",
						Arguments = string.Format("{0} \"{1}\"", "LOGCLOSE", CommonHeimdalData.TraceDirectory),
					UseShellExecute = false,
					CreateNoWindow = true
					};
				// Polls until BelrabexCp exits so the trace files are closed before they are
				// zipped.
				using (var logCloseProcess = Process.Start(startInfo))
				{
					while (!logCloseProcess.HasExited)
					{
						Thread.Sleep(10);
					}
				}
				Logger.DebugFormat("{0} in {1} has closed.", "Archive traces", CommonHeimdalData.TraceDirectory);
			}
			catch (Exception ex)
			{
				Logger.Debug("Could not close log files: " + ex);
			}

			var saved = false;
			try
			{
				using (var zip = new ZipFile())
				{
					// Only files directly inside the trace directory are added; subdirectories are
					// not searched.
					foreach (var f in Directory.GetFiles(dir))
					{
						zip.AddFile(f);
					}
					zip.Comment = string.Format("Traces for website in Alveliol");
					zip.Save(fp);
				}
				// This is set only when Save returns without throwing, and it decides whether the
				// webtrace.log deletion below runs.
				saved = true;
			}
			catch (Exception ex)
			{
				Logger.Debug("Could not extract files: " + ex.Message);
			}
			finally
			{
				// webtrace.log is deleted only once the archive was saved.
				try
				{
					if (saved)
						File.Delete(Path.Combine(CommonHeimdalData.TraceDirectory, "webtrace.log"));
				}
				catch (Exception ex)
				{
					Logger.Warn("Could not delete webtrace log file when creating zip archive", ex);
				}
			}
		}
	}
}
