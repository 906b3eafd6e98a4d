/*
 * Builds a diagnostic description for a numeric code only when that code is a key in the WMI MOF
 * error symbol table. It follows the try pattern: on a match it fills the out parameter and
 * returns true, and otherwise it returns false with a null result.
 */
namespace LanmeRix.Assistant;

public static partial class DiagnosticKnowledgeBase
{
    private static bool TryCreateWmiMofErrorInfo(uint code, out DiagnosticCodeInfo? info)
    {
        // The matched symbol names the error in both the title and the summary text.
        if (WmiMofErrorSymbols.TryGetValue(code, out var symbol))
        {
            // The code is shown as eight uppercase hex digits, so 255 becomes "0x000000FF".
            info = new DiagnosticCodeInfo(
                "0x" + code.ToString("X8"),
                "WMI MOF error " + symbol,
                "WMI reported the official MOF compiler/parser error " + symbol + ".",
                "This is a Windows SDK WBEMMOF error constant. It points to Managed Object Format parsing, provider registration, namespace/class declaration, include-file handling, or MOF compilation work rather than a normal read-only WMI query.",
                new[]
                {
                    "MOF file path or provider registration command",
                    "mofcomp output around the same timestamp",
                    "namespace, class, qualifier, property, or include-file text",
                    "recent provider, driver, or Windows feature registration"
                },
                new[]
                {
                    "Check the MOF file and the line reported by the compiler or setup log.",
                    "Repair or reinstall the component that owns the MOF file.",
                    "Avoid broad WMI repository repair unless multiple unrelated provider registrations fail."
                });
            return true;
        }

        // On a miss the result is null, so callers must check the return value before using it.
        info = null;
        return false;
    }
}
