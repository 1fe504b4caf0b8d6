/*
 * Extension method that binds a dependency property of a text element to a path on a given source
 * object, then returns the element so calls can be chained.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace XAMLUtilities.Controls {
public static class RunBindingHelpers {
public static TextElement SetBinding(this TextElement element,DependencyProperty prop,Object o,String path)
{
var b = new Binding();
b.Source=o;
b.Path=new PropertyPath(path);
element.SetBinding(prop,b);
return element;
}
}
}
