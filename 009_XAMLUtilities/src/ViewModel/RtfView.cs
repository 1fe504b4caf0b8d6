/*
 * Supplies rich text as a string and as a stream, taken from either a resource entry or a file.
 * The abstract base turns whatever Rtf a subclass returns into a fresh UTF-8 memory stream,
 * trimmed of outer whitespace.
 */
using System;
using System.IO;
using System.Resources;
using System.Text;
using XAMLUtilities.Attributes;
using XAMLUtilities.NotificationProperties;
using XAMLUtilities.OwnedObjects;

namespace XAMLUtilities.ViewModel
{
    public abstract class RtfView: BaseOwnedObject
    {
        public abstract string Rtf { get; }

        /// <summary>
        /// Each read builds a new stream over the current Rtf, so every caller gets its own stream
        /// starting at position zero. A null Rtf makes Trim throw here.
        /// </summary>
        public Stream Stream
        {
            get
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(this.Rtf.Trim()));
            }
        }
    }

    public class ResourceRtfView: RtfView
    {
        public ResourceRtfView()
        {
        }

        [DependentProperty("Rtf")]
        public ResourceManager ResourceManager
        {
            get { return resourceManager; }
            set { this.UpdatePropertyValue("ResourceManager", ref resourceManager, value); }
        }
        ResourceManager resourceManager;

        [DependentProperty("Rtf")]
        public string ResourceName
        {
            get { return resourceName; }
            set { this.UpdatePropertyValue("ResourceName", ref resourceName, value); }
        }
        string resourceName;

        /// <summary>
        /// Null until both ResourceManager and ResourceName are set. A name with no entry in the
        /// resources also gives null from GetString.
        /// </summary>
        public override string Rtf
        {
            get
            {
                if (ResourceManager != null && ResourceName != null)
                {
                    return this.ResourceManager.GetString(ResourceName);
                }

                return null;
            }
        }
    }

    public class FileRtfView: RtfView
    {
        public FileRtfView()
        {
        }

        [DependentProperty("Rtf")]
        public string FileName
        {
            get { return fileName; }
            set { this.UpdatePropertyValue("FileName", ref fileName, value); }
        }
        string fileName;


        /// <summary>
        /// Reads the file anew on every access, so a changed file shows up on the next read and a
        /// missing file throws.
        /// </summary>
        public override string Rtf
        {
            get { return File.ReadAllText(FileName); }
        }
    }
}
