/*
 * Holds the fixed list of languages offered in the picker.
 */
using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    /// <summary>
    /// The fixed set of languages shown in the in-client language picker.
    /// </summary>
    public static class SupportedLanguages
    {
        /// <summary>
        /// Each entry pairs a culture name such as "de-DE" with its display label, and the array
        /// order is the order the entries are listed; the first entry, "en-US", is also the default
        /// Locale in SettingsModel.
        /// </summary>
        public static readonly IReadOnlyList<LanguageOption> All = new[]
        {
            new LanguageOption("en-US", "English"),
            new LanguageOption("de-DE", "Deutsch (German)"),
            new LanguageOption("es-ES", "Español (Spanish)"),
            new LanguageOption("fr-FR", "Français (French)"),
            new LanguageOption("it-IT", "Italiano (Italian)"),
            new LanguageOption("pt-BR", "Português (Portuguese)"),
            new LanguageOption("ja-JP", "Japanese"),
            new LanguageOption("ko-KR", "Korean"),
            new LanguageOption("zh-CN", "Chinese (Simplified)"),
            new LanguageOption("zh-TW", "Chinese (Traditional)"),
        };
    }
}
