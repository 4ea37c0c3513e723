/*
 * Loads NSImage objects from the app bundle's Contents/Resources folder and caches them in static
 * dictionaries for the life of the process. ImageGet resolves a file under a relative folder,
 * first as named and then with a .tiff extension, and caches the result under the folder plus the
 * name without its extension. FlagImageGet maps a country code to a flag file name, keeps a second
 * cache keyed by that name, and substitutes the unknown-country flag when an image is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QUALAREN;
using QUALAREN.Exceptions;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public static class ResourceManager
    {
        #region Constants

        private const string ImageDirectory = "Images";

        private const string CountryCodeUnknown = "un";
        private const string CountryCodeAnonymousProxy = "a1";

        private const string FileExtensionTiff = "tiff";
        private const string FileExtensionGif = "gif";
        
        #endregion

        #region Fields

        /// <summary>
        /// Images/Flags, resolved under the bundle's resource folder.
        /// </summary>
        private static readonly string _flagImageRelativePath;
        private static readonly string _pathBundleResources;
        /// <summary>
        /// Keyed by the full flag file name, such as flag_de.Image.gif. A flag loaded through
        /// ImageGet is also stored in _images, so it ends up in both caches.
        /// </summary>
        private static readonly Dictionary<string, NSImage> _flagImages;
        private static readonly Dictionary<string, NSImage> _images;

        #endregion

        static ResourceManager()
        {
            _flagImageRelativePath = Path.Combine(ImageDirectory, "Flags");

            _pathBundleResources = Path.Combine(NSBundle.MainBundle.BundlePath, "Contents", "Resources");

            _flagImages = new Dictionary<string, NSImage>();
            _images = new Dictionary<string, NSImage>();
        }

        #region Methods

        public static NSImage ImageGet(string fileName)
        {
            return ImageGet(fileName, ImageDirectory);
        }

        public static NSImage ImageGet(string imageName, string relativePath)
        {
            NSImage image = null;

            if (string.IsNullOrEmpty(imageName))
            {
                throw new ArgumentNullException("imageName");
            }

            // The cache key drops the extension, so "x.gif" and "x.tiff" in the same folder share
            // one entry, and whichever loads first is returned for both.
            string key = Path.Combine(relativePath, Path.GetFileNameWithoutExtension(imageName));
            string path = Path.Combine(_pathBundleResources, relativePath, imageName);

            if (!_images.ContainsKey(key))
            {
                // Example: for flag_de.Image.gif, when that file is absent, ChangeExtension
                // replaces only the last extension and yields flag_de.Image.tiff. If that file is
                // also absent, ImageNotFoundException is thrown and nothing is cached.
                if ((!Path.HasExtension(path)) || (!File.Exists(path)))
                {
                    path = Path.ChangeExtension(path, FileExtensionTiff);

                    if (!File.Exists(path))
                    {
                        throw new ImageNotFoundException(string.Format("Cannot find image at \"{0}\"", path));
                    }
                }

                var image1 = new NSImage(path);

                if (image1 == null)
                {
                    throw new Exception(string.Format("Failed to create NSImage object for image {0}", path));
                }

                _images.Add(key, image1);
            }

            image = _images[key];

            return image;
        }

        public static NSImage FlagImageGet(string countryCode)
        {
            NSImage image = null;
            // The flag cache is checked by file name first, so a flag already loaded skips
            // ImageGet entirely.
            string imageName = ImageNameGet(countryCode);

            if (_flagImages.ContainsKey(imageName))
            {
                image = _flagImages[imageName];
            }
            else
            {
                try
                {
                    image = ImageGet(imageName, _flagImageRelativePath);
                }
                catch (ImageNotFoundException exception)
                {
                    // Only ImageNotFoundException is caught here; any other exception from
                    // ImageGet propagates to the caller.
                    ServiceLocator.ExceptionManager.Handle(exception);
                }

                if (image != null)
                {
                    _flagImages.Add(imageName, image);
                }
                else
                {
                    // Falls back by recursing with null, which ImageNameGet turns into the "un"
                    // flag; the missing flag's own name is not cached.
                    image = FlagImageGet(null);
                }
            }

            return image;
        }

        /// <summary>
        /// Example: "DE" becomes flag_de.Image.gif, while null and "a1" in any letter case both
        /// become flag_un.Image.gif.
        /// </summary>
        private static string ImageNameGet(string countryCode)
        {
            if (countryCode == null)
            {
                countryCode = CountryCodeUnknown;
            }
            else
            {
                countryCode = countryCode.ToLower();

                if (countryCode == CountryCodeAnonymousProxy)
                {
                    countryCode = CountryCodeUnknown;
                }
            }

            return string.Format("flag_{0}.Image.gif", countryCode);
        }

        #endregion

        #region Nested Types

        #endregion
    }
}
