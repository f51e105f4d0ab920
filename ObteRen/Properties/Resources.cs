/*
 * Loads this assembly's embedded wizard images by name through a single ResourceManager that is
 * created on first use.
 */
namespace ObteRen.Properties
{
    /// <summary>
    /// The wizard's own images (Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("ObteRen.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Looks up the resource named progress_filled and casts it to Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap progress_filled
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("progress_filled"); }
        }
    }
}
