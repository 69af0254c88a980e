using System.Linq;
using System.Reflection;

namespace VA500Config.Settings
{
    /// <summary>
    /// Names shown in the about box, read from the assembly attributes that the project file sets.
    /// </summary>
    public class Branding
    {
        private static Branding _instance;

        public static Branding Instance
        {
            // Built on the first get; every later get returns the same object, so the attributes
            // are read only once.
            get { return _instance ?? (_instance = new Branding()); }
        }

        public string AppHeader { get; private set; }
        public string Company { get; private set; }
        public string Copyright { get; private set; }
        public string Developer { get; private set; }
        public string CompanyWebsite { get; private set; }

        private Branding()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AppHeader = asm.GetCustomAttribute<AssemblyTitleAttribute>().Title;
            Company = asm.GetCustomAttribute<AssemblyCompanyAttribute>().Company;
            Copyright = asm.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright;
            Developer = Metadata(asm, "Developer");
            CompanyWebsite = Metadata(asm, "CompanyWebsite");
        }

        private static string Metadata(Assembly asm, string key)
        {
            // The first metadata entry whose key matches exactly is used, and a missing key gives
            // an empty string rather than null.
            AssemblyMetadataAttribute attr = asm.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key);
            return attr == null ? "" : attr.Value;
        }
    }
}
