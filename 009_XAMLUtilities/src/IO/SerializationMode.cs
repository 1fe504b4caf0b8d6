/*
 * Bit flags for serialization work. ExportAll is 7, which combines HandleHeader (1), HandleBody
 * (2) and Export (4), while Information (8) stays separate.
 */
using System;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.IO.Packaging;
using IOC = System.IO.Compression;
using System.Xml.XPath;
using System.Windows;

namespace XAMLUtilities.IO
{
    [Flags]
    public enum SerializationMode
    {
        None = 0,
        HandleHeader = 1,
        HandleBody = 2,
        Export = 4,
        ExportAll = 7,
        Information = 8,
    }
}
