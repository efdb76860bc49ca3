/*
 * Exposes texts named for a help title and a contact-support prefix and link, and opens the
 * support hyperlink's target in the system's default handler when navigation is requested. Only
 * absolute http and https addresses are launched; every request is marked handled whether or not
 * anything was opened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorSuggestionsControl : UserControl
    {
        public static readonly DependencyProperty HelpTitleProperty =
            DependencyProperty.Register(nameof(HelpTitle), typeof(string), typeof(AdvisorSuggestionsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ContactSupportPrefixProperty =
            DependencyProperty.Register(nameof(ContactSupportPrefix), typeof(string), typeof(AdvisorSuggestionsControl),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ContactSupportLinkTextProperty =
            DependencyProperty.Register(nameof(ContactSupportLinkText), typeof(string), typeof(AdvisorSuggestionsControl),
                new PropertyMetadata(string.Empty));

        public string HelpTitle
        {
            get => (string)GetValue(HelpTitleProperty);
            set => SetValue(HelpTitleProperty, value);
        }

        public string ContactSupportPrefix
        {
            get => (string)GetValue(ContactSupportPrefixProperty);
            set => SetValue(ContactSupportPrefixProperty, value);
        }

        public string ContactSupportLinkText
        {
            get => (string)GetValue(ContactSupportLinkTextProperty);
            set => SetValue(ContactSupportLinkTextProperty, value);
        }

        public AdvisorSuggestionsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the hyperlink's navigation request itself instead of letting WPF navigate.
        /// </summary>
        private void ContactSupportHyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                if (e.Uri != null && e.Uri.IsAbsoluteUri)
                {
                    var scheme = e.Uri.Scheme;
                    // Uri stores the scheme in lower case, so an HTTPS link matches too; mailto,
                    // file and other schemes fall through and open nothing.
                    if (scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps)
                    {
                        // UseShellExecute must be true for a URL to open through the shell in the
                        // default browser, since on .NET Core it defaults to false.
                        var psi = new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
                        Process.Start(psi);
                    }
                }
            }
            catch { }
            // Set even after a failure, which the empty catch absorbs, so no later handler acts on
            // the request.
            e.Handled = true;
        }
    }
}
