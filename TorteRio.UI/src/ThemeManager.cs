using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;

namespace TorteRio.UI;

public static class ThemeManager
{
    /// <summary>
    /// Pack URIs resolve against the named assembly, so they only work while that assembly is
    /// loaded under this name.
    /// </summary>
    private static readonly Uri ThemeUri =
        new("pack://application:,,,/ValleVel;component/Themes/Theme.xaml");

    private static readonly Uri BrandLightUri =
        new("pack://application:,,,/ValleVel;component/Themes/Brand.Light.xaml");

    private static readonly Uri BrandDarkUri =
        new("pack://application:,,,/ValleVel;component/Themes/Brand.Dark.xaml");

    /// <summary>
    /// Written by every Apply, Swap and ApplyToWindow call, so the last caller decides what
    /// Refresh, SyncTitleBar and the accent helpers treat as the active theme.
    /// </summary>
    public static AppTheme CurrentTheme { get; private set; } = AppTheme.System;

    [DllImport("dwmapi.dll", PreserveSig = true)]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attr, ref int value, int size);

    /// <summary>
    /// Mirrors the native HIGHCONTRAST layout, so field order and sizes must not change. cbSize is
    /// taken from this struct at call time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct HIGHCONTRAST_INFO
    {
        public uint cbSize;
        public uint dwFlags;
        public nint lpszDefaultScheme;
    }

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool SystemParametersInfoHC(uint uiAction, uint uiParam, ref HIGHCONTRAST_INFO pvParam, uint fWinIni);

    // Constants
    private const string AssemblyName = "ValleVel";
    /// <summary>
    /// The attribute value is passed as a 4-byte int: 1 asks for a dark title bar and 0 for a light
    /// one.
    /// </summary>
    private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;
    private const uint SPI_GETHIGHCONTRAST_VALUE = 0x00000042;
    private const uint HCF_HIGHCONTRASTON_VALUE = 0x00000001;

    /// <summary>
    /// Every key ApplyAccentToResources writes directly. RemoveAccentOverrides clears exactly this
    /// list, so a new accent key added there must also be added here.
    /// </summary>
    private static readonly string[] AccentOverrideKeys =
    [
        "Brand.Accent",
        "Brand.Accent.Hover",
        "Brand.Accent.Pressed",
        "Brand.Accent.Color",
        "Brand.Text.Link",
        "SystemAccentColor",
        "SystemAccentColorLight1",
        "SystemAccentColorLight2",
        "SystemAccentColorLight3",
        "SystemAccentColorDark1",
        "SystemAccentColorDark2",
        "SystemAccentColorDark3"
    ];

    /// <summary>
    /// Marks the programmatically built high-contrast dictionary, which has no Source to match on.
    /// Its value is the colour fingerprint that Refresh compares against.
    /// </summary>
    internal const string HighContrastMarkerKey = "__BrandHighContrastProgrammatic";

    // ── Public API ─────────────────────────────────────────────────────────

    /// <summary>
    /// Apply a theme at the Application level.
    /// Updates ThemeMode, merges Brand dictionary, and overrides accent colors
    /// from the Windows system accent.
    /// </summary>
    public static void Apply(AppTheme theme = AppTheme.System, Application? application = null)
    {
        var app = application ?? Application.Current
            ?? throw new InvalidOperationException("No Application instance available.");

        // Theme.xaml must be merged before the brand dictionary so that brand entries added later
        // take lookup precedence.
        EnsureTheme(app);
        SetThemeMode(app, theme);
        SwapBrandDictionary(app.Resources, theme);

        // In high contrast the HC dictionary supplies the accent brushes, and direct overrides
        // would shadow it.
        if (!SystemParameters.HighContrast)
        {
            ApplyAccentToResources(app.Resources, theme);
        }

        CurrentTheme = theme;
    }

    /// <summary>
    /// Swaps the brand dictionary and refreshes the accent color overrides
    /// from the Windows registry.
    /// </summary>
    public static void SwapBrandAndAccent(AppTheme theme = AppTheme.System, Application? application = null)
    {
        var app = application ?? Application.Current
            ?? throw new InvalidOperationException("No Application instance available.");

        // Unlike Apply, this neither merges Theme.xaml nor changes ThemeMode, so it assumes Apply
        // has already run once.
        SwapBrandDictionary(app.Resources, theme);

        if (!SystemParameters.HighContrast)
        {
            ApplyAccentToResources(app.Resources, theme);
        }

        CurrentTheme = theme;
    }

    /// <summary>
    /// Set ThemeMode — must be done by the caller on the target Window or Dialog,
    /// because in a DLL these don't inherit from Application.
    /// Handles High Contrast by forcing ThemeMode.System so it respects
    /// the system HC theme.
    /// </summary>
    public static void SetThemeMode(Window window, AppTheme theme = AppTheme.System)
    {
        if (window is null) return;

        // In high contrast the requested theme is ignored, so the window follows the system HC
        // colours.
        if (IsHighContrastLive())
        {
            window.ThemeMode = ThemeMode.System;
        }
        else
        {
            // System is resolved to Light or Dark here at call time, so a later OS change is not
            // followed until this runs again.
            window.ThemeMode = theme switch
            {
                AppTheme.Light => ThemeMode.Light,
                AppTheme.Dark => ThemeMode.Dark,
                _ => IsOsDarkMode() ? ThemeMode.Dark : ThemeMode.Light, // .System
            };
        }
    }

    /// <summary>
    /// Apply the brand theme to a Window or Dialog:
    /// adds Theme.xaml + Brand.{Light|Dark}.xaml to its Resources and sets ThemeMode.
    /// Also overrides accent colors from Windows system accent so they work on
    /// non-Application windows (which don't inherit the Application-level theme).
    /// Call this from every Window/Dialog constructor created outside the Application context.
    /// </summary>
    public static void ApplyToWindow(Window window, AppTheme theme = AppTheme.System)
    {
        if (window is null) throw new ArgumentNullException(nameof(window));

        // Checked recursively through nested merged dictionaries, so repeated calls add Theme.xaml
        // only once.
        if (!ContainsDictionary(window.Resources, ThemeUri))
        {
            window.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ThemeUri });
        }

        // ThemeMode is set before the brand swap so the swap and accent work run against the final
        // mode.
        SetThemeMode(window, theme);
        SwapBrandDictionary(window.Resources, theme);

        if (!SystemParameters.HighContrast)
        {
            ApplyAccentToResources(window.Resources, theme);
        }

        CurrentTheme = theme;
    }

    /// <summary>
    /// Apply the brand theme to a UserControl or other FrameworkElement that
    /// lives inside a Window: adds Theme.xaml + Brand.{Light|Dark}.xaml to
    /// its Resources and overrides accent colors from Windows system accent.
    /// </summary>
    public static void ApplyToElement(FrameworkElement element, AppTheme theme = AppTheme.System)
    {
        if (element is null) throw new ArgumentNullException(nameof(element));

        // Unlike ApplyToWindow, this leaves ThemeMode and CurrentTheme untouched, because an
        // element has no ThemeMode of its own.
        if (!ContainsDictionary(element.Resources, ThemeUri))
        {
            element.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ThemeUri });
        }

        SwapBrandDictionary(element.Resources, theme);

        if (!SystemParameters.HighContrast)
        {
            ApplyAccentToResources(element.Resources, theme);
        }
    }

    /// <summary>
    /// Apply the brand theme to a UserControl using pre-evaluated state instead
    /// of global SystemParameters (which may read stale HC values).
    /// </summary>
    public static void ApplyToElement(FrameworkElement element, AppTheme theme, bool isHighContrast)
    {
        if (element is null) throw new ArgumentNullException(nameof(element));

        if (!ContainsDictionary(element.Resources, ThemeUri))
        {
            element.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ThemeUri });
        }

        // The caller's high-contrast flag drives both the dictionary choice and the accent skip,
        // so the two always agree.
        SwapBrandDictionary(element.Resources, theme, isHighContrast);
        if (!isHighContrast)
        {
            ApplyAccentToResources(element.Resources, theme);
        }
    }

    /// <summary>
    /// Refresh an already-themed XAML Window/Element so that all brand
    /// colors and system-accent colors match the system theme.
    /// </summary>
    public static void Refresh(FrameworkElement? target)
    {
        if (target is null) return;

        // The live OS value is used because the SystemParameters value may lag right after a
        // toggle.
        bool isHC = IsHighContrastLive();

        // Mismatch check — must be mode-sensitive.
        bool needsUpdate = true;

        var merged = target.Resources.MergedDictionaries;
        // Scans from the last merged dictionary, which wins lookups, and decides on the first
        // relevant one found. If none is found, needsUpdate stays true and a swap is forced.
        for (int i = merged.Count - 1; i >= 0; i--)
        {
            var dict = merged[i];
            if (isHC)
            {
                // Only the fingerprinted HC dictionary counts in high contrast. A stale
                // Brand.Light or Brand.Dark file means it is absent, so the swap runs.
                if (dict.Source is null && dict.Contains(HighContrastMarkerKey))
                {
                    var stored = dict[HighContrastMarkerKey] as string;
                    var current = ComputeHighContrastFingerprint();
                    // If the user changed HC scheme colours, the fingerprint differs and the
                    // dictionary is rebuilt from the new SystemColors.
                    needsUpdate = !Equals(stored, current);
                    break;
                }
                continue;
            }

            var source = dict.Source;
            if (source is null) continue;
            if (!IsBrandDictionary(source)) continue;

            var effective = CurrentTheme == AppTheme.System
                ? (IsOsDarkMode() ? AppTheme.Dark : AppTheme.Light)
                : CurrentTheme;

            var expected = effective == AppTheme.Dark ? BrandDarkUri : BrandLightUri;
            // Compared on OriginalString because the stored Source may be a different Uri instance
            // built from the same text.
            needsUpdate = source.OriginalString != expected.OriginalString;
            break;
        }

        if (needsUpdate)
        {
            SwapBrandDictionary(target.Resources, CurrentTheme, isHC);
        }

        if (!isHC)
        {
            // Accent colours are rewritten on every Refresh, even when no swap happened, to pick
            // up a changed system accent.
            ApplySystemAccentColor(target);
        }
    }

    /// <summary>
    /// Sync the native Windows title bar to match the current theme.
    /// In High Contrast the title bar is left untouched.
    /// </summary>
    public static void SyncTitleBar(Window window)
    {
        if (window is null) return;

        // Dark-mode attributes set here would clash with the system HC frame colours.
        if (IsHighContrastLive())
        {
            // Don't apply light/dark overrides in HC
            return;
        }

        try
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // There is no handle until the window has been shown or its source created, so calling
            // too early does nothing.
            if (hwnd == IntPtr.Zero) return;
            // Follows CurrentTheme, not the window's own ThemeMode.
            int value = IsWindowsInDarkMode() ? 1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        }
        catch { }
    }

    /// <summary>
    /// Overload: sync title bar for a specific theme (resolves System to OS at call time).
    /// </summary>
    public static void SyncTitleBar(Window window, AppTheme theme)
    {
        if (window is null) return;

        if (IsHighContrastLive())
        {
            return;
        }

        try
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero) return;
            // Uses the passed theme instead of CurrentTheme, so one window can differ from the
            // global setting.
            int value = (theme == AppTheme.Dark || (theme == AppTheme.System && IsOsDarkMode())) ? 1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        }
        catch { }
    }

    // ── Helper Methods ─────────────────────────────────────────────────────

    public static AppTheme Parse(string? theme) => theme switch
    {
        "Light" => AppTheme.Light,
        "Dark" => AppTheme.Dark,
        _ => AppTheme.System
    };

    public static bool IsWindowsInDarkMode()
    {
        return CurrentTheme == AppTheme.Dark || (CurrentTheme == AppTheme.System && IsOsDarkMode());
    }

    private static bool IsOsDarkMode()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
            var value = key?.GetValue("AppsUseLightTheme");
            // AppsUseLightTheme 0 means dark. A missing key or a non-int value counts as light.
            return value is int i && i == 0;
        }
        catch { return false; }
    }

    /// <summary>Point-in-time snapshot of the High Contrast flag. Do NOT cache this —
    /// it goes stale the instant the user toggles a theme. Pass through
    /// <see cref="IsHighContrastLive"/> when the value must reflect the live state.</summary>
    public static bool IsHighContrast => SystemParameters.HighContrast;

    /// <summary>Reads the current High Contrast state DIRECTLY from the OS via
    /// SystemParametersInfo, bypassing any WPF cache. Use this instead of the
    /// instance property whenever you need the live state.</summary>
    public static bool IsHighContrastLive()
    {
        try
        {
            // cbSize must be set before the call, or the OS rejects the request.
            var hci = new HIGHCONTRAST_INFO { cbSize = (uint)Marshal.SizeOf(typeof(HIGHCONTRAST_INFO)) };
            if (SystemParametersInfoHC(SPI_GETHIGHCONTRAST_VALUE, hci.cbSize, ref hci, 0))
            {
                return (hci.dwFlags & HCF_HIGHCONTRASTON_VALUE) != 0;
            }
        }
        catch { }
        // If the native call fails or throws, this falls back to the WPF value, which may be
        // stale.
        return SystemParameters.HighContrast;
    }

    public static AppTheme ResolveEffectiveTheme(AppTheme theme = AppTheme.System)
    {
        if (theme == AppTheme.System)
        {
            // In high contrast the choice comes from background luminance. For example, white
            // (255,255,255) gives 1.0, which is Light, and black gives 0, which is Dark.
            if (SystemParameters.HighContrast)
            {
                var c = SystemColors.WindowColor;
                double lum = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
                return lum < 0.5 ? AppTheme.Dark : AppTheme.Light;
            }

            return IsOsDarkMode() ? AppTheme.Dark : AppTheme.Light;
        }
        return theme;
    }

    /// <summary>
    /// Reads the live Windows system accent color and writes it into a FrameworkElement's
    /// resource dictionary.
    /// </summary>
    public static void ApplySystemAccentColor(FrameworkElement target)
    {
        if (target is null) return;
        ApplyAccentToResources(target.Resources, CurrentTheme);
    }

    /// <summary>
    /// Application-level version — writes the system accent into Application.Resources
    /// so every Window in the process inherits it.
    /// </summary>
    public static void ApplySystemAccentColor(Application app)
    {
        if (app is null) return;
        ApplyAccentToResources(app.Resources, CurrentTheme);
    }

    /// <summary>
    /// Reads the Windows system accent color from the registry and directly writes
    /// accent brush overrides into the target ResourceDictionary. This is used both
    /// at Application-level and for secondary Window/Dialog themes.
    /// </summary>
    private static void ApplyAccentToResources(ResourceDictionary resources, AppTheme theme)
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\DWM");
            var raw = key?.GetValue("AccentColor");
            // With no accent value the existing overrides stay as they are. They are neither
            // cleared nor reset.
            if (raw is not int value)
            {
                return;
            }

            // ABGR format: ff cc ff 00 → A=ff, B=cc, G=ff, R=00
            byte a = (byte)((value >> 24) & 0xFF);
            // The registry DWORD is read as ABGR, so red is the low byte. For example, 0xFF0078D4
            // gives R=0xD4, G=0x78, B=0x00.
            byte b = (byte)((value >> 16) & 0xFF);
            byte g = (byte)((value >> 8) & 0xFF);
            byte r = (byte)(value & 0xFF);

            // Treat alpha=0 as fully opaque (some editions store 0x00 alpha)
            if (a == 0) a = 0xFF;

            var accent = Color.FromArgb(a, r, g, b);

            // High contrast here is read through SystemParameters, not the live OS value.
            bool isDark = ResolveEffectiveTheme(theme) == AppTheme.Dark;

            // On dark backgrounds the accent is lightened 30% toward white. For example, R=0
            // becomes 76 (0 + 255 * 0.3).
            var displayAccent = isDark ? Lighten(accent, 0.3) : accent;
            var accentBrush = new SolidColorBrush(displayAccent);
            accentBrush.Freeze();

            var displayHover = isDark ? Lighten(accent, 0.45) : Lighten(accent, 0.15);
            var hoverBrush = new SolidColorBrush(displayHover);
            hoverBrush.Freeze();

            // In dark mode pressed is lighter than the base accent (15% against 30%). In light
            // mode it is 20% darker.
            var displayPressed = isDark ? Lighten(accent, 0.15) : Darken(accent, 0.2);
            var pressedBrush = new SolidColorBrush(displayPressed);
            pressedBrush.Freeze();

            // Directly override the brush values in the target dictionary.
            resources["Brand.Accent"] = accentBrush;
            resources["Brand.Accent.Hover"] = hoverBrush;
            resources["Brand.Accent.Pressed"] = pressedBrush;
            resources["Brand.Accent.Color"] = displayAccent;

            // Also update the derived text-link brush.
            var linkAccent = Lighten(displayAccent, 0.4);
            var linkBrush = new SolidColorBrush(linkAccent);
            linkBrush.Freeze();
            resources["Brand.Text.Link"] = linkBrush;

            // Override Windows canonical SystemAccent tokens with the live system accent color.
            resources["SystemAccentColor"] = displayAccent;
            // The Light and Dark steps are 15, 30 and 45% toward white or black, measured from
            // displayAccent.
            resources["SystemAccentColorLight1"] = Lighten(displayAccent, 0.15);
            resources["SystemAccentColorLight2"] = Lighten(displayAccent, 0.30);
            resources["SystemAccentColorLight3"] = Lighten(displayAccent, 0.45);
            resources["SystemAccentColorDark1"] = Darken(displayAccent, 0.15);
            resources["SystemAccentColorDark2"] = Darken(displayAccent, 0.30);
            resources["SystemAccentColorDark3"] = Darken(displayAccent, 0.45);
        }
        catch { }
    }

    // ── private theme-swap helpers ────────────────────────────────────────

    private static void EnsureTheme(Application app)
    {
        if (!ContainsDictionary(app.Resources, ThemeUri))
        {
            app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = ThemeUri });
        }
    }

    /// <summary>
    /// Set the ThemeMode on the Application. In High Contrast uses System
    /// so Windows manages the system HC theme.
    /// </summary>
    private static void SetThemeMode(Application app, AppTheme theme)
    {
        if (IsHighContrastLive())
        {
            app.ThemeMode = ThemeMode.System;
        }
        else
        {
            app.ThemeMode = theme switch
            {
                AppTheme.Light => ThemeMode.Light,
                AppTheme.Dark => ThemeMode.Dark,
                _ => ThemeMode.System,
            };
        }
    }

    /// <summary>
    /// This overload reads the possibly stale SystemParameters flag. Refresh and the three-argument
    /// ApplyToElement pass a value of their own.
    /// </summary>
    private static void SwapBrandDictionary(ResourceDictionary resources, AppTheme theme)
        => SwapBrandDictionary(resources, theme, SystemParameters.HighContrast);

    // HC's resources always win for consumers; a stale accent override here would
    // silently shadow them if HC is ever toggled off without rebuilding resources.
    private static void RemoveAccentOverrides(ResourceDictionary resources)
    {
        foreach (var key in AccentOverrideKeys)
        {
            if (resources.Contains(key)) resources.Remove(key);
        }
    }

    /// <summary>
    /// Removal runs before adding, so at most one brand or HC dictionary stays merged at this
    /// level.
    /// </summary>
    private static void SwapBrandDictionary(ResourceDictionary resources, AppTheme theme, bool isHighContrast)
    {
        // Remove ALL existing brand dictionaries (File, Programmatic, or Application-inherited).
        RemoveBrandDictionaries(resources.MergedDictionaries);

        // In HC the accent overrides would shadow the HC brushes, so drop them.
        if (isHighContrast)
        {
            RemoveAccentOverrides(resources);
        }

        if (isHighContrast)
        {
            resources.MergedDictionaries.Add(BuildHighContrastDictionary());
        }
        else
        {
            // System is resolved at call time, so an OS light/dark switch needs another call to
            // take effect.
            bool isDark = theme == AppTheme.Dark
                       || (theme == AppTheme.System && IsOsDarkMode());

            var brandUri = isDark ? BrandDarkUri : BrandLightUri;
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = brandUri });
        }
    }

    /// <summary>
    /// Removes brand-specific dictionaries. Catches both file-sourced and
    /// programmatic HC dictionaries that we may have added directly.
    /// </summary>
    private static int RemoveBrandDictionaries(System.Collections.ObjectModel.Collection<ResourceDictionary> dicts)
    {
        int removed = 0;
        // Iterates backwards so RemoveAt does not shift items that have not been visited yet, and
        // recurses into nested merges.
        for (int i = dicts.Count - 1; i >= 0; i--)
        {
            var dict = dicts[i];
            var source = dict.Source;

            if (source is not null && IsBrandDictionary(source))
            {
                dicts.RemoveAt(i);
                removed++;
                continue;
            }

            // A sourceless dictionary only counts as brand when it carries the HC marker, so other
            // inline dictionaries are kept.
            if (source is null && dict.Contains(HighContrastMarkerKey))
            {
                dicts.RemoveAt(i);
                removed++;
                continue;
            }

            removed += RemoveBrandDictionaries(dict.MergedDictionaries);
        }
        return removed;
    }

    internal static bool IsBrandDictionary(Uri source)
    {
        // A substring match, so any Source whose text contains these names is treated as brand,
        // whichever assembly it comes from.
        return source.OriginalString.Contains("Brand.Light")
            || source.OriginalString.Contains("Brand.Dark")
            || source.OriginalString.Contains("Brand.HighContrast");
    }

    internal static bool ContainsDictionary(ResourceDictionary root, Uri uri)
    {
        // Uri equality compares the URIs, not object identity.
        if (root.Source == uri) return true;
        return root.MergedDictionaries.Any(d => ContainsDictionary(d, uri));
    }

    internal static Color Lighten(Color c, double amount)
        => Color.FromArgb(
            c.A,
            (byte)Math.Min(255, c.R + (255 - c.R) * amount),
            (byte)Math.Min(255, c.G + (255 - c.G) * amount),
            (byte)Math.Min(255, c.B + (255 - c.B) * amount));

    internal static Color Darken(Color c, double amount)
        => Color.FromArgb(
            c.A,
            (byte)(c.R * (1 - amount)),
            (byte)(c.G * (1 - amount)),
            (byte)(c.B * (1 - amount)));

    // ── High Contrast dictionary ──────────────────────────────────────────

    /// <summary>
    /// Full HC color overrides mapped to current SystemColors.
    /// Every resource consumer never needs to know it's in HC.
    /// Also overrides semantic colors (error, warning, success) for readability.
    /// </summary>
    internal static ResourceDictionary BuildHighContrastDictionary()
    {
        // A linear mix from one colour to the other that always returns opaque. For example, bg 0
        // and fg 255 at 0.15 give 38.
        Color Blend(Color from, Color to, double amount) => Color.FromArgb(
            255,
            (byte)(from.R + (to.R - from.R) * amount),
            (byte)(from.G + (to.G - from.G) * amount),
            (byte)(from.B + (to.B - from.B) * amount));

        var dict = new ResourceDictionary();

        void Add(string key, Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            dict[key] = brush;
        }

        // Fingerprint marker: on refresh the stored fingerprint is compared against
        // the live system colors to decide whether the dictionary must be rebuilt.
        dict[HighContrastMarkerKey] = ComputeHighContrastFingerprint();

        // System colors
        var bg = SystemColors.WindowColor;
        var fg = SystemColors.WindowTextColor;
        var accent = SystemColors.HighlightColor;
        var accentText = SystemColors.HighlightTextColor;
        var border = SystemColors.ControlDarkColor;
        var disabled = SystemColors.GrayTextColor;
        var hot = SystemColors.HotTrackColor;

        // Uses the same luminance weights and 0.5 cutoff as ResolveEffectiveTheme, so both pick
        // the same side.
        double bgLum = (0.299 * bg.R + 0.587 * bg.G + 0.114 * bg.B) / 255.0;
        bool isBgDark = bgLum < 0.5;

        // Surfaces — forced to system background
        Add("Brand.Surface.Canvas", bg);
        Add("Brand.Surface.Sidebar", bg);
        Add("Brand.Surface.Panel", bg);
        Add("Brand.Surface.Elevated", bg);
        // Hover, pressed and selected all use Highlight, so states differ only by the system
        // highlight and not by shade.
        Add("Brand.Surface.Hover", accent);
        Add("Brand.Surface.Pressed", accent);
        Add("Brand.Surface.Selected", accent);

        // Text
        Add("Brand.Text.Primary", fg);
        Add("Brand.Text.Secondary", disabled);
        Add("Brand.Text.Link", hot);
        Add("Brand.Text.OnInteraction", accentText);
        Add("Brand.Icon.OnInteraction", accentText);

        // Borders & dividers
        Add("Brand.Divider", border);

        // Charts
        Add("Brand.Chart.Background", bg);
        Add("Brand.Chart.Border", border);
        Add("Brand.Chart.Grid", border);

        // Background effects — HC = no glow/blur
        Add("Brand.Background.Glow", Colors.Transparent);
        Add("Brand.Overlay.Dimming", Color.FromArgb(128, 0, 0, 0));

        // Accents
        Add("Brand.Accent", accent);
        Add("Brand.Accent.Hover", accent);
        Add("Brand.Accent.Pressed", accent);
        // Stored as a Color, not a brush, to match the Color-typed key the accent path writes.
        dict["Brand.Accent.Color"] = accent;
        Add("Brand.Accent.Foreground", accentText);

        // Semantic status colors — chosen per background brightness so each color
        // is theme-appropriate rather than collapsing onto the system highlight everywhere.
        var errorColor = isBgDark
            ? Color.FromRgb(255, 153, 164)
            : Color.FromRgb(196, 43, 28);
        var warningColor = isBgDark
            ? Color.FromRgb(252, 225, 0)
            : Color.FromRgb(157, 93, 0);
        var successColor = isBgDark
            ? Color.FromRgb(108, 203, 95)
            : Color.FromRgb(14, 112, 14);
        Add("Brand.Status.Warning", warningColor);
        Add("Brand.Status.Error", errorColor);
        Add("Brand.Status.Error.Pressed", errorColor);
        Add("Brand.Status.Success", successColor);
        Add("Brand.MetricValue.Good", successColor);
        Add("Brand.MetricValue.Degraded", warningColor);
        Add("Brand.MetricValue.Failed", errorColor);
        Add("Brand.Status.Success.Background", bg);
        Add("Brand.Status.Success.Border", accent);
        Add("Brand.Status.Success.Foreground", fg);
        Add("Brand.Status.Error.Background", bg);
        Add("Brand.Status.Error.Border", accent);
        Add("Brand.Status.Error.Foreground", fg);

        // Interactive
        Add("Brand.Danger", accent);
        Add("Brand.Danger.Pressed", accent);
        Add("Brand.Danger.Foreground", accentText);

        // Star — uses highlight when active (avoid gold colors in HC)
        Add("Brand.Star.Active", accent);
        Add("Brand.Star.Inactive", fg);

        // GenAI — HotTrack only, never gold
        Add("Brand.GenAI", hot);

        // Health
        Add("Brand.Health.Icon.Good", successColor);
        Add("Brand.Health.Icon.Degraded", warningColor);
        Add("Brand.Health.Icon.Failed", errorColor);
        // These keys hold Colors, not brushes, as do the skeleton keys below.
        dict["Brand.Health.Background.Good"] = Colors.Transparent;
        dict["Brand.Health.Background.Degraded"] = Colors.Transparent;
        dict["Brand.Health.Background.Failed"] = Colors.Transparent;

        // Notifications — same palette as top-level status, so each notification
        // level reads the way the user would expect as error/warning/success.
        Add("Brand.Notification.Warning", warningColor);
        Add("Brand.Notification.Error", errorColor);
        Add("Brand.Notification.Success", successColor);
        Add("Brand.Notification.InProgress", accent);

        // Skeleton
        dict["Brand.Skeleton.Base"] = Blend(bg, fg, 0.15);
        dict["Brand.Skeleton.Highlight"] = Blend(bg, fg, 0.30);

        // Shape — square corners under HC, regardless of design token values.
        dict["Brand.CornerRadius.Small"] = new CornerRadius(2);
        dict["Brand.CornerRadius.Medium"] = new CornerRadius(2);
        dict["Brand.CornerRadius.Large"] = new CornerRadius(4);
        // A very large radius fully rounds any realistic control size into a pill or circle.
        dict["Brand.CornerRadius.Circular"] = new CornerRadius(10000);

        // Toolbar
        Add("Brand.Toolbar.Background", bg);
        Add("Brand.Toolbar.Border", border);
        Add("Brand.Toolbar.Foreground", fg);
        Add("Brand.Toolbar.Hover", accent);
        Add("Brand.Toolbar.Separator", border);
        // A zero shadow replaces the key instead of removing it, so lookups still resolve to an
        // Effect.
        var highContrastShadow = new System.Windows.Media.Effects.DropShadowEffect
        {
            Opacity = 0, ShadowDepth = 0, BlurRadius = 0,
        };
        highContrastShadow.Freeze();
        dict["Brand.Toolbar.Shadow"] = highContrastShadow;

        // Product identity — untouchable, same regardless of theme
        dict["Brand.ProductIcon"] = "icon-dcv";
        dict["Brand.ProductName"] = "Amazon DCV";

        return dict;
    }

    // Fingerprint over the selected System* colors only.
    // If a future token derives from a non-System* color or a metric, include it here.
    public static string ComputeHighContrastFingerprint()
    {
        return string.Join("|",
            SystemColors.WindowColor.ToString(),
            SystemColors.WindowTextColor.ToString(),
            SystemColors.HighlightColor.ToString(),
            SystemColors.HighlightTextColor.ToString(),
            SystemColors.ControlDarkColor.ToString(),
            SystemColors.GrayTextColor.ToString(),
            SystemColors.HotTrackColor.ToString());
    }
}
