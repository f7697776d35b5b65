// Replaces the commercial spreadsheet library: language package handed to the function descriptions.
namespace GrapeCity.Spreadsheet.Localization
{
    public class LanguagePackage
    {
    }
}
