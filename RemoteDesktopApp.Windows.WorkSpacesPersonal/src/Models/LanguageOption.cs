namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    /// <summary>
    /// Simple data model for language ComboBox bindings.
    /// </summary>
    public record LanguageOption(string Locale, string DisplayName)
    {
        /// <summary>
        /// ComboBox items without a template show ToString, so this gives the readable name instead
        /// of the record dump.
        /// </summary>
        public override string ToString() => DisplayName;
    }
}
