/*
 * Loads typed settings once, when the class is first used. The static constructor walks the public
 * properties of ConfigProperties by reflection and takes the key from each property's
 * ConfigAttribute. It reads that key from appSettings, converts the text to the property's type
 * with Convert.ChangeType and stores it on a single shared instance. The connection string is read
 * separately, on every access, from the connectionStrings section.
 */
using System;
using System.Configuration;
using System.Reflection;

namespace SQLScriptDBTool.Helpers.Configuration
{
    /// <summary>
    /// Marks a property with the appSettings key it is loaded from; only properties can carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    class ConfigAttribute : Attribute
    {
        private string key;

        public string Key
        {
            get
            {
                return key;
            }
        }

        public ConfigAttribute(string key)
        {
            this.key = key;
        }
    }

    public class ConfigProperties
    {
        [ConfigAttribute("SQLDir")]
        public string SQLDir { get; set; }

        /// <summary>
        /// Config and ConfigAttribute name the same attribute, because C# lets the Attribute suffix
        /// be dropped.
        /// </summary>
        [Config("Log4NetIsActive")]
        public bool Log4NetIsActive { get; set; }
    }

    public static class Configuration
    {
        private static ConfigProperties properties;

        public static ConfigProperties Properties { get { return properties; } }

        /// <summary>
        /// An exception thrown here surfaces as TypeInitializationException on this and every later
        /// access to Configuration.
        /// </summary>
        static Configuration()
        {
            properties = new ConfigProperties();
            PropertyInfo[] propertyInfos = typeof(ConfigProperties).GetProperties();

            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                var keyName = string.Empty;

                // The inner loop breaks after its first pass, so only the first custom attribute
                // is looked at. A property with no attributes keeps its default value.
                var generalConfigKeys = propertyInfo.GetCustomAttributes(true);
                foreach (var configKey in generalConfigKeys)
                {
                    var customConfigKey = configKey as ConfigAttribute;
                    if (customConfigKey != null)
                    {
                        keyName = customConfigKey.Key;
                    }

                    try
                    {
                        //store value after convert to default type
                        var value = Convert.ChangeType(ConfigurationManager.AppSettings.Get(keyName), propertyInfo.PropertyType);
                        propertyInfo.SetValue(properties, value, null);
                    }
                    catch (Exception exception)
                    {
                        throw exception;
                    }
                    break;
                }
            }
        }

        public static class ConnectionStrings
        {
            public static string PerManUserSqlConnectionString
            {
                get
                {
                    // Looks up the entry named SqlConnectionString, not the property's own name.
                    return ConfigurationManager.ConnectionStrings["SqlConnectionString"].ConnectionString;
                }
            }
        }
    }
}
