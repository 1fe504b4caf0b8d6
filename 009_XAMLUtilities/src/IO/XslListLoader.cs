/*
 * List loader that can run a loaded document through an XSLT before it is deserialized. Subclasses
 * decide for each document through RequiresTransform, and name the stylesheet through
 * TransformLocation. That name is resolved against XslResolver.OfficialBaseUri, the folder that
 * holds this assembly.
 */
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using XAMLUtilities.IO;
using XAMLUtilities.IO.Interfaces;

namespace XAMLUtilities.IO
{
    public abstract class XslListLoader : ListLoader
    {
        public XslListLoader()
            : base() { }

        public XslListLoader(ListLoader listLoader)
            : base(listLoader) { }

        protected internal override System.Xml.XPath.XPathNavigator LoadDocument(string name)
        {
            var navigator = base.LoadDocument(name);
            if (navigator != null)
                if (RequiresTransform(navigator))
                {
                    var transform = new XslTransform();
                    transform.Load(Path.Combine(XslResolver.OfficialBaseUri.ToString(), TransformLocation));
                    // The transform output is reparsed into a new XPathDocument, so callers get
                    // the same kind of navigator as from an untransformed load.
                    navigator = new XPathDocument(transform.Transform(navigator, null)).CreateNavigator();
                }
            return navigator;
        }

        protected abstract string TransformLocation { get; }
        protected abstract bool RequiresTransform(XPathNavigator document);
    }
}
