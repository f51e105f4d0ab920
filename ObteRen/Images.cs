/// <summary>
/// The framed pictures of UpdateCheckPage (Images.resx), in the global namespace as the page names
/// them.
/// </summary>
internal class Images
{
    private static global::System.Resources.ResourceManager resourceMan;

    internal static global::System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
                resourceMan = new global::System.Resources.ResourceManager("Images", typeof(Images).Assembly);
            return resourceMan;
        }
    }

    internal static System.Drawing.Bitmap framed_source
    {
        get { return (System.Drawing.Bitmap)ResourceManager.GetObject("framed_source"); }
    }

    internal static System.Drawing.Bitmap framed_circle_trio_140
    {
        get { return (System.Drawing.Bitmap)ResourceManager.GetObject("framed_circle_trio_140"); }
    }
}
