using System.Globalization;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// The client's UI culture, taken when first asked for.
    /// </summary>
    public class CLocalization
    {
        private static readonly CLocalization instance = new CLocalization();
        private readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        public static CLocalization getInstance()
        {
            return instance;
        }

        public CultureInfo getCulture()
        {
            return culture;
        }
    }
}
