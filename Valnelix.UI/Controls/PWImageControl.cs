/*
 * Paints everything itself in OnPaint. The image rectangle comes from GetImageRectangle and is
 * grown on hover; it then decides the text rectangle through GetTextRectangle, and the status
 * image and focus rectangle are drawn on top. Every visual setter and the hover, enable and focus
 * handlers invalidate, so each change is shown by a full repaint. Keyboard clicks pass through
 * IsInputKey, OnKeyDown and PerformClick and end in the same Click event a mouse click raises.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Button drawn from an image with a title on or beside it and an optional status image in a
    /// corner. The image grows by ImageInflation pixels while the mouse is over the control, is
    /// drawn greyed while disabled, and Enter or Space clicks the focused control.
    /// </summary>
    public class PWImageControl : PWUserControl
    {
        private Image _image;
        /// <summary>
        /// Pixels added on each side, so the hovered image grows by twice this value in width and
        /// height.
        /// </summary>
        private int _imageInflation;
        private int _imageOffset;
        private ImageLayout _imageOnControl = ImageLayout.None;
        private Point _statusLocation;
        /// <summary>
        /// Zero or negative draws the status image at its own size.
        /// </summary>
        private int _statusSize;
        protected Image statusImage;
        private TextImageRelation _textOnImage = TextImageRelation.Overlay;
        private int _textTop;
        /// <summary>
        /// Non-zero both narrows the text rectangle from the left and switches the text from
        /// centred to left alignment.
        /// </summary>
        private int _textLeft;
        private string _title;
        private bool _hover;

        public PWImageControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            // Allowed because SupportsTransparentBackColor is set just above; without that style,
            // setting a transparent BackColor throws.
            BackColor = Color.Transparent;
        }

        [Category("Image"), DefaultValue(null), Description("The image of the button")]
        public Image Image
        {
            get { return _image; }
            set { _image = value; Invalidate(); }
        }

        [Category("Image"), DefaultValue(0), Description("Pixels the image grows while the mouse is over it")]
        public int ImageInflation
        {
            get { return _imageInflation; }
            set { _imageInflation = value; Invalidate(); }
        }

        [Category("Image"), DefaultValue(0), Description("Distance of the image from the left and top edge")]
        public int ImageOffset
        {
            get { return _imageOffset; }
            set { _imageOffset = value; Invalidate(); }
        }

        [Category("Image"), DefaultValue(typeof(ImageLayout), "None"), Description("How the image is placed on the control")]
        public ImageLayout ImageOnControl
        {
            get { return _imageOnControl; }
            set { _imageOnControl = value; Invalidate(); }
        }

        [Category("Image"), DefaultValue(null), Description("Image drawn at StatusLocation")]
        public Image StatusImage
        {
            get { return statusImage; }
            set { statusImage = value; Invalidate(); }
        }

        [Category("Image"), Description("Top left corner of the status image")]
        public Point StatusLocation
        {
            get { return _statusLocation; }
            set { _statusLocation = value; Invalidate(); }
        }

        [Category("Image"), DefaultValue(0), Description("Width and height of the status image, 0 for its own size")]
        public int StatusSize
        {
            get { return _statusSize; }
            set { _statusSize = value; Invalidate(); }
        }

        [Category("Text"), DefaultValue(typeof(TextImageRelation), "Overlay"), Description("How the text is displayed in relation to the image")]
        public TextImageRelation TextOnImage
        {
            get { return _textOnImage; }
            set { _textOnImage = value; Invalidate(); }
        }

        [Category("Text"), DefaultValue(0), Description("Vertical shift of the text")]
        public int TextTop
        {
            get { return _textTop; }
            set { _textTop = value; Invalidate(); }
        }

        [Category("Text"), DefaultValue(0), Description("Left edge of the text; 0 centres it")]
        public int TextLeft
        {
            get { return _textLeft; }
            set { _textLeft = value; Invalidate(); }
        }

        [Category("Text"), DefaultValue(null), Description("The text of the button")]
        public string Title
        {
            get { return _title; }
            set { _title = value; Invalidate(); }
        }

        public void PerformClick()
        {
            // A disabled control ignores programmatic and keyboard clicks. OnClick raises Click,
            // which PWButtonBar listens to.
            if (Enabled)
                OnClick(EventArgs.Empty);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _hover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // Repaint so the focus rectangle drawn in OnPaint follows the focus.
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Space)
            {
                PerformClick();
                // Marked handled before the base call passes the key on to KeyDown subscribers.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Declaring Enter and Space as input keys sends them to OnKeyDown, instead of letting
            // the form treat them as dialog keys such as pressing its accept button.
            return keyData == Keys.Enter || keyData == Keys.Space || base.IsInputKey(keyData);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Rectangle client = ClientRectangle;
            Rectangle imgRect = Rectangle.Empty;

            if (_image != null)
            {
                imgRect = GetImageRectangle(client);
                // While hovered, a 32x32 image at (4,4) with ImageInflation 2 is drawn 36x36 at
                // (2,2). GetTextRectangle also receives this inflated rectangle.
                if (_hover && Enabled && _imageInflation != 0)
                    imgRect.Inflate(_imageInflation, _imageInflation);
                if (_imageOnControl == ImageLayout.Tile)
                {
                    // Tile fills the whole client with repeats of the image, drawn the same way
                    // whether the control is enabled or not.
                    using (TextureBrush brush = new TextureBrush(_image))
                        g.FillRectangle(brush, client);
                }
                else if (Enabled)
                    g.DrawImage(_image, imgRect);
                else
                {
                    // The image is first scaled into a bitmap of the target size, because
                    // DrawImageDisabled takes only a position. Math.Max keeps both sides at least
                    // 1, since a Bitmap of zero width or height throws, as a Zoom layout on an
                    // empty client would give.
                    using (Bitmap bmp = new Bitmap(_image, Math.Max(1, imgRect.Width), Math.Max(1, imgRect.Height)))
                        ControlPaint.DrawImageDisabled(g, bmp, imgRect.X, imgRect.Y, Color.Transparent);
                }
            }

            if (!string.IsNullOrEmpty(_title))
            {
                // With no image, imgRect stays Empty and the text may use the whole client.
                Rectangle textRect = GetTextRectangle(client, imgRect);
                TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix
                    | (_textLeft != 0 ? TextFormatFlags.Left : TextFormatFlags.HorizontalCenter);
                TextRenderer.DrawText(g, _title, Font, textRect, Enabled ? ForeColor : SystemColors.GrayText, flags);
            }

            if (statusImage != null)
            {
                Size size = _statusSize > 0 ? new Size(_statusSize, _statusSize) : statusImage.Size;
                g.DrawImage(statusImage, new Rectangle(_statusLocation, size));
            }

            // The focus rectangle needs the focus, the window's focus-cue setting and
            // BubbleEvent.ShowFocus all at once.
            if (Focused && ShowFocusCues && BubbleEvent.ShowFocus)
                ControlPaint.DrawFocusRectangle(g, client);
        }

        private Rectangle GetImageRectangle(Rectangle client)
        {
            Size size = _image.Size;
            switch (_imageOnControl)
            {
                case ImageLayout.Stretch:
                case ImageLayout.Tile:
                    return client;
                case ImageLayout.Center:
                    // Centred at natural size: a 32x32 image in a 50x50 client lands at (9,9). A
                    // larger image gets negative offsets and is clipped.
                    return new Rectangle(client.X + (client.Width - size.Width) / 2, client.Y + (client.Height - size.Height) / 2, size.Width, size.Height);
                case ImageLayout.Zoom:
                    // Uses the largest scale that fits both ways. A 40x40 image in a 100x50 client
                    // gets min(2.5, 1.25) = 1.25 and is drawn 50x50 at (25,0). Math.Max avoids
                    // dividing by zero for an empty image.
                    float scale = Math.Min((float)client.Width / Math.Max(1, size.Width), (float)client.Height / Math.Max(1, size.Height));
                    int w = (int)(size.Width * scale), h = (int)(size.Height * scale);
                    return new Rectangle(client.X + (client.Width - w) / 2, client.Y + (client.Height - h) / 2, w, h);
                default:
                    // Layout None with text below: the image is centred across and offset only
                    // from the top, which leaves room for the text band under it.
                    if (_textOnImage == TextImageRelation.ImageAboveText)
                        return new Rectangle(client.X + (client.Width - size.Width) / 2, client.Y + _imageOffset, size.Width, size.Height);
                    return new Rectangle(client.X + _imageOffset, client.Y + _imageOffset, size.Width, size.Height);
            }
        }

        private Rectangle GetTextRectangle(Rectangle client, Rectangle imgRect)
        {
            Rectangle r = client;
            // Overlay, and any relation when there is no image, keeps the whole client for the
            // text.
            if (!imgRect.IsEmpty)
            {
                switch (_textOnImage)
                {
                    case TextImageRelation.ImageAboveText:
                        // The text gets the band left beside the image. With a client 60 high and
                        // the image bottom at 36, ImageAboveText leaves rows 36 to 60.
                        r = Rectangle.FromLTRB(client.Left, imgRect.Bottom, client.Right, client.Bottom);
                        break;
                    case TextImageRelation.TextAboveImage:
                        r = Rectangle.FromLTRB(client.Left, client.Top, client.Right, imgRect.Top);
                        break;
                    case TextImageRelation.ImageBeforeText:
                        r = Rectangle.FromLTRB(imgRect.Right, client.Top, client.Right, client.Bottom);
                        break;
                    case TextImageRelation.TextBeforeImage:
                        r = Rectangle.FromLTRB(client.Left, client.Top, imgRect.Left, client.Bottom);
                        break;
                }
            }
            if (_textLeft != 0)
                r = Rectangle.FromLTRB(r.Left + _textLeft, r.Top, r.Right, r.Bottom);
            r.Offset(0, _textTop);
            return r;
        }
    }
}
