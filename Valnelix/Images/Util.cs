using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Images
{
    /// <summary>
    /// Image lists and icons for the UI and the web server, built from the art of ResourceFrm.
    /// An icon is keyed by its image name without extension ("type_3", "zz_misc"); a status icon
    /// adds the switch state and lock marks to that key, and is the named image with the state
    /// and lock overlays of icons_10 drawn on it.
    /// </summary>
    public static class Util
    {
        private static readonly Dictionary<int, ImageList> _imageLists = new Dictionary<int, ImageList>();

        /// <summary>
        /// The shared image list of the given size (10, 16, 20, 32, 48, ...). The 10 and 16 lists
        /// hold the small images of ResourceFrm (circle_green_10, schedule, ...); the others are
        /// filled as MakeIcon and MakeStatusIcon ask for their images.
        /// </summary>
        public static ImageList GetImageList(int size)
        {
            lock (_imageLists)
            {
                ImageList il;
                if (_imageLists.TryGetValue(size, out il))
                    return il;
                il = new ImageList();
                il.ColorDepth = ColorDepth.Depth32Bit;
                il.ImageSize = new Size(size, size);
                il.TransparentColor = Color.Transparent;
                ResourceFrm res = ResourceFrm.Resources;
                ImageList source = size == 10 ? res.icons_10 : size == 16 ? res.icons_state_16 : null;
                if (source != null)
                {
                    for (int i = 0; i < source.Images.Count; i++)
                        il.Images.Add(StripExtension(source.Images.Keys[i]), Scale(source.Images[i], il.ImageSize));
                }
                _imageLists[size] = il;
                return il;
            }
        }

        /// <summary>
        /// Adds the image of the given name to the list (scaled to the list's size) unless it is
        /// there already, and returns its key, which is the name. A name with no image gets the
        /// image of zz_misc.
        /// </summary>
        public static string MakeIcon(this ImageList imgl, string name)
        {
            return MakeKey(imgl, name, null, PWEnum.SwitchState.None, PWEnum.LockState.None, false);
        }

        public static string MakeStatusIcon(ImageList imgl, string name, PWEnum.SwitchState state)
        {
            return MakeStatusIcon(imgl, name, state, false, false);
        }

        public static string MakeStatusIcon(ImageList imgl, string name, PWEnum.SwitchState state, bool locked)
        {
            return MakeStatusIcon(imgl, name, state, locked, false);
        }

        /// <summary>
        /// The named image with the overlay of the switch state in its lower right corner and, when
        /// locked, the lock in its lower left corner; grayed draws the image itself disabled.
        /// </summary>
        public static string MakeStatusIcon(ImageList imgl, string name, PWEnum.SwitchState state, bool locked, bool grayed)
        {
            string key = string.Format("{0}.{1}{2}{3}", name, state, locked ? ".locked" : "", grayed ? ".grayed" : "");
            return MakeKey(imgl, key, name, state, locked ? PWEnum.LockState.Locked : PWEnum.LockState.None, grayed);
        }

        /// <summary>
        /// As MakeStatusIcon, with a lock state (locked, hazardous, not hazardous) for the lower
        /// left overlay.
        /// </summary>
        public static string MakeStatusIcon(ImageList imgl, bool grayed, string name, PWEnum.SwitchState state, PWEnum.LockState lockstate)
        {
            string key = string.Format("{0}.{1}.{2}{3}", name, state, lockstate, grayed ? ".grayed" : "");
            return MakeKey(imgl, key, name, state, lockstate, grayed);
        }

        /// <summary>
        /// Makes the icon in the shared list of the given size and returns its name for the web
        /// server: "size/key.png", which GetSystemImage turns into a file.
        /// </summary>
        public static string MakeSizedIcon(int size, string name)
        {
            return SizedName(size, MakeIcon(GetImageList(size), name));
        }

        public static string MakeSizedIcon(int size, string name, PWEnum.SwitchState state, bool locked)
        {
            return SizedName(size, MakeStatusIcon(GetImageList(size), name, state, locked));
        }

        /// <summary>
        /// The file of an image the web server asks for ("size/key.png" as MakeSizedIcon gives, or
        /// a plain image name, which is 48 pixels), written as PNG into the temp folder; null when
        /// there is no such image.
        /// </summary>
        public static string GetSystemImage(string name)
        {
            try
            {
                int size = 48;
                string key = name.Replace('\\', '/');
                int p = key.IndexOf('/');
                if (p > 0 && int.TryParse(key.Substring(0, p), out size))
                    key = key.Substring(p + 1);
                else
                    size = 48;
                key = StripExtension(key);
                if (size <= 0 || key.Length == 0 || key.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return null;
                ImageList il = GetImageList(size);
                Image img;
                lock (il)
                {
                    if (!il.Images.ContainsKey(key))
                    {
                        if (FindImage(key) == null)
                            return null;
                        MakeIcon(il, key);
                    }
                    img = il.Images[key];
                }
                string folder = PWSettings.ApplicationTempPath + "pwimg\\";
                PWFile.CreatePath(folder);
                string file = string.Format("{0}{1}_{2}.png", folder, size, key);
                if (!File.Exists(file))
                {
                    // Written through a stream: Image.Save with a file name bypasses MONO_IOMAP.
                    using (FileStream fs = File.Create(file))
                        img.Save(fs, ImageFormat.Png);
                }
                return file;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string SizedName(int size, string key)
        {
            return string.Format("{0}/{1}.png", size, key);
        }

        private static string StripExtension(string name)
        {
            return name.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 4) : name;
        }

        /// <summary>
        /// The image of that name in ResourceFrm's 48 pixel lists (with or without .png), or null.
        /// </summary>
        private static Image FindImage(string name)
        {
            ResourceFrm res = ResourceFrm.Resources;
            foreach (ImageList il in new[] { res.icons_t_48, res.icons_48, res.icons_10, res.icons_state_16 })
            {
                foreach (string k in new[] { name, name + ".png" })
                {
                    if (il.Images.ContainsKey(k))
                        return il.Images[k];
                }
            }
            return null;
        }

        private static Image StateOverlay(PWEnum.SwitchState state)
        {
            switch (state)
            {
                case PWEnum.SwitchState.On:
                    return FindImage("circle_green_10");
                case PWEnum.SwitchState.Off:
                    return FindImage("circle_red_10");
                case PWEnum.SwitchState.SettingsPending:
                case PWEnum.SwitchState.Pressed:
                case PWEnum.SwitchState.Awake:
                    return FindImage("circle_blue_10");
                case PWEnum.SwitchState.Removed:
                case PWEnum.SwitchState.Unknown:
                case PWEnum.SwitchState.Offline:
                case PWEnum.SwitchState.Disabled:
                    return Images.disabled_10;
            }
            return null;
        }

        private static Image LockOverlay(PWEnum.LockState lockstate)
        {
            switch (lockstate)
            {
                case PWEnum.LockState.Locked:
                    return FindImage("slotje_10");
                case PWEnum.LockState.Hazardous:
                    return FindImage("check_error_10");
                case PWEnum.LockState.NotHazardous:
                    return FindImage("check_ok_10");
            }
            return null;
        }

        private static string MakeKey(ImageList imgl, string key, string name, PWEnum.SwitchState state, PWEnum.LockState lockstate, bool grayed)
        {
            lock (imgl)
            {
                if (imgl.Images.ContainsKey(key))
                    return key;
                Image img = FindImage(name ?? key) ?? FindImage("zz_misc");
                Size sz = imgl.ImageSize;
                Bitmap bmp = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    if (grayed)
                        ControlPaint.DrawImageDisabled(g, Scale(img, sz), 0, 0, Color.Transparent);
                    else
                        g.DrawImage(img, 0, 0, sz.Width, sz.Height);
                    int o = Math.Max(sz.Width * 3 / 8, 6);
                    Image state_img = StateOverlay(state);
                    if (state_img != null)
                        g.DrawImage(state_img, sz.Width - o, sz.Height - o, o, o);
                    Image lock_img = LockOverlay(lockstate);
                    if (lock_img != null)
                        g.DrawImage(lock_img, 0, sz.Height - o, o, o);
                }
                imgl.Images.Add(key, bmp);
                return key;
            }
        }

        private static Image Scale(Image img, Size sz)
        {
            if (img.Size == sz)
                return img;
            Bitmap bmp = new Bitmap(sz.Width, sz.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, sz.Width, sz.Height);
            }
            return bmp;
        }
    }
}
