using System;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;

namespace AlviVik.Magicka
{
	public class FileType
	{
		public static void RegisterExtension(string extension)
		{
			// Groups extensions under the type name read from the registry, or under the extension
			// itself when no name is registered.
			FileType type = GetFileType(GetFileTypeNameFromFilePath(extension));
			type.Extensions.Add(extension);
		}

		public static string GetFileTypeNameFromFilePath(string filePath)
		{
			Uri uri;
			// Any absolute URI whose scheme is not file counts as an internet shortcut.
			if (Uri.TryCreate(filePath, UriKind.Absolute, out uri) && uri.Scheme != Uri.UriSchemeFile)
			{
				//URLs are not file paths but we can still get the File Type
				return "InternetShortcut";
			}
			else
			{
				// See if a key exists with the given name in
				// the classes root.
				string key = Path.GetExtension(filePath);
				if (String.IsNullOrEmpty(key))
				{
					key = filePath;
				}
				RegistryKey registeredExtension = Registry.ClassesRoot.OpenSubKey(key);

				if (registeredExtension != null)
				{
					// Get the (Default) value if the mapped key exists.
					object defaultValue = registeredExtension.GetValue("");
					if (defaultValue != null)
					{
						return defaultValue.ToString();
					}
				}
				// When there is no key or no default value, the extension (or the input when it
				// has none) is returned as the type name.
				return key;
			}
		}

		public static FileType GetFileType(string fileTypeName)
		{
			FileType fileType;
			// Creates a type on first lookup, so the same name always yields the same instance.
			// The map is static and has no locking.
			if (!fileTypeMap.TryGetValue(fileTypeName, out fileType))
			{
				fileTypeMap.Add(fileTypeName, fileType = new FileType(fileTypeName));
			}
			return fileType;
		}

		public FileType(string fileTypeName)
		{
			FileTypeName = fileTypeName;
			Extensions = new List<string>();
		}

		public string FileTypeName { get; set; }
		public List<string> Extensions { get; set; }

		private static Dictionary<string, FileType> fileTypeMap = new Dictionary<string, FileType>();
	}
}
