namespace Valnelix.Net.PTE.Objects
{
    /// <summary>
    /// The script's static "file" object. It offers the members every static object has
    /// (classname and the methods scripts declare as "File.name").
    /// </summary>
    public class PWFile : PWStatic
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFile), "File");

        public static void Init()
        {
        }
    }
}
