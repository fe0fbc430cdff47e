namespace MelriTia.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>A strongly-typed resource class, for looking up localized strings, etc.</summary>
    internal class Resource
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("MelriTia.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to MelriTia.</summary>
        internal static string BugSplatDatabase => ResourceManager.GetString("BugSplatDatabase", Culture);

        /// <summary>Looks up a localized string similar to 3.0.</summary>
        internal static string BugSplatVersion => ResourceManager.GetString("BugSplatVersion", Culture);
    }
}
