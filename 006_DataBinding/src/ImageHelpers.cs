/*
 * Loads bitmap images. ImageFromUri returns null for an empty input or a failed load; GetImage
 * resolves a name under the application's images folder, then under the site of origin, then falls
 * back to a generic portrait.
 */
using System;
using System.Windows.Media.Imaging;

namespace DataBinding
{
    public static class ImageHelpers
    {
        public static BitmapImage ImageFromUri(string uri)
        {
            BitmapImage image;

            if (uri == null || uri == "")
                return null;

            // Only the bitmap load is guarded; a malformed URI string throws here.
            var imageuri = new Uri(uri);

            try
            {
                image = new BitmapImage(imageuri);
            }
            catch (Exception)
            {
                image = null;
            }

            return image;
        }

        public static BitmapImage GetImage(string name)
        {
            Uri uri;
            // A name without a dot gets ".bmp" appended, so "icon" loads images/icon.bmp, while an
            // empty name loads the generic portrait.
            if (name != "")
            {
                if (name.IndexOf('.') == -1)
                    uri = new Uri("pack://application:,,,/images/" + name + ".bmp");
                else
                    uri = new Uri("pack://application:,,,/images/" + name);
            }
            else
                uri = new Uri("pack://application:,,,/images/portrait/generic.png");

            try
            {
                // Construction can fail for a missing resource, which the handler below catches.
                return new BitmapImage(uri);
            }
            catch (Exception)
            {
                // Retries from the site of origin, adding ".bmp" as above, then falls back to the
                // generic portrait; a failure there propagates.
                try
                {
                    uri = new Uri("pack://siteoforigin:,,,/images/" + name + (name.IndexOf('.') == -1 ? ".bmp" : ""));
                    return new BitmapImage(uri);
                }
                catch
                {
                    uri = new Uri("pack://application:,,,/images/portrait/generic.png");
                    return new BitmapImage(uri);
                }
            }
        }
    }
}
