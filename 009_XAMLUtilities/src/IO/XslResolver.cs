/*
 * XML resolver whose GetEntity returns null for every URI and whose Credentials setter does
 * nothing. OfficialBaseUri is the folder that holds this assembly.
 */
using System;
using System.Net;
using System.Reflection;
using System.Xml;

namespace XAMLUtilities.IO
{
    public class XslResolver : XmlResolver
    {
        public static readonly Uri OfficialBaseUri =
            new Uri(System.IO.Path.GetDirectoryName(typeof(XslResolver).Assembly.Location));

        public override ICredentials Credentials
        {
            set
            {
            }
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return null;
        }
    }
}
