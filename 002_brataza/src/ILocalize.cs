/*
 * Contract that reports the current culture to the rest of the code.
 */
namespace brataza
{
    public interface ILocalize
    {
        System.Globalization.CultureInfo GetCurrentCultureInfo();
    }
}
