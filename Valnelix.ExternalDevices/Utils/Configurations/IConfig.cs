namespace Valnelix.Utils.Configurations
{
    /// <summary>
    /// A configuration of named sections holding named entries (e.g. an INI file), as
    /// ModBusUtils.GetModBusSettings reads it.
    /// </summary>
    public interface IConfig
    {
        string[] GetSectionNames();

        string[] GetEntryNames(string section);

        object GetValue(string section, string entry);
    }
}
