namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

/// <summary>
/// Centralized localization manager providing string resource loading and locale switching.
///
/// Key naming uses dots to separate XML resource keys into logical groups.
/// Each new UI element will add keys under the appropriate dot-separated
/// namespace prefix (e.g., "PostRegistrationShell.*", "TopWindowBar.*",
/// "WorkspaceSelector.*", "ResourceSelector.*", "ConnectionProgress.*").
/// </summary>
public sealed class LocalizationManager : ILocalizationManager {
    private const string ResourceFileName = "Resources";
    private const string DefaultLocale = "en-US";
    private const string EmbeddedResourceNamespace = "RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization";

    /// <summary>
    /// Lazy creation builds the single instance, with default strings loaded, on first access and
    /// safely across threads.
    /// </summary>
    private static readonly Lazy<LocalizationManager> _instance = new(() => new LocalizationManager());
    private readonly Dictionary<string, string> _defaultStrings = new();
    private Dictionary<string, string> _localizedStrings = new();
    private string _locale;

    private LocalizationManager() {
        this._locale = DefaultLocale;
        this.LoadDefaultResources();
    }

    public static LocalizationManager Instance => _instance.Value;

    public string Locale {
        get => this._locale;
        set {
            // Accept any culture name — the resource loader falls back to
            // the two-letter language prefix for localized XML files (e.g.,
            // "pt" for "pt-BR"), and falls back to default strings for any
            // language we don't ship translations for.
            var newLocale = value ?? DefaultLocale;
            try {
                // Used only to validate the name; an unknown culture falls back to the default
                // locale instead of throwing.
                CultureInfo.GetCultureInfo(newLocale);
            } catch (CultureNotFoundException) {
                newLocale = DefaultLocale;
            }
            if (this._locale == newLocale) {
                return;
            }
            this._locale = newLocale;
            this.LoadLocalizedResources();
            // "Item[]" is the WPF name for indexer changes, so every Loc binding refreshes after a
            // locale switch.
            this.PropertyChanged?.Invoke(this, new("Item[]"));
        }
    }

    public string GetString(string key) {
        if (string.IsNullOrEmpty(key)) {
            // A null key becomes an empty string and an empty key is returned unchanged.
            return key ?? string.Empty;
        }

        if (this._localizedStrings.TryGetValue(key, out var localized)) {
            return localized;
        }

        if (this._defaultStrings.TryGetValue(key, out var defaultValue)) {
            return defaultValue;
        }

        // An unknown key shows up as its own name, making missing translations visible in the UI.
        return key;
    }

    public string this[string key] => this.GetString(key);

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    private void LoadDefaultResources() {
        this._defaultStrings.Clear();
        this.LoadFromEmbeddedResource($"{ResourceFileName}.xml", this._defaultStrings);
    }

    private void LoadLocalizedResources() {
        // A new dictionary is assigned rather than cleared, so a reader never sees a half-filled
        // table.
        this._localizedStrings = new Dictionary<string, string>();

        if (this._locale == DefaultLocale) {
            return;
        }

        // Localized files are keyed by the language prefix (e.g. "pt" for "pt-BR").
        var localeParts = this._locale.Split('-');
        // For example "pt-BR" loads "Resources_pt.xml"; a language without a file leaves the table
        // empty and defaults are used.
        var language = localeParts[0].ToLowerInvariant();

        var localeFile = $"{ResourceFileName}_{language}.xml";
        this.LoadFromEmbeddedResource(localeFile, this._localizedStrings);
    }

    private void LoadFromEmbeddedResource(string resourceName, Dictionary<string, string> target) {
        try {
            var assembly = Assembly.GetExecutingAssembly();
            var fullName = $"{EmbeddedResourceNamespace}.{resourceName}";
            using var stream = assembly.GetManifestResourceStream(fullName);
            if (stream == null) {
                return;
            }

            var doc = XDocument.Load(stream);
            var data = doc.Root?.Elements("data") ?? [];
            foreach (var element in data) {
                var key = element.Attribute("name")?.Value;
                var value = element.Element("value")?.Value;
                if (!string.IsNullOrEmpty(key) && value != null) {
                    // A later entry with the same name overwrites an earlier one.
                    target[key] = value;
                }
            }
        } catch {
            // Silently ignore XML loading failures; missing keys fall back to the key name.
        }
    }
}
