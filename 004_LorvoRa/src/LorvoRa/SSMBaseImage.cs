/*
 * Keeps an ordered list of bitmaps and draws one of them onto a Graphics, chosen by index, by the
 * zoom factor in BaseGlobals, or by exact pixel size. The bitmaps are either given ready-made or
 * loaded from named manifest resources. Every draw goes through the private DrawImage, which makes
 * one dark red color transparent. The class is not a control, so its owner has to call Dispose to
 * free the bitmaps.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Drawing;
using System.Reflection;
using System.Drawing.Imaging;

namespace LorvoRa
{
    public class SSMBaseImage
    {
        /// <summary>
        /// This stays null after a null or empty constructor list until AddImage or the Images
        /// setter fills it.
        /// </summary>
        ArrayList _images;

        public SSMBaseImage(ArrayList resources)
        {
            if ((resources == null) || (resources.Count == 0))
            {
                return;
            }
            Bitmap bmp = new Bitmap(1, 1);
            // Only the first element decides the mode: if it is a Bitmap, the caller's list itself
            // is stored rather than a copy, so later changes to that list show up here.
            if (resources[0].GetType() == bmp.GetType())
            {
                bmp.Dispose();
                _images = resources;
            }
            else
            {
                bmp.Dispose();
                // Resource names are looked up in the assembly that called this constructor.
                Assembly callee = Assembly.GetCallingAssembly();
                _images = new ArrayList();
                for (int i = 0; i < resources.Count; i++)
                {
                    string imageName = (string)resources[i];
                    try
                    {
                        _images.Add(new System.Drawing.Bitmap(callee.GetManifestResourceStream(imageName)));
                    }
                    catch (Exception)
                    {
                        // When a resource fails to load, a 5 by 5 placeholder takes its place, so
                        // each later index still lines up with its resource name.
                        _images.Add(new System.Drawing.Bitmap(5, 5));
                    }
                }
            }
        }

        public void Dispose()
        {
            //need to manually dispose images b/c this is not a control
            if (_images != null)
            {
                foreach (Bitmap bmp in _images)
                {
                    bmp.Dispose();
                }
            }
        }

        public ArrayList Images
        {
            get{ return _images;}
            set{ _images = value; }
        }

        public int MaxIndex
        {
            get
            {
                int count = 0;
                if (_images != null)
                {
                    count = _images.Count;
                }
                // This gives -1 when there are no images, so a loop up to MaxIndex runs zero
                // times.
                return (int)(count - 1);
            }
        }

        private void DrawImage(Bitmap bmp, Graphics g, Point location)
        {
            Rectangle rect = new Rectangle(location.X, location.Y, bmp.Width, bmp.Height);
            //dark red is drawn as transparent
            ImageAttributes attributes = new ImageAttributes();
            // Because the lower and upper bounds are the same color, only pixels of exactly that
            // color become transparent.
            attributes.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
            g.DrawImage(bmp, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, attributes);
            attributes.Dispose();
        }

        public bool DrawImage(Int32 index, Graphics g, Point location)
        {
            if (g == null || _images == null || _images.Count <= index)
                return false;

            DrawImage((Bitmap)_images[index], g, location);
            return true;
        }
        
        public bool DrawImage(Graphics g, Point location)
        {
            // ZoomFactor works as a one-based index: a factor of 2 needs at least two images and
            // draws the one at index 1.
            if (g == null || _images == null || _images.Count < BaseGlobals.ZoomFactor)
                return false;

            DrawImage((Bitmap)_images[(int)BaseGlobals.ZoomFactor-1], g, location);
            return true;
        }

        /// <summary>
        ///  Loop thru bitmaps  and see if it has the dimensions the caller requested
        /// </summary>
        public bool DrawImage(Graphics g, Point location, int width, int height)
        {
            if (g == null || _images == null || _images.Count <= 0)
            {
                return false;
            }
            for (int i = 0; i < _images.Count; i++)
            {
                // The first bitmap whose width and height both match is drawn; with 16x16 and
                // 32x32 loaded, a request for 32 by 32 draws the second.
                if (_images[i] != null && ((Bitmap)_images[i]).Width == width && ((Bitmap)_images[i]).Height == height)
                {
                    DrawImage((Bitmap)_images[i], g, location);
                    return true;
                }
            }
            return false;
        }

        public bool AddImage(Object image)
        {
            string resourcePathString = "temp"; //for testing type of image object
            Bitmap bmpTemp = new Bitmap(1, 1); //for testing type of image object
            if (image != null)
            {
                // it is a resource path
                if (image.GetType() == resourcePathString.GetType())
                {
                    //create _images array if null
                    if (_images == null)
                        _images = new ArrayList();

                    try
                    {
                        // Unlike the constructor, this looks up strings in this library's own
                        // assembly, and a failed load adds nothing and returns false.
                        _images.Add(new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream((string)image)));
                        return true;
                    }
                    catch
                    { return false; }
                }
                else if (image.GetType() == bmpTemp.GetType())
                {
                    //create _images array if null
                    if (_images == null)
                    {
                        _images = new ArrayList();
                    }
                    // The bitmap object is stored as given, so Dispose will dispose the caller's
                    // own instance.
                    _images.Add(image);
                    return true;
                }
            }
            bmpTemp.Dispose(); //avoid leak
            return false;
        }

        /// <summary>
        /// return the size of the bitmap at the given index
        /// </summary>
        public Size GetImageSize(int index)
        {
            if (_images.Count > index && _images[index] != null)
            {
                Bitmap temp = (Bitmap)_images[index];
                return new Size(temp.Width, temp.Height);
            }
            // An index past the end of the list gives a 0 by 0 size instead of throwing.
            return default(Size);
        }
    }
}
