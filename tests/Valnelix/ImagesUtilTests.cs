using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Valnelix.Util;
using Xunit;
using ImageUtil = Valnelix.Images.Util;
using ResourceFrm = Valnelix.Images.ResourceFrm;

namespace Valnelix.Tests.ImageLists
{
    public class ImagesUtilTests
    {
        // ResourceFrm.Init loads the image lists and Images.Util hands the UI its lists and
        // the icon keys it sets on list items.
        [Fact]
        public void ImageListsAndIconsForTheUI()
        {
            ResourceFrm.Init();
            ResourceFrm res = ResourceFrm.Resources;
            Assert.Equal(122, res.icons_48.Images.Count);
            Assert.Equal(129, res.icons_t_48.Images.Count);
            Assert.Equal(new Size(10, 10), res.icons_10.ImageSize);

            // PWStatusImage reads the small circles by name from the 10 pixel list.
            Assert.NotNull(ImageUtil.GetImageList(10).Images["circle_green_10"]);

            ImageList il = ImageUtil.GetImageList(32);
            Assert.Same(il, ImageUtil.GetImageList(32));
            Assert.Equal("type_3", ImageUtil.MakeIcon(il, "type_3"));
            string on = ImageUtil.MakeStatusIcon(il, "type_3", PWEnum.SwitchState.On, false);
            string off = ImageUtil.MakeStatusIcon(il, "type_3", PWEnum.SwitchState.Off, true);
            Assert.NotEqual(on, off);
            Assert.Equal(new Size(32, 32), il.Images[off].Size);
            // A name with no art still gets an image under its own key.
            Assert.True(il.Images.ContainsKey(ImageUtil.MakeIcon(il, "no_such_image")));
        }

        // The web server serves the icons PWCore names with MakeSizedIcon as PNG files.
        [Fact]
        public void SizedIconIsServedAsPngFile()
        {
            string name = ImageUtil.MakeSizedIcon(20, "room", PWEnum.SwitchState.On, false);
            string file = ImageUtil.GetSystemImage(name);
            Assert.NotNull(file);
            using (Image img = Image.FromStream(new MemoryStream(File.ReadAllBytes(file))))
                Assert.Equal(new Size(20, 20), img.Size);
            Assert.Null(ImageUtil.GetSystemImage("20/no_such_image.png"));
        }
    }
}
