/*
 * Maps resource file names to folders under an Art directory chosen by extension and resolves them
 * to full paths. GetResourcePath tries locations in order: the path as given, then the standard
 * folder under ResourceRootPath, then that folder under the MagickaBinaryPath or MagickaPath
 * environment variable. If none exists, it falls back to the full path of the input, whether or
 * not that file exists. ResourceRootPath is shared static state; it defaults to the executing
 * assembly's directory and affects every later lookup.
 */
namespace AlviVik.Magicka
{
    using System;
    using System.IO;
    using System.Reflection;

    public static class ResourceLocator
    {
        private static string resourceRootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string GetExtensionLocation(string ext)
        {
            // Matching ignores case; any unlisted or empty extension maps to the bare Art folder.
            switch (ext.ToLower())
            {
                case ".resx":
                    return "Art\\Resources";

                case ".x":
                case ".gr2":
                    return "Art\\Meshes";

                case ".fx":
                case ".fxo":
                    return "Art\\Effects";

                case ".template":
                    return "Art\\Templates";

                case ".xgs":
                case ".xwb":
                case ".xsb":
                    return "Art\\Sound";

                case ".mp3":
                    return "Art\\Music";

                case ".png":
                case ".tga":
                case ".dds":
                case ".cur":
                case ".jpg":
                case ".ico":
                    return "Art\\Textures";

                case ".mpg":
                case ".avi":
                case ".wmv":
                    return "Art\\Videos";

                case ".hlsl":
                    return "Art\\Shaders";

                case ".xml":
                    return "Art\\DataFiles";

                default:
                    return "Art";
            }
        }

        public static string ResourceRootPath
        {
            get { return resourceRootPath; }
            set { resourceRootPath = value; }
        }

        internal static string GetStandardLocation(string path, string defaultExtension)
        {
            // A non-null defaultExtension overrides the path's own extension when choosing the
            // folder: ("foo.xml", ".png") gives root\Art\Textures\foo.xml. Only a lower-case ".x"
            // gets a subfolder named after the file, so "ship.x" becomes
            // root\Art\Meshes\ship\ship.x.
            string ext = defaultExtension ?? Path.GetExtension(path);
            string result = Path.Combine(ResourceRootPath, GetExtensionLocation(ext));

            if (ext == ".x")
            {
                result = Path.Combine(result, Path.GetFileNameWithoutExtension(path));
            }

            // Path.Combine returns path itself when it is rooted, discarding the computed folder.
            return Path.Combine(result, path);
        }

        public static string GetResourcePathNoValidation(string path, string defaultExtension)
        {
            // An extension is added only when the path has none; an existing one is kept.
            if (defaultExtension != null && !Path.HasExtension(path))
            {
                path = Path.ChangeExtension(path, defaultExtension);
            }

            string alt = GetStandardLocation(path, defaultExtension);

            return alt;
        }

        public static string GetResourcePath(string path, string defaultExtension)
        {
            if (defaultExtension != null && !Path.HasExtension(path))
            {
                path = Path.ChangeExtension(path, defaultExtension);
            }

            // A relative path is checked against the current working directory first.
            if (File.Exists(path))
            {
                return path;
            }

            string alt = GetStandardLocation(path, defaultExtension);
            string abs = Path.GetFullPath(alt);
            if (File.Exists(abs))
            {
                return abs;
            }

            string env = Environment.GetEnvironmentVariable("MagickaBinaryPath") ?? Environment.GetEnvironmentVariable("MagickaPath");
            if (env != null)
            {
                // When alt is rooted, the standard folder relative to the root is used instead;
                // a rooted path still makes Combine ignore env.
                abs = Path.Combine(env, Path.IsPathRooted(alt) ? GetRelativeLocation(path, defaultExtension) : alt);
                if (File.Exists(abs))
                {
                    return abs;
                }
            }

            // The returned path may not exist, so callers must handle a missing file.
            return Path.GetFullPath(path);
        }

        private static string GetRelativeLocation(string path, string defaultExtension)
        {
            string ext = defaultExtension ?? Path.GetExtension(path);
            string result = GetExtensionLocation(ext);
            if (ext == ".x")
            {
                result = Path.Combine(result, Path.GetFileNameWithoutExtension(path));
            }

            return Path.Combine(result, path);
        }
    }
}
