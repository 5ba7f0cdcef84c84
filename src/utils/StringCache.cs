/*
 * Caches strings as GZip-compressed UTF-8 files, one file per key, in a StringCache folder under
 * the app's temporary cache path. Set writes, Get reads back, Exists and Delete act on one key,
 * and CleanCache removes every file with the cache suffix. All of them build the same path, so key
 * "menu" maps to CACHE_PATH + "StringCache/menu.cache.gz".
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;

namespace utils
{
public static class StringCache
{
#region --------------- VARS ---------------
	private const string CACHE_SUFFIX = ".cache.gz";
	private const string CACHE_DIRECTORY = "StringCache";
	public static string CACHE_PATH = Application.temporaryCachePath + "/";

	/// <summary>
	/// Yields "." plus the manifest revision, such as ".42" for revision 42, and an empty string
	/// when the revision is zero or below.
	/// </summary>
	public static string CACHE_VERSION {
		get {
			if(ManifestManager.revision > 0){
				return "." + ManifestManager.revision;
			}
			return string.Empty;
		}
	}
#endregion

#region --------------- METHODS ---------------
	public static void Set(string key, string data)
	{
		try
		{
			if(!Directory.Exists(CACHE_PATH + CACHE_DIRECTORY))
			{
	            Directory.CreateDirectory(CACHE_PATH + CACHE_DIRECTORY);
			}
			string filePath = CACHE_PATH + CACHE_DIRECTORY + "/" + key + CACHE_SUFFIX;

			// FileMode.Create truncates an existing file, so a second Set for the same key
			// replaces the earlier data.
			using(FileStream fileStream = new FileStream(filePath, FileMode.Create))
			{
				byte[] buffer = Encoding.UTF8.GetBytes(data);
				using(GZipOutputStream stream = new GZipOutputStream(fileStream))
				{
					stream.Write(buffer, 0, buffer.Length);
				}
			}
		}
		catch(IOException ex){
			// An IOException, such as a full disk, first asks DiskSpaceManager to clean up and is
			// then logged; other errors are only logged.
			Platform.DiskSpaceManager.CleanCache(ex);
			Logger.Exception(ex);
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}
	}

	public static string Get(string key)
	{
		string output = null;

		try
		{
			if(Exists(key))
			{	
				string filePath = CACHE_PATH + CACHE_DIRECTORY + "/" + key + CACHE_SUFFIX;
				using(FileStream inputStream = new FileStream(filePath, FileMode.Open))
				{
					using(GZipInputStream stream = new GZipInputStream(inputStream))
					{
						// Decompresses in 1024-byte chunks into a memory buffer because the
						// uncompressed length is not known up front.
						byte[] temp = new byte[1024];
						byte[] writeData;

						using(MemoryStream memoryStream = new MemoryStream())
						{
							int count;
							while((count = stream.Read(temp, 0, 1024)) > 0)
							{
								memoryStream.Write(temp, 0, count);
							}

							writeData = memoryStream.ToArray();
						}

						output = Encoding.UTF8.GetString(writeData, 0, writeData.Length);
					}
				}
			}
		}
		catch (Exception e)
		{
			Logger.Exception(e);
		}

		// Stays null when the key has no file or reading fails.
		return output;
	}

	public static bool Exists(string key)
	{
		bool output = false;
		try
		{
			output = Directory.Exists(CACHE_PATH + CACHE_DIRECTORY) && File.Exists(CACHE_PATH + CACHE_DIRECTORY + "/" + key + CACHE_SUFFIX);
		}
		catch(Exception e)
		{
			Logger.Exception(e);
		}

		return output;
	}

	public static void Delete(string key)
	{
		try
		{
			if(Exists(key))
			{
				string fileKey = CACHE_PATH + CACHE_DIRECTORY + "/" + key + CACHE_SUFFIX;
				File.Delete(fileKey);
			}
		}
		catch(Exception e)
		{
			Logger.Exception(e);
		}
	}
	public static void CleanCache()
	{
		if(Directory.Exists(CACHE_PATH + CACHE_DIRECTORY))
		{
			string[] files = Directory.GetFiles(CACHE_PATH + CACHE_DIRECTORY, "*" + CACHE_SUFFIX);
			foreach(string file in files)
			{
				// Each delete has its own try, so one file that cannot be removed does not stop
				// the rest.
				try {
					File.Delete(file);
				} catch (Exception e) {
					Logger.Exception(e);
				}
			}
		}
	}
#endregion 
}
}
