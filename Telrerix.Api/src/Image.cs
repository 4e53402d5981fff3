/*
 * Decodes base64 image data and saves it as a file in a folder.
 */
using System;
using System.Drawing;
using System.IO;

namespace Telrerix.Api
{
    public sealed class Image
    {

        public static void Base64StringToImage(string path, string name, string base64Code)
        {
            // The folder is created before decoding, so it remains even if decoding fails.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Any failure in decoding or saving is swallowed, so callers get no error and no file.
            try
            {
                byte[] imageBytes = Convert.FromBase64String(base64Code);
                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                        image.Save(System.IO.Path.Combine(path, name));
                }
            }
            catch
            {

            }

        }
    }
}
