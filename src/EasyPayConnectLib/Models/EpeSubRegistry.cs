namespace EasyPayConnectLib.Models
{
    /// <summary>
    /// A sub-registry row. For the Web API connection the properties are the API user, password, key
    /// and URL.
    /// </summary>
    public class EpeSubRegistry
    {
        public string RegProperty1 { get; set; }
        public string RegProperty2 { get; set; }
        public string RegProperty3 { get; set; }
        public string RegProperty4 { get; set; }
    }
}
