/*
 * Caches open packages by full path so each file is opened once and shared. GetPackage returns the
 * cached package unless none exists, or unless write access is requested for one opened read-only.
 * In those cases it reopens the file and replaces the cache entry. FlushAll writes out every
 * package that was not opened read-only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;

namespace XAMLUtilities.GeneralHelpers
{
public static class PackagePool
{
	private static Dictionary<string, Package> packages = new Dictionary<string, Package>();
	public static readonly string PackageExtension = ".package";
	
	public static string GetPackagePath (string name)
	{
		return Path.ChangeExtension (name, PackageExtension);
	}
	
	public static bool PathIsPackage (string name)
	{
		return Path.GetExtension(name).Equals (PackageExtension, StringComparison.InvariantCultureIgnoreCase);
	}
	
	public static Package GetPackage (string name, FileAccess fileAccess)
	{
		// The full path is the cache key, so relative and absolute names for one file share an
		// entry.
		name = Path.GetFullPath (name);
		
		Package result;
		
		// A package cached with write access is also returned for read requests.
		if (!packages.TryGetValue (name, out result) || fileAccess != FileAccess.Read && result.FileOpenAccess == FileAccess.Read)
		{
			result?.Close();
			return OpenPackage (name, fileAccess);
		}
		else
		{
			return result;
		}
	}
	
	static Package OpenPackage (string name, FileAccess fileAccess)
	{
		FileMode fileMode = FileMode.OpenOrCreate;
		
		if (fileAccess == FileAccess.Read)
		{
			fileMode = FileMode.Open;
			
			// Read-only requests never create a file. A missing file gives null, and nothing is
			// cached.
			if (!File.Exists (name))
			{
				return null;
			}
		}
		
		var package = Package.Open (name, fileMode, fileAccess);
		packages[name] = package;
		return package;
	}
	
	public static void FlushAll ()
	{
		foreach (Package p in packages.Values)
		{
			if (p.FileOpenAccess != FileAccess.Read)
			{
				p.Flush();
			}
		}
	}
}
}
