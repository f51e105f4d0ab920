/*
 * Uses SharpZipLib to unpack an archive into a directory, build a level-9 archive from one or
 * several files, read an archive's comment, and write log text step by step. For the stepwise
 * path, OpenNewZipFile returns the ZipOutputStream as a Stream that the caller must keep and pass
 * to AddBlock and then to CloseZipFile. AddFile does the copying for both creators and raises the
 * static onProgress event as it goes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;


namespace Valnelix.Util
{
	/// <summary>
	/// http://www.icsharpcode.net/OpenSource/SharpZipLib/Download.aspx
	/// </summary>
	public class PWZip
	{
		public delegate void ProgressHandler(int progress, int length, int pct);
		
		public static event ProgressHandler  onProgress;

		/// <summary>
		/// Returns the paths of the files written, or null when none were written, even if
		/// directories were created. An entry that resolves outside pvDirectory throws IOException
		/// unless pvContinueOnError is set, in which case it is skipped. The same flag decides
		/// whether a failure while writing one file stops the whole run.
		/// </summary>
		public static List<string> ExtractZipFile(FileInfo pvZipFile, DirectoryInfo pvDirectory, bool pvContinueOnError, string pvPassword)
		{
			ZipInputStream zis = new ZipInputStream(System.IO.File.Open(pvZipFile.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			try
			{ 
				if( pvPassword != null && pvPassword !="" )
				{
					zis.Password = pvPassword;
				}
				ZipEntry theEntry;
				List<string> res = new List<string>();

				while((theEntry = zis.GetNextEntry()) != null)
				{
					// Slashes and backslashes become the system's separator, and FileInfo resolves
					// "..", so the containment check sees the real target.
					string pathToCreate = new FileInfo(pvDirectory.FullName + Path.DirectorySeparatorChar + theEntry.Name.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar)).FullName;

					if(!IsInsideDirectory(pvDirectory, pathToCreate))
					{
						if(!pvContinueOnError)
							throw new IOException("Zip entry '" + theEntry.Name + "' lies outside the target directory");
						continue;
					}

					if(theEntry.IsDirectory)
					{
						if(!System.IO.Directory.Exists(pathToCreate))
							System.IO.Directory.CreateDirectory(pathToCreate);
					}
					else
					{
						FileStream streamWriter = null;

						try
						{
							System.IO.Directory.CreateDirectory(Path.GetDirectoryName(pathToCreate));
							streamWriter = System.IO.File.Create(pathToCreate);

							long size = theEntry.Size;
							// A negative entry size, meaning the size is unknown, gets a 256 KiB
							// buffer; otherwise the buffer is the entry's full size. The loop
							// reads until the stream returns 0.
							byte[] bin = new byte[size < 0 ? 256 * 1024 : size];
							while(true)
							{
								size = zis.Read(bin, 0, bin.Length);
								if(size > 0)
									streamWriter.Write(bin, 0, (int)size);
								else
									break;
							}
							streamWriter.Close();
						
							System.IO.File.SetCreationTime(pathToCreate, theEntry.DateTime);
							System.IO.File.SetLastWriteTime(pathToCreate, theEntry.DateTime);

							res.Add(pathToCreate);
						}
						catch(Exception ex)
						{
							if(streamWriter != null)
								streamWriter.Close();
							if(!pvContinueOnError)
								throw ex;
						}
					}
				}
				return res.Count > 0 ? res : null;
			}
			finally
			{
				zis.Close();
			}
		}
		
		/// <summary>
		/// The file is stored at the archive root under the name "/" plus its file name, compressed
		/// at level 9; a password is set only when it is non-empty. Finish writes the archive's
		/// closing records before Close.
		/// </summary>
		public static FileInfo CreateNewZipFile(string pvZipFileName, FileInfo pvFile, string pvComment, string pvPassword)
		{
			Stream fsOut = System.IO.File.Create(pvZipFileName);
			ZipOutputStream zipOut = new ZipOutputStream(fsOut);
			
			if( pvPassword != null && pvPassword !="" )
			{
				zipOut.Password = pvPassword;
			}

			if(pvComment != null)
			{
				zipOut.SetComment(pvComment);
			}

			zipOut.SetLevel(9);
			
			AddFile(zipOut, "/", pvFile);
			
			zipOut.Finish();
			zipOut.Close();

			return new FileInfo(pvZipFileName);
		}
		
		/// <summary>
		/// Each listed file is added the same way, so files with the same name in different folders
		/// get the same entry name.
		/// </summary>
		public static FileInfo CreateNewZipFile(string pvZipFileName, List<string> files, string pvComment, string pvPassword)
		{
			Stream fsOut = System.IO.File.Create(pvZipFileName);
			ZipOutputStream zipOut = new ZipOutputStream(fsOut);
			
			if( pvPassword != null && pvPassword !="" )
			{
				zipOut.Password = pvPassword;
			}

			if(pvComment != null)
			{
				zipOut.SetComment(pvComment);
			}

			zipOut.SetLevel(9);
			
			foreach(string file in files)
			{
				AddFile(zipOut, "/", new FileInfo(file));
			}
			
			zipOut.Finish();
			zipOut.Close();

			return new FileInfo(pvZipFileName);
		}
		
		/// <summary>
		/// Opens the file with FileShare.ReadWrite so that an archive another process still holds
		/// open for writing can be read. Errors propagate after the stream is closed.
		/// </summary>
		public static string ReadZipComment(string pvZipFileName)
		{
			FileStream fs = null;
			string res = "";
			try
			{
				fs = File.Open(pvZipFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				ZipFile zf = new ZipFile(fs);
				res = zf.ZipFileComment;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(fs != null)
				{
					fs.Close();
				}
				fs = null;
			}
			return res;
		}
		
		/// <summary>
		/// Returns the open ZipOutputStream. Nothing is written to it until AddBlock is called, and
		/// the archive is incomplete until CloseZipFile runs.
		/// </summary>
		public static Stream OpenNewZipFile(string filename, string passwd, string comment)
		{
			Stream fsOut = System.IO.File.Create(filename);
			ZipOutputStream zipOut = new ZipOutputStream(fsOut);
			
			if( passwd != null && passwd !="" )
			{
				zipOut.Password = passwd;
			}

			if(comment != null)
			{
				zipOut.SetComment(comment);
			}

			zipOut.SetLevel(9);
			
			return zipOut;
		}
		
		/// <summary>
		/// Each non-empty block becomes its own entry, named after the current local time to the
		/// second plus .log, so two blocks within the same second share a name. Streams that are
		/// not a ZipOutputStream are ignored.
		/// </summary>
		public static void AddBlock(Stream strm, string block)
		{
			if(strm as ZipOutputStream == null)
				return;
			if(block.Length == 0)
				return;
			ZipOutputStream zo = strm as ZipOutputStream;
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] bin = encoding.GetBytes(block);
			ZipEntry zen = new ZipEntry(DateTime.Now.ToString("yyyyMMddHHmmss")+".log");
			zen.DateTime = System.DateTime.Now;
			zen.Size = bin.Length;
			zo.PutNextEntry(zen);
			zo.Write(bin, 0, bin.Length);
		}

		public static void CloseZipFile(Stream strm)
		{
			if(strm as ZipOutputStream == null)
				return;
			ZipOutputStream zo = strm as ZipOutputStream;
			zo.Finish();
			zo.Close();
		}

		/// <summary>
		/// The comparison ignores case and trims trailing separators. Appending a separator to root
		/// keeps a sibling such as out2 from passing as inside out, while root itself counts as
		/// inside.
		/// </summary>
		private static bool IsInsideDirectory(DirectoryInfo pvDirectory, string fullPath)
		{
			string root = Path.GetFullPath(pvDirectory.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			string path = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if(string.Equals(path, root, StringComparison.OrdinalIgnoreCase))
				return true;
			return path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Recurses into subdirectories before writing this directory's own entry, then adds its
		/// files under the relative path. The root gets no entry, and its files get an empty
		/// prefix.
		/// </summary>
		private static void AddDirectory(ZipOutputStream zipOut, DirectoryInfo pvRootDir, DirectoryInfo pvDir)
		{
			string relPath = "";
			
			DirectoryInfo[] dira = pvDir.GetDirectories();
			foreach(DirectoryInfo di in dira)
			{
				AddDirectory(zipOut, pvRootDir, di);
			}
			{
				if(pvDir != pvRootDir)
				{
					// The root's FullName is removed and backslashes become '/', leaving exactly
					// one trailing '/' and no leading one.
					relPath = pvDir.FullName.Replace(pvRootDir.FullName, "").Replace("\\", "/");
					if(relPath.StartsWith("/"))
						relPath = relPath.Substring(1);
					if(!relPath.EndsWith("/"))
						relPath += "/";
				
					ZipEntry zen = new ZipEntry(relPath);
					zipOut.PutNextEntry(zen);
				}

				FileInfo[] fia = pvDir.GetFiles();
				foreach(FileInfo fi in fia)
				{
					AddFile(zipOut, relPath, fi);
				}
			}
		}

		private static void AddFile(ZipOutputStream zipOut, string pvRelPath, FileInfo fi)
		{
			{
				FileStream fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				int bufferSize = 1 * 256 * 1024;
				byte[] buffer = new byte[bufferSize];
				
				int dataSize = (int)fs.Length;
				ZipEntry ze = new ZipEntry(pvRelPath + fi.Name);
				ze.DateTime = fi.LastWriteTime;
				ze.Size = dataSize;

				zipOut.PutNextEntry(ze);

				int bytesRead = 0;
				// bytesRead advances by whole buffers, so the loop runs once per 256 KiB block. A
				// 600 KiB file reports 0, 43 and 85 percent before each read, then 100 after the
				// loop; an empty file reports only 100.
				while(bytesRead < dataSize)
				{ 
					if(onProgress != null)
					{
						onProgress(bytesRead, dataSize, dataSize > 0 ? (int)Math.Round((double)bytesRead / (double)dataSize * 100) : 0);
					}
					
					int sz = fs.Read(buffer, 0, bufferSize);
					zipOut.Write(buffer, 0, sz);
					bytesRead += bufferSize;
				}
                fs.Close();
                if (onProgress != null)
                {
                    onProgress(dataSize, dataSize, 100);
                }
            }
		}
	}
}
