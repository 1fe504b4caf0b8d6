/*
 * Loads bitmap images from URIs or from an images folder. When the image itself can't be loaded,
 * it gives null or a fallback picture.
 */
using System;
using System.Windows.Media.Imaging;

namespace XAMLUtilities.GeneralHelpers
{
public static class ImageHelpers
{
	public static BitmapImage ImageFromUri (string uri)
	{
		if (uri == null || uri == "")
		{
			return null;
		}
		
		BitmapImage image;
		Uri realUri = new Uri (uri);
		
		try
		{
			image = new BitmapImage (realUri);
		}
		catch (Exception)
		{
			image = null;
		}
		
		return image;
	}
	
	public static BitmapImage GetImage (string name)
	{
		Uri uri;
		
		if (name != "")
		{
			// A name without a dot gets .bmp, so "sword" becomes images/sword.bmp. An empty name
			// means the generic portrait.
			if (name.IndexOf ('.') == -1)
			{
				uri = new Uri ("pack://application:,,,/images/" + name + ".bmp");
			}
			else
			{
				uri = new Uri ("pack://application:,,,/images/" + name);
			}
		}
		else
		{
			uri = new Uri ("pack://application:,,,/images/portrait/generic.png");
		}
		
		try
		{
			return new BitmapImage (uri);
		}
		catch (Exception)
		{
			try
			{
				// The second attempt looks beside the application instead of in its resources,
				// using the same .bmp rule. If that fails too, the generic portrait is returned.
				uri = new Uri ("pack://siteoforigin:,,,/images/" + name + (name.IndexOf ('.') == -1 ? ".bmp" : ""));
				return new BitmapImage (uri);
			}
			catch
			{
				uri = new Uri ("pack://application:,,,/images/portrait/generic.png");
				return new BitmapImage (uri);
			}
		}
	}
}
}
