/*
 * Builds and runs the JavaScript that a WebView2 sign-in host injects into its authentication
 * pages. The scripts fill or lock credential fields, focus the first empty input, hide a not-you
 * link, route the forgot-password link to the host, block the context menu, dump input fields, and
 * restyle the page with theme CSS and a replacement error banner. The Build* methods only return
 * script text, formatting templates with escaped values where needed, and leave running it to the
 * caller. The async methods call ExecuteScriptAsync themselves and swallow failures, so a page
 * that is not ready does not break sign-in. Page scripts answer through chrome.webview.postMessage
 * with a JSON envelope whose action is LAUNCH_URL or INJECT_DIAG; an INJECT_DIAG envelope carries
 * a second JSON string holding id, stage and extra. Several scripts keep retrying for about ten
 * seconds with MutationObservers and polling, because the forms render late and may sit in
 * same-origin frames.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

using System.Globalization;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using Microsoft.Web.WebView2.Core;

/// <summary>
/// Provides JavaScript injection scripts for WebView2 authentication pages.
/// Injects username, MFA code, and Forgot Password link handling.
/// </summary>
internal static class WebViewScriptInjector
{
    // Sentinel actions a login page's chrome.webview.postMessage can send back to the host.
    // They MUST stay equal to the string literals baked into the injector JS below — the page's
    // <script> and C# are two separate worlds, so a rename on one side would silently break the other.
    internal const string LaunchUrlAction = "LAUNCH_URL";
    /// <summary>
    /// The page scripts put these values in the action field of their postMessage envelope. Most of
    /// the JavaScript spells them as bare literals: 'LAUNCH_URL' in the forgot-password template,
    /// and 'INJECT_DIAG' in the injection, auto-focus and dump scripts. Only the two theme builders
    /// interpolate InjectDiagAction, for their '__error_metadata__' post. Changing a value
    /// therefore means editing each of those literals too.
    /// </summary>
    internal const string InjectDiagAction = "INJECT_DIAG";

    /// <summary>
    /// Script to retrieve the username from the F5 login page.
    /// </summary>
    public const string RetrieveUsernameScript = "{var username_element = document.getElementById('wdc_username'); if (username_element) { username_element.value } else { '' }}";

    /// <summary>
    /// Script to disable the right-click context menu in the WebView.
    /// </summary>
    private const string DisableContextMenuScript = "document.oncontextmenu = function(e) { if (e.srcElement['tagName'] !== 'INPUT') { return false; } };";

    /// <summary>
    /// Template JS that injects a field value and reports the outcome to the host via
    /// chrome.webview.postMessage as an INJECT_DIAG message.
    /// It keeps an observer/poll for the field's full appearance window: Unified Sign-In mounts the
    /// username input after SPA navigation, sometimes late, so a try-once-at-NavigationCompleted injector
    /// would silently miss it.
    /// </summary>
    private const string FieldInjectionTemplate = @"
(function() {{
    var elementId = '{0}';
    var value = '{1}';
    var injected = false;
    var observers = [];

    function postDiag(stage, extra) {{
        try {{
            window.chrome.webview.postMessage(JSON.stringify({{
                action: 'INJECT_DIAG',
                data: JSON.stringify({{ id: elementId, stage: stage, extra: extra || '' }})
            }}));
        }} catch (e) {{ /* host may not be wired */ }}
    }}

    function getReachableDocs() {{
        var docs = [document];
        var frames = document.querySelectorAll('iframe, frame');
        for (var i = 0; i < frames.length; i++) {{
            try {{
                var d = frames[i].contentDocument || (frames[i].contentWindow && frames[i].contentWindow.document);
                if (d) docs.push(d);
            }} catch (e) {{
                // Cross-origin frame — cannot access. Browser blocks this. Skip.
            }}
        }}
        return docs;
    }}

    function tryInject() {{
        if (injected) return true;
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {{
            var el = docs[i].getElementById(elementId);
            if (!el) continue;
            el.value = value;
            try {{
                el.dispatchEvent(new Event('input', {{ bubbles: true }}));
                el.dispatchEvent(new Event('change', {{ bubbles: true }}));
            }} catch (e) {{ /* synthetic events not allowed in some hosts — non-fatal */ }}
            injected = true;
            postDiag('success', 'docIndex=' + i);
            return true;
        }}
        return false;
    }}

    if (tryInject()) return;
    postDiag('not-yet', 'docs=' + getReachableDocs().length);

    // Track docs we've already attached an observer to so the periodic rescan
    // doesn't double-observe. Without this, every 500 ms tick adds another
    // observer per existing doc, leading to N×M redundant callbacks on every
    // DOM mutation before the field appears.
    var observedDocs = [];

    function observeAllDocs() {{
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {{
            if (observedDocs.indexOf(docs[i]) !== -1) continue;
            var target = docs[i].body || docs[i].documentElement;
            if (!target) continue;
            try {{
                var obs = new MutationObserver(function() {{
                    if (tryInject()) {{
                        for (var j = 0; j < observers.length; j++) {{
                            try {{ observers[j].disconnect(); }} catch (e) {{}}
                        }}
                    }}
                }});
                obs.observe(target, {{ childList: true, subtree: true }});
                observers.push(obs);
                observedDocs.push(docs[i]);
            }} catch (e) {{ /* MutationObserver not available — skip */ }}
        }}
    }}
    observeAllDocs();

    // Re-scan iframes periodically too, since new same-origin iframes may load late
    // and our observer set wouldn't include them. observeAllDocs() is now idempotent
    // per-doc thanks to the observedDocs guard, so each rescan only attaches new
    // observers for newly-discovered frames.
    var iframeRescanCount = 0;
    var iframeRescanInterval = setInterval(function() {{
        iframeRescanCount++;
        if (injected || iframeRescanCount > 20) {{ clearInterval(iframeRescanInterval); return; }}
        if (tryInject()) {{ clearInterval(iframeRescanInterval); return; }}
        observeAllDocs();
    }}, 500);

    // Safety net: stop everything after 10 s.
    setTimeout(function() {{
        clearInterval(iframeRescanInterval);
        for (var i = 0; i < observers.length; i++) {{
            try {{ observers[i].disconnect(); }} catch (e) {{}}
        }}
        if (!injected) postDiag('timeout', '');
    }}, 10000);
}})();";

    /// <summary>
    /// Template JS that makes a field permanently readonly: sets attribute, greys it out,
    /// blocks focus/keyboard/paste. Uses MutationObserver to catch late-rendered DOM.
    /// </summary>
    private const string FieldReadonlyTemplate = @"
(function() {{
    var elementId = '{0}';
    var applied = false;

    function applyReadonly(el) {{
        if (applied) return;
        el.setAttribute('readonly', 'readonly');
        el.setAttribute('tabindex', '-1');
        el.style.opacity = '0.7';
        el.style.backgroundColor = '#f0f0f0';
        el.style.cursor = 'not-allowed';
        el.addEventListener('focus', function() {{ el.blur(); }});
        el.addEventListener('keydown', function(e) {{ e.preventDefault(); }});
        el.addEventListener('paste', function(e) {{ e.preventDefault(); }});
        applied = true;
    }}

    function getReachableDocs() {{
        var docs = [document];
        var frames = document.querySelectorAll('iframe, frame');
        for (var i = 0; i < frames.length; i++) {{
            try {{
                var d = frames[i].contentDocument || (frames[i].contentWindow && frames[i].contentWindow.document);
                if (d) docs.push(d);
            }} catch (e) {{}}
        }}
        return docs;
    }}

    function tryApply() {{
        if (applied) return true;
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {{
            var el = docs[i].getElementById(elementId);
            if (!el) continue;
            applyReadonly(el);
            return true;
        }}
        return false;
    }}

    if (tryApply()) return;

    var observedDocs = [];
    var observers = [];

    function observeAllDocs() {{
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {{
            if (observedDocs.indexOf(docs[i]) !== -1) continue;
            var target = docs[i].body || docs[i].documentElement;
            if (!target) continue;
            try {{
                var obs = new MutationObserver(function() {{
                    if (tryApply()) {{
                        for (var j = 0; j < observers.length; j++) {{
                            try {{ observers[j].disconnect(); }} catch (e) {{}}
                        }}
                    }}
                }});
                obs.observe(target, {{ childList: true, subtree: true }});
                observers.push(obs);
                observedDocs.push(docs[i]);
            }} catch (e) {{}}
        }}
    }}
    observeAllDocs();

    var rescanCount = 0;
    var rescanInterval = setInterval(function() {{
        rescanCount++;
        if (applied || rescanCount > 20) {{ clearInterval(rescanInterval); return; }}
        if (tryApply()) {{ clearInterval(rescanInterval); return; }}
        observeAllDocs();
    }}, 500);

    setTimeout(function() {{
        clearInterval(rescanInterval);
        for (var i = 0; i < observers.length; i++) {{
            try {{ observers[i].disconnect(); }} catch (e) {{}}
        }}
    }}, 10000);
}})();";

    /// <summary>
    /// Script template that intercepts the Forgot Password link and opens it in the system browser.
    /// </summary>
    private const string ForgotPasswordInterceptScriptTemplate = @"
        (function() {{
            var targetUrl = '{0}';
            function handler(e) {{
                e.preventDefault();
                e.stopPropagation();
                window.chrome.webview.postMessage(JSON.stringify({{ action: 'LAUNCH_URL', data: targetUrl }}));
                return false;
            }}
            function attachHandler() {{
                // New login page: awsui-button#forgot-password-link with nested <button>
                var newLink = document.getElementById('forgot-password-link');
                if (newLink && !newLink._wsFpAttached) {{
                    newLink.addEventListener('click', handler, true);
                    var innerBtn = newLink.querySelector('button');
                    if (innerBtn) {{
                        innerBtn.addEventListener('click', handler, true);
                    }}
                    newLink._wsFpAttached = true;
                }}
                // Legacy login page: simple element#wdc_forgot_password_link
                var legacyLink = document.getElementById('wdc_forgot_password_link');
                if (legacyLink && !legacyLink._wsFpAttached) {{
                    legacyLink.addEventListener('click', handler, true);
                    legacyLink._wsFpAttached = true;
                }}
            }}
            attachHandler();
            if (!window._wsForgotPwObserver) {{
                window._wsForgotPwObserver = new MutationObserver(function() {{ attachHandler(); }});
                window._wsForgotPwObserver.observe(document.body || document.documentElement, {{ childList: true, subtree: true }});
            }}
        }})();
        ";

    /// <summary>
    /// Element ID for the username input field on the login page.
    /// </summary>
    private const string WarpDriveUsernameFieldId = "wdc_username";

    /// <summary>
    /// Element ID for the MFA / GRID Password input field on the login page.
    /// </summary>
    private const string WarpDriveMfaFieldId = "wdc_mfa";

    /// <summary>
    /// Builds a JavaScript snippet to inject the prefilled username into the login page's username field.
    /// Returns null if username is null (no injection needed).
    /// </summary>
    public static string? BuildUsernameInjectionScript(string? username)
    {
        // Only null skips injection. An empty username still produces a script, which writes ''
        // into wdc_username and fires input and change events, clearing whatever the page had put
        // there.
        if (username == null)
        {
            // The null result tells the caller there is nothing to run for this step.
            return null;
        }

        // The username passes through EscapeJsString inside BuildFieldInjectionScript before it
        // lands in the template's single-quoted value literal, so a quote or backslash cannot end
        // that literal early. For O'Neil the generated script holds 'O\'Neil', which the page
        // reads back as O'Neil.
        return BuildFieldInjectionScript(WarpDriveUsernameFieldId, username);
    }

    /// <summary>
    /// Builds a JavaScript snippet to make the username field readonly (greyed out, blocks focus/keyboard).
    /// </summary>
    public static string BuildUsernameReadonlyScript()
    {
        // This script looks up the same wdc_username id that the injection script fills. Setting
        // value from script still works on a readonly input, so the two can run in either order
        // and leave the prefilled name visible but not editable. The auto-focus script skips
        // readOnly inputs, so once this lands, focus goes to the next empty text, email or
        // password input instead.
        return BuildFieldReadonlyScript(WarpDriveUsernameFieldId);
    }

    /// <summary>
    /// JS that removes/hides the "not you?" link and its surrounding parentheses from the GWT login page.
    /// Uses polling + MutationObserver to handle late-rendered DOM.
    /// </summary>
    private const string NotYouButtonHideScript = @"
(function() {
    var applied = false;

    function getReachableDocs() {
        var docs = [document];
        var frames = document.querySelectorAll('iframe, frame');
        for (var i = 0; i < frames.length; i++) {
            try {
                var d = frames[i].contentDocument || (frames[i].contentWindow && frames[i].contentWindow.document);
                if (d) docs.push(d);
            } catch (e) {}
        }
        return docs;
    }

    function hideNotYou(doc) {
        if (applied) return true;

        // Hide the awsui-button#not-you-link element
        var btn = doc.getElementById('not-you-link');
        if (!btn) return false;

        btn.style.display = 'none';

        // Remove surrounding parentheses text nodes from the parent
        var parent = btn.parentNode;
        if (parent) {
            var childNodes = parent.childNodes;
            for (var i = 0; i < childNodes.length; i++) {
                var node = childNodes[i];
                if (node.nodeType === 3) { // Text node
                    var text = node.textContent;
                    // Remove opening/closing parens (with optional whitespace)
                    node.textContent = text.replace(/\s*\(\s*/g, ' ').replace(/\s*\)\s*/g, ' ');
                }
            }
        }
        applied = true;
        return true;
    }

    function tryApply() {
        if (applied) return true;
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {
            if (hideNotYou(docs[i])) return true;
        }
        return false;
    }

    if (tryApply()) return;

    var observedDocs = [];
    var observers = [];

    function observeAllDocs() {
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {
            if (observedDocs.indexOf(docs[i]) !== -1) continue;
            var target = docs[i].body || docs[i].documentElement;
            if (!target) continue;
            try {
                var obs = new MutationObserver(function() {
                    if (tryApply()) {
                        for (var j = 0; j < observers.length; j++) {
                            try { observers[j].disconnect(); } catch (e) {}
                        }
                    }
                });
                obs.observe(target, { childList: true, subtree: true });
                observers.push(obs);
                observedDocs.push(docs[i]);
            } catch (e) {}
        }
    }
    observeAllDocs();

    var rescanCount = 0;
    var rescanInterval = setInterval(function() {
        rescanCount++;
        if (applied || rescanCount > 20) { clearInterval(rescanInterval); return; }
        if (tryApply()) { clearInterval(rescanInterval); return; }
        observeAllDocs();
    }, 500);

    setTimeout(function() {
        clearInterval(rescanInterval);
        for (var i = 0; i < observers.length; i++) {
            try { observers[i].disconnect(); } catch (e) {}
        }
    }, 10000);
})();";

    /// <summary>
    /// Builds a JavaScript snippet that hides the "not you?" element and removes surrounding parentheses.
    /// </summary>
    public static string BuildNotYouButtonHiddenScript()
    {
        // The script is returned verbatim rather than passed through string.Format, which is why
        // its braces are single; formatting it would throw a FormatException at the first '{'. It
        // hides the first element with id not-you-link found in the top document or a same-origin
        // frame. It then rewrites every text node under that element's parent, so a node ' (' or
        // ') ' collapses to a single space. The applied flag stops later attempts; until then,
        // observers and a 500 ms rescan keep retrying up to the 10 s timeout.
        return NotYouButtonHideScript;
    }

    /// <summary>
    /// Diag element id the auto-focus script reports under. Carries no field value, so echoing it to the
    /// host log is safe. The host reads it from the INJECT_DIAG post to distinguish "focused credential field"
    /// from "skipped" without eating that diag as an injector ACK.
    /// </summary>
    internal const string AutoFocusDiagId = "auth-field-focus";

    /// <summary>
    /// JS that focuses the first empty visible text-type input across reachable docs — username on a
    /// fresh login form, password when the username is prefilled/locked/rendered as plain text. The
    /// user can then tab straight into that field without clicking. Without this the user has to click
    /// into every empty field before typing.
    ///
    /// Hand-back policy (hard): the moment the user interacts — any keydown or pointerdown in a reachable
    /// doc — the script stops permanently and never refocuses. JS focus() is permitted on a freshly
    /// loaded untouched doc (no user gesture needed), but a script must never yank focus back out of a
    /// field the user is typing in.
    ///
    /// The target can move mid-session without a new page navigation, e.g. when the username gets
    /// prefilled by an injection. So [tick] re-evaluates — it focuses a newly-eligible target, and
    /// re-asserts focus when the page itself moves focus away from the field it just focused.
    ///
    /// Diagnostics go through the non-credential AutoFocusDiagId so the host log shows whether the focus
    /// landed, without ever echoing a typed value.
    /// </summary>
    private const string AutoFocusScript = @"
(function() {
    var DIAG_ID = 'auth-field-focus';
    var userEngaged = false;
    var lastFocused = null;
    var focusedAny = false;

    function postDiag(stage, extra) {
        try {
            window.chrome.webview.postMessage(JSON.stringify({
                action: 'INJECT_DIAG',
                data: JSON.stringify({ id: DIAG_ID, stage: stage, extra: extra || '' })
            }));
        } catch (e) { /* host may not be wired */ }
    }

    function getReachableDocs() {
        var docs = [document];
        var frames = document.querySelectorAll('iframe, frame');
        for (var i = 0; i < frames.length; i++) {
            try {
                var d = frames[i].contentDocument || (frames[i].contentWindow && frames[i].contentWindow.document);
                if (d) docs.push(d);
            } catch (e) { /* cross-origin frame — skip */ }
        }
        return docs;
    }

    function isVisible(el) {
        var r = el.getBoundingClientRect();
        return r.width > 0 && r.height > 0;
    }

    // Back off permanently the moment the user types or clicks anywhere —
    // never fight real input. Synthetic events from our own injection scripts
    // dispatch 'input'/'change', not 'keydown'/'pointerdown', so they don't trip this.
    function markEngaged() { userEngaged = true; }
    var engagedDocs = [];
    function watchEngagement() {
        var docs = getReachableDocs();
        for (var i = 0; i < docs.length; i++) {
            if (engagedDocs.indexOf(docs[i]) !== -1) continue;
            try {
                docs[i].addEventListener('keydown', markEngaged, true);
                docs[i].addEventListener('pointerdown', markEngaged, true);
                engagedDocs.push(docs[i]);
            } catch (e) {}
        }
    }

    // First empty, visible, editable text-like input across reachable docs —
    // the field the user must type next. Username on a fresh form; password
    // when the username is prefilled, locked, or rendered as plain text.
    function findFocusTarget() {
        var docs = getReachableDocs();
        for (var d = 0; d < docs.length; d++) {
            var inputs = docs[d].querySelectorAll('input');
            for (var i = 0; i < inputs.length; i++) {
                var el = inputs[i];
                var type = (el.getAttribute('type') || 'text').toLowerCase();
                if (type !== 'text' && type !== 'email' && type !== 'password') continue;
                if (!isVisible(el) || el.disabled || el.readOnly) continue;
                if (el.value) continue; // already filled — keep scanning
                return el;
            }
        }
        return null;
    }

    function tick() {
        if (userEngaged) return;
        watchEngagement();
        var el = findFocusTarget();
        if (!el) return;
        var doc = el.ownerDocument || document;
        if (el !== lastFocused) {
            // New target: either the form just rendered, or a field before this
            // one got filled (e.g. our username injection landed) and the next
            // empty field is now the one to focus.
            try { el.focus(); } catch (e) { return; }
            lastFocused = el;
            focusedAny = true;
            postDiag('success', 'id=' + (el.id || '(no id)') + ' type=' + (el.getAttribute('type') || 'text'));
        } else if (doc.activeElement !== el) {
            // Same target but the page's own bootstrap moved focus — re-assert.
            try { el.focus(); } catch (e) {}
        }
    }

    tick();
    if (!focusedAny) postDiag('not-yet', 'docs=' + getReachableDocs().length);

    // Poll for up to 10 s. Covers late-rendering pages and value changes from
    // our own injections (neither reliably observable via MutationObserver).
    var ticks = 0;
    var interval = setInterval(function() {
        ticks++;
        if (userEngaged || ticks > 40) {
            clearInterval(interval);
            if (!focusedAny) {
                postDiag(userEngaged ? 'skipped' : 'timeout',
                         userEngaged ? 'user-engaged' : 'no-eligible-target');
            }
            return;
        }
        tick();
    }, 250);
})();";

    /// <summary>
    /// Optional diag script: dumps every reachable input's id/name/type so we can compare
    /// what's present on the unified vs classic login pages and pin down which element
    /// id is missing where. Off by default — call at the call-site when troubleshooting.
    /// </summary>
    private const string InputFieldDumpScript = @"
(function() {
    function getReachableDocs() {
        var docs = [{ doc: document, label: 'top' }];
        var frames = document.querySelectorAll('iframe, frame');
        for (var i = 0; i < frames.length; i++) {
            try {
                var d = frames[i].contentDocument || (frames[i].contentWindow && frames[i].contentWindow.document);
                if (d) docs.push({ doc: d, label: 'frame[' + i + ']' });
            } catch (e) {
                docs.push({ doc: null, label: 'frame[' + i + ']:cross-origin' });
            }
        }
        return docs;
    }
    var snapshot = [];
    var docs = getReachableDocs();
    for (var i = 0; i < docs.length; i++) {
        if (!docs[i].doc) { snapshot.push({ frame: docs[i].label, blocked: true }); continue; }
        var inputs = docs[i].doc.querySelectorAll('input');
        var ids = [];
        for (var j = 0; j < inputs.length; j++) {
            ids.push({ id: inputs[j].id || '', name: inputs[j].name || '', type: inputs[j].type || '' });
        }
        snapshot.push({ frame: docs[i].label, inputs: ids });
    }
    try {
        window.chrome.webview.postMessage(JSON.stringify({
            action: 'INJECT_DIAG',
            data: JSON.stringify({ id: '__dump__', stage: 'snapshot', extra: JSON.stringify(snapshot) })
        }));
    } catch (e) { /* host not wired */ }
})();";

    /// <summary>
    /// Logs a snapshot of every input field on the page (id/name/type per element, per frame)
    /// to the host log via INJECT_DIAG. Useful when verifying that a new or changed auth page
    /// surfaces the fields the client relies on.
    /// </summary>
    public static async Task DumpInputFieldsAsync(CoreWebView2 webView, int delayMs = 2500)
    {
        // The try covers the delay as well as the script call, so any exception is swallowed and
        // the dump simply does not happen. This includes the ArgumentOutOfRangeException that
        // Task.Delay throws for a negative delayMs other than -1.
        try
        {
            // Brief wait so a late-rendering Unified Sign-In form is captured, not the empty pre-mount DOM.
            await Task.Delay(delayMs).ConfigureAwait(true);
            // ConfigureAwait(true) on the delay returns execution to the calling context, so this
            // call runs on the thread that owns the CoreWebView2, as WebView2 requires. The script
            // posts one INJECT_DIAG with id '__dump__' and stage 'snapshot'. Its extra is a JSON
            // array with one entry per document, labelled 'top' or 'frame[i]', listing the id,
            // name and type of each input. Cross-origin frames appear as 'frame[i]:cross-origin'
            // with blocked true. Input values are never read.
            await webView.ExecuteScriptAsync(InputFieldDumpScript).ConfigureAwait(true);
        }
        catch (Exception)
        {
            // Diagnostic only.
        }
    }

    /// <summary>
    /// Builds a JavaScript snippet to focus the first empty username/password input after
    /// the login form renders, so the user can tab/type without clicking the field first.
    /// </summary>
    public static string BuildAutoFocusScript()
    {
        // Returned verbatim, so the single braces are literal JavaScript. The script's
        // 'auth-field-focus' literal must equal AutoFocusDiagId. findFocusTarget treats a missing
        // type as text and accepts only text, email and password inputs that are visible, enabled,
        // not readOnly and empty; with a username already filled, the password input is picked.
        // Polling runs every 250 ms and clears once ticks exceeds 40, on the 41st tick at about
        // 10.25 s. At that point it posts 'timeout' or 'skipped', but only if nothing was ever
        // focused. Any keydown or pointerdown in a hooked document ends all refocusing.
        return AutoFocusScript;
    }

    /// <summary>
    /// Builds a JavaScript snippet to inject an MFA code into the login page's MFA field.
    /// Returns null when no code is available so the caller can skip injection cleanly.
    /// </summary>
    public static string? BuildMfaCodeInjectionScript(string? mfaCode)
    {
        // Unlike the username check, IsNullOrEmpty also treats '' as nothing to inject, so an
        // empty code produces no script and leaves wdc_mfa untouched.
        if (string.IsNullOrEmpty(mfaCode))
        {
            // Null means the caller skips MFA injection altogether.
            return null;
        }

        // The code is escaped and formatted into FieldInjectionTemplate exactly like the username;
        // only the element id differs. The diagnostic posts therefore carry id 'wdc_mfa' and never
        // the code itself.
        return BuildFieldInjectionScript(WarpDriveMfaFieldId, mfaCode);
    }

    /// <summary>
    /// Both arguments are escaped before string.Format puts the id at {0} and the value at {1}; the
    /// template's doubled braces come out single, giving an immediately invoked function. That
    /// function sets the value on the first reachable document holding the id and fires bubbling
    /// input and change events so page frameworks register it. It then posts 'success' with
    /// docIndex, where 0 is the top document. If the first try misses it posts 'not-yet', and if 10
    /// s pass without a match it posts 'timeout'.
    /// </summary>
    private static string BuildFieldInjectionScript(string elementId, string value)
    {
        // Escaping the id keeps the template's '{0}' literal well formed for whatever id string is
        // passed in, not only the two wdc_ constants used today.
        var escapedId = EscapeJsString(elementId);
        // A value of a\b'c becomes a\\b\'c here, which JavaScript reads back as a\b'c inside the
        // '{1}' literal.
        var escapedValue = EscapeJsString(value);
        // InvariantCulture only fixes the formatting rules, since both arguments are already
        // strings. After a first miss the script attaches one MutationObserver per reachable
        // document, tracked in observedDocs so none is attached twice. It also rescans every 500
        // ms to catch frames that load later, and whichever path injects first disconnects every
        // observer. The rescan would stop itself on its 21st tick at 10.5 s, but the 10 s timeout
        // clears it and disconnects everything first.
        return string.Format(CultureInfo.InvariantCulture, FieldInjectionTemplate, escapedId, escapedValue);
    }

    /// <summary>
    /// Only the element id varies; the readonly template has no value slot.
    /// </summary>
    private static string BuildFieldReadonlyScript(string elementId)
    {
        // Escaped the same way as in BuildFieldInjectionScript, so a quote in the id cannot break
        // the '{0}' literal.
        var escapedId = EscapeJsString(elementId);
        // The formatted script finds the element in the top document or a same-origin frame. It
        // applies readonly and tabindex -1, greys the field out, and adds listeners that blur on
        // focus and cancel keydown and paste. The applied flag limits this to once per script run;
        // running the script a second time adds another set of listeners to the same element. It
        // posts no diagnostics, so a field that never appears shows only as no change once the 10
        // s timeout passes.
        return string.Format(CultureInfo.InvariantCulture, FieldReadonlyTemplate, escapedId);
    }

    /// <summary>
    /// Escapes a string for safe embedding in single-quoted JavaScript string literals.
    /// </summary>
    private static string? EscapeJsString(string? value)
    {
        // Null or empty is returned unchanged. string.Format turns a null argument into an empty
        // string, so the JavaScript literal would then read ''.
        if (string.IsNullOrEmpty(value))
        {
            // Nothing to escape in an empty or null value.
            return value;
        }

        // Backslashes are doubled first; doing this later would double the backslashes that the
        // other replacements add, turning ' into \\' and ending the literal early. Double quotes
        // are escaped as well, although the templates use single-quoted literals. CR and LF become
        // \r and \n because a raw line break inside a JavaScript string literal is a syntax error,
        // and form feed becomes \f.
        return value
            .Replace(@"\", @"\\")
            .Replace(@"""", @"\""")
            .Replace(@"'", @"\'")
            .Replace("\n", @"\n")
            .Replace("\r", @"\r")
            .Replace("\f", @"\f");
    }

    /// <summary>
    /// Injects theme CSS into the WebView2 DOM after page load via ExecuteScriptAsync.
    /// Uses CSS injection (single source of truth) instead of per-element JS styling.
    /// Injects during OnNavigationCompleted for immediate effect.
    /// </summary>
    public static async Task InjectThemeCssAsync(CoreWebView2 webView, bool isDarkMode)
    {
        // Script building and execution both sit inside the try, and the catch takes every
        // exception, so the returned task completes whether or not the CSS reached the page.
        try
        {
            // Besides the stylesheet, the built script handles error metadata. While a native
            // error is present it searches the body text for 'Request ID:' followed by hex digits
            // and hyphens, and for the rest of a 'Time:' line. For example, 'Request ID:
            // ab12-cd34' yields ab12-cd34. It posts these once as an '__error_metadata__'
            // INJECT_DIAG and hides the elements that show them. The once-flag
            // window._wsErrorMetadataLogged is reset only by trackErrorLifecycle after the error
            // clears, and that reset runs before capture on each pass.
            var script = BuildThemeCssScript(isDarkMode);
            // Without ConfigureAwait the await resumes on the captured context. The script first
            // removes any style element with id ws-client-theme, so a second run replaces the
            // theme rather than stacking it. This is what lets the delayed calls re-theme a page
            // after a later navigation.
            await webView.ExecuteScriptAsync(script);
        }
        catch (Exception)
        {
            // Injection failed (page may not be loaded yet) — non-fatal
        }
    }

    /// <summary>
    /// Injects theme CSS from a CSS file using the WebViewStyleLoader.
    /// Falls back to embedded CSS if file is missing or unreadable.
    /// </summary>
    public static async Task InjectThemeCssFromFileAsync(CoreWebView2 webView, bool isDarkMode, WebViewStyleLoader styleLoader, ILogger? logger = null, IMetricsSink? metricsSink = null)
    {
        // Three outcomes are possible: the loader reports failure, the file CSS is injected, or
        // something throws. The first and the last both end by injecting the embedded stylesheet
        // and recording source 'Embedded' with WasFallback 1.
        try
        {
            // WasFallback and Source come from the loader itself, so a successful load can still
            // report a fallback inside the loader, and it is recorded that way below.
            var result = await styleLoader.LoadCssWithSourceAsync(isDarkMode);
            // A failed result is handled without an exception, which keeps this path apart from
            // the catch below even though both end in the same fallback.
            if (!result.IsSuccess)
            {
                // ErrorMessage goes into the log as-is; RecordCssLoadMetric also truncates it into
                // the Reason dimension.
                logger?.Warning($"[WebViewScriptInjector] CSS file load failed ({result.ErrorMessage}), falling back to embedded CSS");
                // Recorded before the fallback injection, so the metric is sent even if the
                // embedded CSS then fails to land.
                RecordCssLoadMetric(metricsSink, "Embedded", true, result.ErrorMessage);
                // InjectThemeCssAsync catches its own failures, so this fallback does not throw
                // into the caller.
                await InjectThemeCssAsync(webView, isDarkMode);
                // Returning here skips the file path below, so only the embedded script runs on
                // this branch.
                return;
            }

            // The file CSS is escaped and wrapped in a script that also rebuilds the background
            // clearing, the error banner, metadata capture and the username label rewrite. Those
            // parts are JavaScript and cannot come from the CSS file.
            var script = BuildThemeCssScriptFromExternalCss(result.Css, isDarkMode);
            // If this throws, for example because the page navigated away, control jumps to the
            // catch, which injects the embedded CSS instead. Both scripts use style id
            // ws-client-theme, so whichever runs last wins.
            await webView.ExecuteScriptAsync(script);
            // The enum's name, not its number, becomes both the log text and the Source dimension.
            var sourceName = result.Source.ToString();
            // The figure printed here is result.Css.Length, the character count of the loaded
            // string.
            logger?.Info($"[WebViewScriptInjector] Injected CSS from {sourceName} ({(isDarkMode ? "dark" : "light")} mode, {result.Css.Length} bytes)");
            // The label follows result.WasFallback, so a loader-level fallback is counted as Error
            // even though file-based CSS was injected.
            RecordCssLoadMetric(metricsSink, sourceName, result.WasFallback, result.ErrorMessage);
        }
        catch (Exception ex)
        {
            // Only the message is logged, not the stack trace.
            logger?.Warning($"[WebViewScriptInjector] Exception injecting CSS from file: {ex.Message}, falling back to embedded");
            // The exception message becomes the Reason dimension, truncated to 100 characters.
            RecordCssLoadMetric(metricsSink, "Embedded", true, ex.Message);
            // The exception is not rethrown; the caller's task completes normally once the
            // embedded CSS attempt finishes.
            await InjectThemeCssAsync(webView, isDarkMode);
        }
    }

    /// <summary>
    /// Records which CSS source the WebView2 auth shell ended up using, so field telemetry can show
    /// whether a colour/style fix actually shipped: whether the styling came from a CSS file
    /// or the embedded fallback.
    /// </summary>
    private static void RecordCssLoadMetric(IMetricsSink? metricsSink, string source, bool wasFallback, string? errorMessage)
    {
        // With no sink the metric is dropped, while the logging in the callers still happens.
        if (metricsSink == null)
        {
            // Nothing to record without a sink.
            return;
        }

        // Three dimensions are always sent: the fixed component name, the source name, and
        // WasFallback as '1' or '0'.
        var dims = new Dictionary<string, string>
        {
            ["ComponentName"] = "WebViewAuth",
            ["Source"] = source,
            ["WasFallback"] = wasFallback ? "1" : "0",
        };
        // Reason is added only for a non-empty message; otherwise the point carries just the three
        // dimensions above.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            // A message longer than 100 characters is cut to its first 100, so a 250-character
            // exception message keeps characters 0 to 99. Shorter messages pass through unchanged.
            dims["Reason"] = errorMessage.Length > 100 ? errorMessage.Substring(0, 100) : errorMessage;
        }

        // Any fallback, whether from the loader or from this class, is labelled Error; only a
        // direct file load counts as Success.
        var label = wasFallback ? "Error" : "Success";
        // One count of 1.0 is recorded per injection attempt under WebViewCssLoad.
        metricsSink.Record("WebViewCssLoad", label, 1.0, dims);
    }

    /// <summary>
    /// Injects CSS from file after a delay — used for post-MFA navigation.
    /// Falls back to embedded CSS if file is missing or unreadable.
    /// </summary>
    public static async Task InjectThemeCssFromFileAfterDelayAsync(CoreWebView2 webView, bool isDarkMode, WebViewStyleLoader styleLoader, int delayMs, ILogger? logger = null, IMetricsSink? metricsSink = null)
    {
        // Captured before the first await, while still on the caller's thread. After the
        // ConfigureAwait(false) below, Current on a pool thread is usually null, so the context
        // has to be saved here.
        var syncContext = System.Threading.SynchronizationContext.Current;
        // All of the delay and the marshalled injection sit inside this try, so nothing reaches
        // the caller.
        try
        {
            // ConfigureAwait(false) lets the wait finish on a pool thread. A delayMs of -1 waits
            // indefinitely, and other negative values throw ArgumentOutOfRangeException, which the
            // outer catch swallows.
            await Task.Delay(delayMs).ConfigureAwait(false);
            // A null context means the caller had no UI context, so the injection runs directly on
            // whatever thread the delay resumed on.
            if (syncContext != null)
            {
                // RunContinuationsAsynchronously keeps SetResult from running this method's
                // awaiting continuation inline on the UI thread inside the posted callback.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Post queues the callback onto the captured context, usually the UI thread that
                // owns the CoreWebView2. Because the lambda becomes async void, its own try/catch
                // is the only route for failures back into the TaskCompletionSource.
                syncContext.Post(async _ =>
                {
                    // An exception escaping an async void lambda would be raised on the context,
                    // not in this method, so everything is caught inside the lambda.
                    try
                    {
                        // InjectThemeCssFromFileAsync handles its own failures, so anything
                        // reaching the catch here comes from the logging, metrics or fallback
                        // calls inside that method's own catch.
                        await InjectThemeCssFromFileAsync(webView, isDarkMode, styleLoader, logger, metricsSink);
                        // Completing the task releases the await below only after the injection
                        // has finished.
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        // Routing the exception into the task makes the await below rethrow it,
                        // where the outer catch drops it.
                        tcs.SetException(ex);
                    }
                }, null);
                // Waiting here means this method's task finishes after the injection, not as soon
                // as the callback is queued.
                await tcs.Task.ConfigureAwait(false);
            }
            else
            {
                // Without a context the file-based injection runs on the current thread.
                await InjectThemeCssFromFileAsync(webView, isDarkMode, styleLoader, logger, metricsSink);
            }
        }
        catch (Exception)
        {
            // Non-fatal
        }
    }

    /// <summary>
    /// Disables the right-click context menu in the WebView so users cannot copy/paste.
    /// The login page does not use right-click context menus, so disabling is safe.
    /// </summary>
    public static async Task DisableContextMenuAsync(CoreWebView2 webView)
    {
        // Every exception is swallowed, so a page that is not ready simply keeps its default menu.
        try
        {
            // The script sets document.oncontextmenu in the top document only; frames keep their
            // own menus. It returns false to cancel the menu unless the event's srcElement is an
            // INPUT, so text fields keep theirs. Assigning the property replaces any earlier
            // handler, so running the script twice has no extra effect.
            await webView.ExecuteScriptAsync(DisableContextMenuScript);
        }
        catch (Exception)
        {
            // Non-fatal — context menu disabling is defense-in-depth
        }
    }

    /// <summary>
    /// Injects theme CSS after a delay — used for post-MFA navigation which takes time to load.
    /// </summary>
    public static async Task InjectThemeCssAfterDelayAsync(CoreWebView2 webView, bool isDarkMode, int delayMs)
    {
        // Saved before the await for the same reason as in InjectThemeCssFromFileAsync's delayed
        // variant: after ConfigureAwait(false) the pool thread has no UI context.
        var syncContext = System.Threading.SynchronizationContext.Current;
        // The whole delay-and-inject sequence is guarded, so the returned task does not fault.
        try
        {
            // The same delayMs rules apply: -1 never finishes, and other negative values throw and
            // are swallowed below.
            await Task.Delay(delayMs).ConfigureAwait(false);

            // Inject on UI thread
            if (syncContext != null)
            {
                // RunContinuationsAsynchronously keeps the awaiting code off the UI thread's
                // posted callback.
                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                // The async lambda is async void under Post, so its try/catch below is the only
                // way its failures reach the TaskCompletionSource.
                syncContext.Post(async _ =>
                {
                    try
                    {
                        // Uses only the embedded stylesheet; there is no file loader on this path.
                        await InjectThemeCssAsync(webView, isDarkMode);
                        // Signals completion once the embedded script has been sent.
                        tcs.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        // Passes any failure to the awaiting task, whose rethrow the outer catch
                        // absorbs.
                        tcs.SetException(ex);
                    }
                }, null);
                // The method completes only after the posted injection has run.
                await tcs.Task.ConfigureAwait(false);
            }
            else
            {
                // With no captured context the call runs on the thread the delay resumed on.
                await InjectThemeCssAsync(webView, isDarkMode);
            }
        }
        catch (Exception)
        {
            // Non-fatal
        }
    }

    /// <summary>
    /// Executes a list of JavaScript scripts in the WebView2 in order. Each script result is
    /// logged at debug level via <paramref name="logger"/> if provided, otherwise discarded.
    /// Non-fatal: any failure inside a single script is caught and the next one continues —
    /// WebView ExecuteScriptAsync throws when the page navigates mid-injection or isn't ready,
    /// and the auth flow must not wedge on a single injector's failure.
    /// </summary>
    public static async Task ExecuteScriptsAsync(CoreWebView2 webView, List<string> scripts, ILogger? logger = null)
    {
        // Scripts run one at a time in list order, each awaited before the next starts, so a later
        // script sees any DOM changes an earlier one made. A null list throws at scripts.Count,
        // outside any try, and reaches the caller.
        for (int i = 0; i < scripts.Count; i++)
        {
            // Entries are read by index, so the list must not change size while the loop runs.
            var script = scripts[i];
            // The try wraps a single script, so one failure does not skip the rest.
            try
            {
                // ExecuteScriptAsync returns the script's completion value encoded as JSON.
                var result = await webView.ExecuteScriptAsync(script);
                // Only the length of that result is logged, so a value a script returns never
                // reaches the log. Positions are 1-based: the first of three scripts logs as
                // Script 1/3.
                logger?.Debug($"[WebViewScriptInjector] Script {i + 1}/{scripts.Count} executed; result length={(result ?? string.Empty).Length}");
            }
            catch (Exception ex)
            {
                // A failure logs a warning with the exception message, and the loop moves on to
                // the next script.
                logger?.Warning($"[WebViewScriptInjector] Script {i + 1}/{scripts.Count} threw: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Injects JavaScriptLaunchUrl handling for the Forgot Password link.
    /// </summary>
    public static async Task InjectForgotPasswordLinkInterceptorAsync(CoreWebView2 webView, string forgotPasswordUrl)
    {
        // A null URL throws at Replace and is swallowed like any other failure, so nothing is
        // injected.
        try
        {
            // Backslashes are doubled before quotes are escaped. Otherwise a'b would become a\'b
            // and then a\\'b, and the added backslash would be escaped, ending the literal at the
            // quote. In this order a'b gives a\'b, which JavaScript reads back as a'b.
            var escapedUrl = forgotPasswordUrl.Replace(@"\", @"\\").Replace("'", @"\'");
            // The URL fills the template's '{0}' literal. On a click, the handler cancels the
            // event in the capture phase and posts a LAUNCH_URL message carrying the URL instead
            // of following the link. It hooks the newer forgot-password-link element and its inner
            // button, plus the older wdc_forgot_password_link. Each is marked with _wsFpAttached
            // so repeat passes do not attach twice.
            var script = string.Format(CultureInfo.InvariantCulture, ForgotPasswordInterceptScriptTemplate, escapedUrl);
            // The MutationObserver is stored on window._wsForgotPwObserver and created only once
            // per page, with no timeout, so links rendered later still get hooked. A later
            // injection into the same page runs attachHandler once with its own URL, but the
            // observer keeps calling the first injection's attachHandler.
            await webView.ExecuteScriptAsync(script);
        }
        catch (Exception)
        {
            // Non-fatal
        }
    }

    /// <summary>
    /// Builds a JavaScript snippet that injects theme CSS via style element.
    /// Injects on every call (not just once) to handle post-MFA re-navigation.
    /// </summary>
    private static string BuildThemeCssScript(bool isDarkMode)
    {
        // Theme colors: dark mode uses brighter blue (#479EF5) per Cloudscape standards
        var textColor = isDarkMode ? "#F3F3F7" : "#111111";
        // linkColor drives every link rule: plain a tags in all states, GWT anchors, and
        // Cloudscape link-variant buttons, each down to their inner spans.
        var linkColor = isDarkMode ? "#479EF5" : "#0073bb";  // Brighter blue for dark mode links
        // accentBlue fills both the Cloudscape primary button and the a-button-primary wrapper.
        // The inner button of that wrapper is forced transparent so this fill shows through.
        var accentBlue = isDarkMode ? "#479EF5" : "#43608C";  // Brighter blue for dark mode
        // warningText colours only the replacement banner. The script shows the banner when a
        // Cloudscape error alert exists, or when #alertFrame h4 has text. Its title and
        // description come from the alert's b element and the span after its p, or from the h4 and
        // the .gwt-Label. It is inserted as a sibling just before the form container around the
        // Sign In button, and removed once the native error disappears.
        var warningText = isDarkMode ? "#FCE100" : "#9D5D00";
        // The helper returns whole array entries, each a quoted CSS string ending in a comma, so
        // they drop straight into the JavaScript array below. In light mode the empty string
        // leaves only a blank line there.
        var darkModeInputStyles = isDarkMode ? BuildDarkModeInputStyles() : "";
        // The secondary-button fragment follows the same pattern. The final '' entry of the array
        // absorbs the trailing comma of whichever fragment comes last.
        var darkModeSecondaryBtnStyles = isDarkMode ? BuildDarkModeSecondaryButtonStyles() : "";

        // Braces are doubled because this is an interpolated verbatim string. clearBackgrounds
        // makes each element's computed background transparent, skipping form controls, button
        // parts, fixed or absolute elements, dialogs, anything shadowed or inside a modal-like
        // class, and iframes or their hosts. A computed 'rgba(0, 0, 0, 0.4)' splits into four
        // parts with alpha 0.4 and is kept; 'rgb(255, 255, 255)' has three parts and becomes
        // transparent. window._wsObserver is created once per page and reruns these steps on each
        // body child-list change, using the first injection's functions.
        return $@"
        (function() {{
            var old = document.getElementById('ws-client-theme');
            if (old) old.remove();

            var s = document.createElement('style');
            s.id = 'ws-client-theme';
            s.textContent = [
                'html, body {{ background: transparent !important; background-image: none !important; color: {textColor} !important; }}',
                /* Top-anchor layout: the Unified Sign-In page (broker-rendered with
                   Cloudscape awsui-* components) centers its content vertically using
                   flex/grid + min-height:100vh. In our compact WebView2 slot that pushes
                   the form halfway down the page. We collapse min-height/height so the
                   page anchors to the top, but we leave horizontal centering alone so
                   the card stays centered in its row (just like the WarpDrive page). */
                'html, body {{ min-height: 0 !important; height: auto !important; padding-top: 0 !important; margin-top: 0 !important; }}',
                '#root, main, [role=""main""], awsui-app-layout, [data-awsui-column-layout-root] {{ min-height: 0 !important; height: auto !important; padding-top: 0 !important; margin-top: 0 !important; }}',
                /* Cloudscape sign-in (Unified Sign-In + Smartcard) overrides:
                   the page wraps content in awsui-signin-view -> awsui-signin-center-view
                   -> awsui-signin-card. The center-view applies vertical centering via
                   flex + min-height:100vh; we collapse the min-height so the card sits
                   at the top, but keep its horizontal flex centering intact. */
                '#main-container.awsui {{ min-height: 0 !important; height: auto !important; }}',
                '.page-header {{ display: none !important; }}',
                '.awsui-signin-view {{ min-height: 0 !important; height: auto !important; padding: 0 !important; margin: 0 !important; background-image: none !important; }}',
                '.awsui-signin-center-view {{ min-height: 0 !important; height: auto !important; padding: 0 !important; margin: 0 !important; align-items: flex-start !important; }}',
                '.awsui-signin-card {{ padding: 0 !important; margin: 0 !important; box-shadow: none !important; }}',
                '.awsui-sso-logo {{ display: none !important; }}',
                /* Hide the ""Sign in"" page heading — redundant with the shell header
                   and the Sign In button. Common selectors across login pages. */
                '.password-header, h2.password-header {{ display: none !important; }}',
                '[class*=""signin-header""], [class*=""login-header""] {{ display: none !important; }}',
                /* Unified Sign-In (Cloudscape) heading — the h1 ""Sign in"" text above the
                   Username field. Target by tag + content proximity to the form. */
                'h1 {{ display: none !important; }}',
                '[class*=""awsui""] h1, [class*=""awsui""] h2 {{ display: none !important; }}',
                'awsui-form-field h1, awsui-form h1 {{ display: none !important; }}',
                /* WarpDrive login page (GWT) renders an orphan not-you link next to
                   the username field even when no remembered username is shown — it
                   looks unmoored in our compact card. Hide it on this surface only;
                   Unified Sign-In renders its own not-you affordance with a
                   different id (awsui Cloudscape) and is unaffected by this rule. */
                '#wdc_not_you_link {{ display: none !important; }}',
                /* Cloudscape primary button — match the brand-accent colour used by the
                   shell so Smartcard's Insert-your-smart-card and Unified Sign-In's
                   Next button don't render as the broker's default orange. */
                '.awsui-button.awsui-button-variant-primary {{ background-color: {accentBlue} !important; border-color: {accentBlue} !important; color: #FFFFFF !important; }}',
                '.awsui-button.awsui-button-variant-primary span {{ color: #FFFFFF !important; }}',
                '#mainFrame {{ padding: 20px 0 0 0 !important; }}',
                '.a-box, .a-box-inner {{ border: none !important; background: transparent !important; }}',
                '.a-color-offset-background {{ background-color: transparent !important; }}',
                '.a-spacing-base {{ margin-bottom: 10px !important; text-align: center !important; }}',
                '.a-spacing-extra-large {{ margin-bottom: 14px !important; text-align: center !important; }}',
                'h1, h2, h3, h4, p, label, .a-size-large, span, div {{ color: {textColor} !important; }}',
                '.a-button-primary, .a-button-primary .a-button-inner {{ background: {accentBlue} !important; border: none !important; }}',
                '.a-button-primary .a-button-text {{ color: #FFFFFF !important; }}',
                /* WarpDrive Sign In: the clickable element is an inner
                   <button class=""a-button-text""> wrapped by the primary span. It must
                   stay transparent (so the parent's accent fill shows) with white text
                   and no border/box-shadow — otherwise it picks up default/secondary
                   button chrome (grey fill + blue focus underline). */
                '.a-button-primary button, .a-button-primary .a-button-text {{ background: transparent !important; background-color: transparent !important; border: none !important; box-shadow: none !important; outline: none !important; color: #FFFFFF !important; -webkit-text-fill-color: #FFFFFF !important; }}',
                '.a-divider-section {{ display: none !important; }}',
                'label {{ font-weight: bold; font-size: 15px; color: {textColor} !important; }}',
                /* Links — cover all states (link/visited/hover/focus/active) and clear the
                   default hover background so dark mode doesn't render a white bar behind
                   the link text. Inner descendants are pinned too because the text node for
                   GWT links sits inside a child <span>/<div> that the broad `span, div`
                   text-color rule above otherwise wins on. */
                '.gwt-Anchor, .gwt-Anchor:link, .gwt-Anchor:visited, .gwt-Anchor:hover, .gwt-Anchor:focus, .gwt-Anchor:active {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; text-align: center !important; display: block !important; text-decoration: none !important; }}',
                '.gwt-Anchor *, .gwt-Anchor:hover * {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; }}',
                'a, a:link, a:visited, a:hover, a:focus, a:active {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; }}',
                'a *, a:hover * {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; }}',
                /* Cloudscape link-buttons (awsui-styled WarpDrive credential page —
                   the not-you and forgot-password links). These render as
                   <button class=awsui-button awsui-button-variant-link> with an inner
                   <span awsui-button-region=text>, not <a> tags. The base button rules
                   paint them grey on hover; recolor at every level (button + inner span)
                   and kill the hover background bar. */
                '.awsui-button-variant-link, .awsui-button-variant-link:hover, .awsui-button-variant-link:focus, .awsui-button-variant-link:active {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; border-color: transparent !important; box-shadow: none !important; }}',
                '.awsui-button-variant-link *, .awsui-button-variant-link:hover *, .awsui-button-variant-link span {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; }}',
                'awsui-button[variant=""link""], awsui-button[variant=""link""] button, awsui-button[variant=""link""] span {{ color: {linkColor} !important; background: transparent !important; background-color: transparent !important; }}',
                /* Broad-net hover background cleanup so that no parent container can paint
                   a strip behind a link/button-as-link. Scoped to known link containers
                   so we don't strip backgrounds off real buttons. */
                '.gwt-Anchor:hover, a:hover, .awsui-button-variant-link:hover, awsui-button[variant=""link""]:hover {{ background-image: none !important; }}',
                '.a-button-primary a, .a-button-primary a:visited {{ color: #FFFFFF !important; }}',
                '* {{ background-image: none !important; }}',
                /* Forgot password link: add spacing on Unified Sign-In, hide on WarpDrive */
                '#forgot-password-link {{ margin: 4px 0 !important; padding: 2px 0 !important; }}',
                '#wdc_forgot_password_link {{ display: none !important; }}',
                /* ── Error banner ───────────────────────────────────────────────
                   Both login surfaces render verbose, oddly-placed error UI (a tall
                   Cloudscape alert with a dead close button, or the GWT #alertFrame
                   that sits awkwardly between the card and the form). Rather than
                   wrestle each framework's native widget into shape, we hide the
                   native error nodes entirely and render our own compact banner
                   (see the JS below) positioned just below the Sign In button with a
                   working close button.

                   Hide native errors unconditionally — the elements only carry real
                   content when an error is present (Cloudscape adds the alert node on
                   error; WarpDrive's #alertFrame is always in the DOM but its <h4> is
                   empty until an error occurs), and our JS reads them while hidden to
                   decide whether to show our own banner. */
                '.awsui-alert.awsui-alert-type-error {{ display: none !important; }}',
                '#alertFrame {{ display: none !important; }}',
                /* Hide Request ID and Time metadata shown below errors — this info
                   is captured and logged to client logs instead. Target by class and
                   also any small text elements that appear after the Sign In button. */
                '[class*=""request-id""], [class*=""requestId""], [class*=""error-time""], [class*=""errorTime""] {{ display: none !important; }}',
                '[class*=""error-details""], [class*=""errorDetails""], [class*=""request-info""], [class*=""requestInfo""] {{ display: none !important; }}',
                /* WarpDrive (GWT) error metadata is rendered as plain spans/divs inside
                   the #alertFrame or as siblings to it. Mark elements with our custom
                   attribute after JS detection to hide via CSS. */
                '[data-ws-hide=""true""] {{ display: none !important; }}',
                /* Our injected error text. Simple warning/amber styling without box. */
                '#ws-client-error-banner {{ display: block !important; box-sizing: border-box !important; max-width: 370px !important; margin: 8px auto 8px auto !important; padding: 0 !important; background: transparent !important; border: none !important; }}',
                '#ws-client-error-banner .ws-err-title {{ display: block !important; font-size: 13px !important; font-weight: 600 !important; color: {warningText} !important; text-align: left !important; line-height: 1.4 !important; margin-bottom: 2px !important; }}',
                '#ws-client-error-banner .ws-err-desc {{ display: block !important; font-size: 13px !important; font-weight: normal !important; color: {warningText} !important; text-align: left !important; line-height: 1.4 !important; }}',
                /* Hide the password visibility toggle (eye icon) and Show password checkbox.
                   Both are redundant UI elements that take up space in the compact form. */
                '[class*=""password-toggle""], [class*=""show-password-icon""], [class*=""visibility-toggle""] {{ display: none !important; }}',
                'button[aria-label*=""Show password""], button[aria-label*=""Hide password""] {{ display: none !important; }}',
                '[class*=""eye-icon""], [class*=""eyeIcon""], .toggle-password-visibility {{ display: none !important; }}',
                /* Hide Show password checkbox (Unified Sign-In / Cloudscape) */
                '[class*=""show-password""], [class*=""showPassword""], [class*=""ShowPassword""] {{ display: none !important; }}',
                '[class*=""checkbox""][class*=""password""], [class*=""password""][class*=""checkbox""] {{ display: none !important; }}',
                'input[type=""checkbox""][id*=""password""], input[type=""checkbox""][name*=""password""] {{ display: none !important; }}',
                /* Cloudscape checkbox components */
                'awsui-checkbox {{ display: none !important; }}',
                /* Username label: make bold, remove colon via JS below */
                {darkModeInputStyles}
                {darkModeSecondaryBtnStyles}
                ''
            ].join('\n');
            (document.head || document.documentElement).appendChild(s);

            function clearBackgrounds() {{
                var skip = {{INPUT:1, BUTTON:1, SELECT:1, TEXTAREA:1}};
                document.querySelectorAll('*').forEach(function(el) {{
                    if (skip[el.tagName]) return;
                    var cls = el.className || '';
                    if (typeof cls === 'string' && cls.indexOf('a-button') >= 0) return;
                    if (el.closest && el.closest('.a-button')) return;
                    if (el.getAttribute && el.getAttribute('role') === 'button') return;
                    if (el.closest && el.closest('[role=""button""]')) return;

                    var cs = window.getComputedStyle(el);

                    /* Preserve overlay-style backgrounds. The captcha (and other modal
                       widgets like the Forgot Password verification dialog) layer a
                       full-viewport scrim using position:fixed/absolute with a
                       translucent rgba background. Stripping it leaves the new modal
                       floating over the previous content with no dim. We detect:
                         - position:fixed/absolute (modal containers, backdrops), or
                         - rgba background with alpha < 1 (intentional translucent layers).
                       Either signal means the element wants its background; leave it. */
                    var pos = cs.position;
                    if (pos === 'fixed' || pos === 'absolute') return;
                    if (el.closest && (el.closest('[style*=""position: fixed""]')
                        || el.closest('[style*=""position:fixed""]'))) return;

                    /* Dialog/modal containers — skip these and everything inside them.
                       Many widgets (the security-verification captcha) don't have a
                       'captcha'/'modal' class hint, but they DO mark themselves with
                       role=""dialog"" or aria-modal=""true"". Anything inside such a
                       container belongs to the modal and must keep its background.
                       The box-shadow check is a third signal — modal cards almost
                       universally have a drop shadow, plain page sections almost
                       never do — that catches widgets without semantic role
                       attributes too (iframe-hosted captchas, third-party widgets). */
                    if (el.getAttribute) {{
                        if (el.getAttribute('role') === 'dialog'
                            || el.getAttribute('aria-modal') === 'true') return;
                    }}
                    if (el.closest && (el.closest('[role=""dialog""]')
                        || el.closest('[aria-modal=""true""]'))) return;
                    if (cs.boxShadow && cs.boxShadow !== 'none') return;
                    if (el.parentElement) {{
                        var pcs = window.getComputedStyle(el.parentElement);
                        if (pcs.boxShadow && pcs.boxShadow !== 'none') return;
                    }}

                    /* Skip captcha / modal / overlay containers by class hint —
                       belt-and-braces in case the inline-style sniff above misses. */
                    if (typeof cls === 'string'
                        && (cls.indexOf('captcha') >= 0
                            || cls.indexOf('modal') >= 0
                            || cls.indexOf('overlay') >= 0
                            || cls.indexOf('backdrop') >= 0
                            || cls.indexOf('scrim') >= 0
                            || cls.indexOf('dialog') >= 0
                            || cls.indexOf('verification') >= 0
                            || cls.indexOf('Captcha') >= 0
                            || cls.indexOf('Modal') >= 0
                            || cls.indexOf('Dialog') >= 0)) return;
                    if (el.closest && (el.closest('[class*=""captcha""]')
                        || el.closest('[class*=""Captcha""]')
                        || el.closest('[class*=""modal""]')
                        || el.closest('[class*=""Modal""]')
                        || el.closest('[class*=""dialog""]')
                        || el.closest('[class*=""Dialog""]')
                        || el.closest('[class*=""overlay""]')
                        || el.closest('[class*=""verification""]'))) return;

                    /* iframe-hosted widgets: iframes paint inside their own document
                       which we can't reach. Don't strip the iframe's own host element
                       (or its parent, which usually wraps the iframe in a card). */
                    if (el.tagName === 'IFRAME') return;
                    if (el.querySelector && el.querySelector('iframe')) return;

                    var bg = cs.backgroundColor;
                    if (!bg || bg === 'rgba(0, 0, 0, 0)' || bg === 'transparent') return;

                    /* Translucent rgba layers (alpha < 1) are intentional scrims —
                       a dim backdrop, a card-with-shadow effect, etc. Leaving them
                       prevents the modal-on-modal bleed-through. */
                    var rgbaMatch = bg.match(/^rgba?\(([^)]+)\)$/);
                    if (rgbaMatch) {{
                        var parts = rgbaMatch[1].split(',');
                        if (parts.length === 4) {{
                            var alpha = parseFloat(parts[3]);
                            if (!isNaN(alpha) && alpha < 1) return;
                        }}
                    }}

                    el.style.setProperty('background-color', 'transparent', 'important');
                }});
            }}

            clearBackgrounds();

            // ── Custom error banner ─────────────────────────────────────────
            // The native error widgets are hidden via CSS (see above). We detect
            // whether a real error is present, then render our own compact banner
            // below the Sign In button with a functional close button. Re-runs on
            // every DOM mutation so it tracks client-side error/clear transitions.
            function detectNativeError() {{
                // Cloudscape (Unified Sign-In): the alert node only exists on error.
                var awsuiErr = document.querySelector('.awsui-alert.awsui-alert-type-error');
                if (awsuiErr) return true;
                // WarpDrive (GWT): #alertFrame is always present; its <h4> is filled
                // only when there's an error.
                var h4 = document.querySelector('#alertFrame h4');
                if (h4 && h4.textContent && h4.textContent.trim().length > 0) return true;
                return false;
            }}

            // Extract the actual error message from native error elements.
            // Returns {{ header: string, body: string }} or null if no error.
            function getNativeErrorMessage() {{
                // Cloudscape (Unified Sign-In): awsui-alert with header and content
                var awsuiErr = document.querySelector('.awsui-alert.awsui-alert-type-error');
                if (awsuiErr) {{
                    var header = '';
                    var body = '';
                    
                    // Find the bold element containing the header
                    var boldEl = awsuiErr.querySelector('b');
                    if (boldEl) {{
                        header = (boldEl.textContent || '').trim();
                    }}
                    
                    // Find the body - it's a span sibling after the p>b
                    var pEl = awsuiErr.querySelector('p');
                    if (pEl && pEl.nextElementSibling && pEl.nextElementSibling.tagName === 'SPAN') {{
                        body = (pEl.nextElementSibling.textContent || '').trim();
                    }}
                    
                    // If we found both, return them
                    if (header && body) {{
                        return {{ header: header, body: body }};
                    }}
                    
                    // If only header found, return it with empty body
                    if (header) {{
                        return {{ header: header, body: '' }};
                    }}
                    
                    // Last resort: return full text as header
                    var fullText = (awsuiErr.textContent || '').trim();
                    return {{ header: fullText, body: '' }};
                }}
                // WarpDrive (GWT): #alertFrame contains the error
                var alertFrame = document.getElementById('alertFrame');
                if (alertFrame) {{
                    var h4 = alertFrame.querySelector('h4');
                    var header = h4 ? (h4.textContent || '').trim() : '';
                    
                    var body = '';
                    // Body text is in a div with class gwt-Label
                    var bodyEl = alertFrame.querySelector('.gwt-Label');
                    if (bodyEl) body = (bodyEl.textContent || '').trim();
                    
                    if (header || body) return {{ header: header, body: body }};
                }}
                return null;
            }}

            function findSignInButton() {{
                // WarpDrive primary button, then Cloudscape primary button.
                return document.getElementById('wdc_login_button')
                    || document.querySelector('.a-button-primary button, .a-button-primary .a-button-text')
                    || document.querySelector('.awsui-button-variant-primary');
            }}

            function syncErrorBanner() {{
                var hasError = detectNativeError();
                var banner = document.getElementById('ws-client-error-banner');

                if (!hasError) {{
                    if (banner) banner.remove();
                    return;
                }}

                var btn = findSignInButton();
                if (!btn) return; // form not rendered yet; observer will retry

                // Find the form container to position the banner BEFORE it (above the fields).
                // We insert as a sibling before the form, not inside it, to avoid
                // interfering with GWT/Cloudscape form event handling.
                var formContainer = btn.closest('form') 
                    || btn.closest('.a-box') 
                    || btn.closest('[class*=""awsui-form""]')
                    || btn.closest('awsui-form');
                
                // Fallback: find the container that holds the Username/Password labels
                if (!formContainer) {{
                    var labels = document.querySelectorAll('label');
                    for (var i = 0; i < labels.length; i++) {{
                        var txt = labels[i].textContent || '';
                        if (txt.indexOf('Username') >= 0 || txt.indexOf('Password') >= 0) {{
                            formContainer = labels[i].closest('div[class]') || labels[i].parentElement;
                            break;
                        }}
                    }}
                }}
                
                if (!formContainer || !formContainer.parentElement) return;
                var host = formContainer.parentElement;

                // Get the actual error message from the native error element
                var errorMsg = getNativeErrorMessage();
                var titleText = errorMsg ? errorMsg.header : 'Sign in failed, please retry or contact your administrator';
                var descText = errorMsg ? errorMsg.body : '';

                if (!banner) {{
                    banner = document.createElement('div');
                    banner.id = 'ws-client-error-banner';
                    var titleEl = document.createElement('span');
                    titleEl.className = 'ws-err-title';
                    titleEl.textContent = titleText;
                    banner.appendChild(titleEl);
                    if (descText) {{
                        var descEl = document.createElement('span');
                        descEl.className = 'ws-err-desc';
                        descEl.textContent = descText;
                        banner.appendChild(descEl);
                    }}
                }} else {{
                    // Update existing banner text if error message changed
                    var titleEl = banner.querySelector('.ws-err-title');
                    var descEl = banner.querySelector('.ws-err-desc');
                    if (titleEl && titleEl.textContent !== titleText) {{
                        titleEl.textContent = titleText;
                    }}
                    if (descText) {{
                        if (!descEl) {{
                            descEl = document.createElement('span');
                            descEl.className = 'ws-err-desc';
                            banner.appendChild(descEl);
                        }}
                        if (descEl.textContent !== descText) {{
                            descEl.textContent = descText;
                        }}
                    }} else if (descEl) {{
                        descEl.remove();
                    }}
                }}

                // Position BEFORE the form container (as a sibling, not a child).
                // This places it visually above the form fields without inserting
                // into the form's DOM structure.
                if (banner.nextElementSibling !== formContainer || banner.parentElement !== host) {{
                    host.insertBefore(banner, formContainer);
                }}
            }}

            // Reset error metadata logging when error clears.
            function trackErrorLifecycle() {{
                var hasError = detectNativeError();
                if (!hasError) {{
                    window._wsErrorMetadataLogged = false;
                }}
            }}

            // Capture Request ID and Time metadata from the page and log to host,
            // then hide those elements. Only logs once per error instance.
            function captureAndHideErrorMetadata() {{
                if (!detectNativeError()) return;

                // Look for text containing ""Request ID:"" and ""Time:""
                var allText = document.body ? document.body.innerText : '';
                var requestIdMatch = allText.match(/Request ID:\s*([a-f0-9-]+)/i);
                var timeMatch = allText.match(/Time:\s*([^\n]+)/i);

                if ((requestIdMatch || timeMatch) && !window._wsErrorMetadataLogged) {{
                    var metadata = {{
                        requestId: requestIdMatch ? requestIdMatch[1].trim() : null,
                        time: timeMatch ? timeMatch[1].trim() : null
                    }};

                    // Post to host for logging
                    try {{
                        window.chrome.webview.postMessage(JSON.stringify({{
                            action: '{WebViewScriptInjector.InjectDiagAction}',
                            data: JSON.stringify({{
                                id: '__error_metadata__',
                                stage: 'captured',
                                extra: JSON.stringify(metadata)
                            }})
                        }}));
                    }} catch (e) {{ /* host not wired */ }}

                    window._wsErrorMetadataLogged = true;
                }}

                // Hide elements containing Request ID and Time text.
                // Strategy: find all elements and check text content. If an element
                // contains these strings and is small enough (leaf or near-leaf),
                // hide it. For larger containers, find the specific text-bearing child.
                function hideIfMetadata(el) {{
                    if (!el || el.tagName === 'SCRIPT' || el.tagName === 'STYLE' || el.tagName === 'HTML' || el.tagName === 'BODY') return;
                    if (el.id === 'ws-client-error-banner' || el.closest('#ws-client-error-banner')) return;
                    
                    var text = el.textContent || '';
                    if (text.indexOf('Request ID:') >= 0 || text.match(/^\s*Time:/)) {{
                        // If this element has few children, hide it directly
                        var childElements = el.querySelectorAll('*').length;
                        if (childElements < 5) {{
                            el.setAttribute('data-ws-hide', 'true');
                            el.style.setProperty('display', 'none', 'important');
                        }}
                    }}
                }}

                // First pass: look for specific patterns in all elements
                var allElements = document.querySelectorAll('body *');
                for (var i = 0; i < allElements.length; i++) {{
                    var el = allElements[i];
                    if (el.closest('#ws-client-error-banner')) continue;
                    var text = el.textContent || '';
                    var childCount = el.querySelectorAll('*').length;
                    
                    // Check if this is a leaf or near-leaf containing our target text
                    if (childCount < 3) {{
                        if (text.indexOf('Request ID:') >= 0 || (text.indexOf('Time:') >= 0 && text.length < 100)) {{
                            el.setAttribute('data-ws-hide', 'true');
                            el.style.setProperty('display', 'none', 'important');
                        }}
                    }}
                }}

                // Second pass: find and hide elements that only contain the metadata
                // (common GWT pattern: a div/span with just ""Request ID: xxx"")
                var walker = document.createTreeWalker(
                    document.body,
                    NodeFilter.SHOW_TEXT,
                    null,
                    false
                );
                var node;
                while (node = walker.nextNode()) {{
                    var txt = node.textContent || '';
                    if (txt.indexOf('Request ID:') >= 0 || txt.match(/^\s*Time:/)) {{
                        // Hide the parent element
                        var parent = node.parentElement;
                        if (parent && !parent.closest('#ws-client-error-banner')) {{
                            parent.setAttribute('data-ws-hide', 'true');
                            parent.style.setProperty('display', 'none', 'important');
                            // Also check grandparent if parent is very small (just a text wrapper)
                            if (parent.parentElement && parent.childNodes.length === 1) {{
                                var gp = parent.parentElement;
                                var gpText = gp.textContent || '';
                                if (gpText.indexOf('Request ID:') >= 0 || gpText.match(/^\s*Time:/)) {{
                                    if (gp.querySelectorAll('*').length < 5) {{
                                        gp.setAttribute('data-ws-hide', 'true');
                                        gp.style.setProperty('display', 'none', 'important');
                                    }}
                                }}
                            }}
                        }}
                    }}
                }}
            }}

            trackErrorLifecycle();
            syncErrorBanner();
            captureAndHideErrorMetadata();

            // Style the Username label: make bold and remove the colon
            function styleUsernameLabel() {{
                if (window._wsUsernameLabelStyled) return;
                var walker = document.createTreeWalker(
                    document.body,
                    NodeFilter.SHOW_TEXT,
                    null,
                    false
                );
                var node;
                while (node = walker.nextNode()) {{
                    var txt = node.textContent || '';
                    if (txt.trim() === 'Username:') {{
                        // Replace the text node with a bold span (no colon)
                        var span = document.createElement('span');
                        span.textContent = 'Username';
                        span.style.setProperty('font-weight', '700', 'important');
                        node.parentNode.replaceChild(span, node);
                        window._wsUsernameLabelStyled = true;
                        return;
                    }}
                }}
            }}
            styleUsernameLabel();



            if (!window._wsObserver) {{
                window._wsObserver = new MutationObserver(function() {{
                    clearBackgrounds();
                    trackErrorLifecycle();
                    syncErrorBanner();
                    captureAndHideErrorMetadata();
                    styleUsernameLabel();
                }});
                window._wsObserver.observe(document.body || document.documentElement, {{
                    childList: true, subtree: true
                }});
            }}
        }})();
        ";
    }

    /// <summary>
    /// The list ends with a bare input selector, so every input type, not only the text-like ones,
    /// gets the dark fill, text colour and border.
    /// </summary>
    private static string BuildDarkModeInputStyles()
    {
        return @"'input[type=""text""], input[type=""email""], input[type=""password""], input[type=""search""], input[type=""username""], input { background-color: #3B3B3B !important; color: #F3F3F7 !important; border: 1px solid #5C5C5C !important; -webkit-text-fill-color: #F3F3F7 !important; caret-color: #F3F3F7 !important; }',
                'input::placeholder { color: #8C8C94 !important; -webkit-text-fill-color: #8C8C94 !important; }',
                'input:-webkit-autofill, input:-webkit-autofill:hover, input:-webkit-autofill:focus { -webkit-box-shadow: 0 0 0 30px #3B3B3B inset !important; -webkit-text-fill-color: #F3F3F7 !important; }',
                /* Invert the browser-native password reveal button (eye icon) color for dark mode.
                   The ::-ms-reveal pseudo-element targets the Edge/Chromium password reveal button. */
                'input[type=""password""]::-ms-reveal { filter: invert(1) !important; }',";
    }

    /// <summary>
    /// Returned entries end with commas and are spliced into the array in BuildThemeCssScript, so
    /// every line must stay a complete quoted string followed by a comma.
    /// </summary>
    private static string BuildDarkModeSecondaryButtonStyles()
    {
        // The :not chain exempts the primary Sign In parts and the link-variant buttons. Only
        // other buttons and .gwt-Button get the grey fill; dropping an exclusion would repaint the
        // accent Sign In button or the blue link buttons grey.
        return @"'button:not(.a-button-primary):not(.a-button-text):not(.awsui-button-variant-primary):not(.awsui-button-variant-link), .gwt-Button { background-color: #3B3B3B !important; color: #F3F3F7 !important; border: 1px solid #5C5C5C !important; -webkit-text-fill-color: #F3F3F7 !important; }',
                'button:not(.a-button-primary):not(.a-button-text):not(.awsui-button-variant-primary):not(.awsui-button-variant-link):hover, .gwt-Button:hover { background-color: #4A4A4A !important; }',
                'button:not(.a-button-primary):not(.a-button-text):not(.awsui-button-variant-primary):not(.awsui-button-variant-link) *, .gwt-Button * { color: #F3F3F7 !important; -webkit-text-fill-color: #F3F3F7 !important; }',";
    }

    /// <summary>
    /// Builds a JavaScript snippet that injects externally-loaded CSS from a CSS file via style element.
    /// Similar to BuildThemeCssScript but accepts pre-loaded CSS content instead of using embedded CSS.
    /// </summary>
    private static string BuildThemeCssScriptFromExternalCss(string css, bool isDarkMode)
    {
        // Here the banner colour is applied inline through style.cssText when the script builds
        // the banner, so it shows in warningText whatever the CSS file contains.
        var warningText = isDarkMode ? "#FCE100" : "#9D5D00";

        // Escape the CSS for embedding in a JavaScript single-quoted string
        var escapedCss = css
            .Replace(@"\", @"\\")
            .Replace("'", @"\'")
            .Replace("\r\n", @"\n")
            .Replace("\n", @"\n")
            .Replace("\r", @"\n");

        // Interpolation inserts escapedCss as plain text without reparsing it, so braces inside
        // the CSS need no doubling. The CSS must still form one single-quoted JavaScript literal.
        // Backslashes are doubled first and single quotes escaped, then CRLF, lone LF and lone CR
        // each become \n. Handling CRLF first gives one \n per Windows line break rather than two.
        // The rest of the script mirrors the embedded one, including the once-per-page observer,
        // but banner styling is set inline.
        return $@"
        (function() {{
            var old = document.getElementById('ws-client-theme');
            if (old) old.remove();

            var s = document.createElement('style');
            s.id = 'ws-client-theme';
            s.textContent = '{escapedCss}';
            (document.head || document.documentElement).appendChild(s);

            function clearBackgrounds() {{
                var skip = {{INPUT:1, BUTTON:1, SELECT:1, TEXTAREA:1}};
                document.querySelectorAll('*').forEach(function(el) {{
                    if (skip[el.tagName]) return;
                    var cls = el.className || '';
                    if (typeof cls === 'string' && cls.indexOf('a-button') >= 0) return;
                    if (el.closest && el.closest('.a-button')) return;
                    if (el.getAttribute && el.getAttribute('role') === 'button') return;
                    if (el.closest && el.closest('[role=""button""]')) return;

                    var cs = window.getComputedStyle(el);

                    var pos = cs.position;
                    if (pos === 'fixed' || pos === 'absolute') return;
                    if (el.closest && (el.closest('[style*=""position: fixed""]')
                        || el.closest('[style*=""position:fixed""]'))) return;

                    if (el.getAttribute) {{
                        if (el.getAttribute('role') === 'dialog'
                            || el.getAttribute('aria-modal') === 'true') return;
                    }}
                    if (el.closest && (el.closest('[role=""dialog""]')
                        || el.closest('[aria-modal=""true""]'))) return;
                    if (cs.boxShadow && cs.boxShadow !== 'none') return;
                    if (el.parentElement) {{
                        var pcs = window.getComputedStyle(el.parentElement);
                        if (pcs.boxShadow && pcs.boxShadow !== 'none') return;
                    }}

                    if (typeof cls === 'string'
                        && (cls.indexOf('captcha') >= 0
                            || cls.indexOf('modal') >= 0
                            || cls.indexOf('overlay') >= 0
                            || cls.indexOf('backdrop') >= 0
                            || cls.indexOf('scrim') >= 0
                            || cls.indexOf('dialog') >= 0
                            || cls.indexOf('verification') >= 0
                            || cls.indexOf('Captcha') >= 0
                            || cls.indexOf('Modal') >= 0
                            || cls.indexOf('Dialog') >= 0)) return;
                    if (el.closest && (el.closest('[class*=""captcha""]')
                        || el.closest('[class*=""Captcha""]')
                        || el.closest('[class*=""modal""]')
                        || el.closest('[class*=""Modal""]')
                        || el.closest('[class*=""dialog""]')
                        || el.closest('[class*=""Dialog""]')
                        || el.closest('[class*=""overlay""]')
                        || el.closest('[class*=""verification""]'))) return;

                    if (el.tagName === 'IFRAME') return;
                    if (el.querySelector && el.querySelector('iframe')) return;

                    var bg = cs.backgroundColor;
                    if (!bg || bg === 'rgba(0, 0, 0, 0)' || bg === 'transparent') return;

                    var rgbaMatch = bg.match(/^rgba?\(([^)]+)\)$/);
                    if (rgbaMatch) {{
                        var parts = rgbaMatch[1].split(',');
                        if (parts.length === 4) {{
                            var alpha = parseFloat(parts[3]);
                            if (!isNaN(alpha) && alpha < 1) return;
                        }}
                    }}

                    el.style.setProperty('background-color', 'transparent', 'important');
                }});
            }}

            clearBackgrounds();

            function detectNativeError() {{
                var awsuiErr = document.querySelector('.awsui-alert.awsui-alert-type-error');
                if (awsuiErr) return true;
                var h4 = document.querySelector('#alertFrame h4');
                if (h4 && h4.textContent && h4.textContent.trim().length > 0) return true;
                return false;
            }}

            // Extract the actual error message from native error elements.
            // Returns {{ header: string, body: string }} or null if no error.
            function getNativeErrorMessage() {{
                // Cloudscape (Unified Sign-In): awsui-alert with header and content
                var awsuiErr = document.querySelector('.awsui-alert.awsui-alert-type-error');
                if (awsuiErr) {{
                    var header = '';
                    var body = '';
                    
                    // Find the bold element containing the header
                    var boldEl = awsuiErr.querySelector('b');
                    if (boldEl) {{
                        header = (boldEl.textContent || '').trim();
                    }}
                    
                    // Find the body - it's a span sibling after the p>b
                    var pEl = awsuiErr.querySelector('p');
                    if (pEl && pEl.nextElementSibling && pEl.nextElementSibling.tagName === 'SPAN') {{
                        body = (pEl.nextElementSibling.textContent || '').trim();
                    }}
                    
                    // If we found both, return them
                    if (header && body) {{
                        return {{ header: header, body: body }};
                    }}
                    
                    // If only header found, return it with empty body
                    if (header) {{
                        return {{ header: header, body: '' }};
                    }}
                    
                    // Last resort: return full text as header
                    var fullText = (awsuiErr.textContent || '').trim();
                    return {{ header: fullText, body: '' }};
                }}
                // WarpDrive (GWT): #alertFrame contains the error
                var alertFrame = document.getElementById('alertFrame');
                if (alertFrame) {{
                    var h4 = alertFrame.querySelector('h4');
                    var header = h4 ? (h4.textContent || '').trim() : '';
                    
                    var body = '';
                    // Body text is in a div with class gwt-Label
                    var bodyEl = alertFrame.querySelector('.gwt-Label');
                    if (bodyEl) body = (bodyEl.textContent || '').trim();
                    
                    if (header || body) return {{ header: header, body: body }};
                }}
                return null;
            }}

            function findSignInButton() {{
                return document.getElementById('wdc_login_button')
                    || document.querySelector('.a-button-primary button, .a-button-primary .a-button-text')
                    || document.querySelector('.awsui-button-variant-primary');
            }}

            function syncErrorBanner() {{
                var hasError = detectNativeError();
                var banner = document.getElementById('ws-client-error-banner');

                if (!hasError) {{
                    if (banner) banner.remove();
                    return;
                }}

                var btn = findSignInButton();
                if (!btn) return;

                var formContainer = btn.closest('form') 
                    || btn.closest('.a-box') 
                    || btn.closest('[class*=""awsui-form""]')
                    || btn.closest('awsui-form');
                
                if (!formContainer) {{
                    var labels = document.querySelectorAll('label');
                    for (var i = 0; i < labels.length; i++) {{
                        var txt = labels[i].textContent || '';
                        if (txt.indexOf('Username') >= 0 || txt.indexOf('Password') >= 0) {{
                            formContainer = labels[i].closest('div[class]') || labels[i].parentElement;
                            break;
                        }}
                    }}
                }}
                
                if (!formContainer || !formContainer.parentElement) return;
                var host = formContainer.parentElement;

                // Get the actual error message from the native error element
                var errorMsg = getNativeErrorMessage();
                var titleText = errorMsg ? errorMsg.header : 'Sign in failed, please retry or contact your administrator';
                var descText = errorMsg ? errorMsg.body : '';

                if (!banner) {{
                    banner = document.createElement('div');
                    banner.id = 'ws-client-error-banner';
                    banner.style.cssText = 'display: block !important; max-width: 370px !important; margin: 8px auto !important; padding: 0 !important; background: transparent !important; border: none !important;';
                    var titleEl = document.createElement('span');
                    titleEl.className = 'ws-err-title';
                    titleEl.style.cssText = 'display: block !important; font-size: 13px !important; font-weight: 600 !important; color: {warningText} !important; line-height: 1.4 !important; margin-bottom: 2px !important;';
                    titleEl.textContent = titleText;
                    banner.appendChild(titleEl);
                    if (descText) {{
                        var descEl = document.createElement('span');
                        descEl.className = 'ws-err-desc';
                        descEl.style.cssText = 'display: block !important; font-size: 13px !important; font-weight: normal !important; color: {warningText} !important; line-height: 1.4 !important;';
                        descEl.textContent = descText;
                        banner.appendChild(descEl);
                    }}
                }} else {{
                    // Update existing banner text if error message changed
                    var titleEl = banner.querySelector('.ws-err-title');
                    var descEl = banner.querySelector('.ws-err-desc');
                    if (titleEl && titleEl.textContent !== titleText) {{
                        titleEl.textContent = titleText;
                    }}
                    if (descText) {{
                        if (!descEl) {{
                            descEl = document.createElement('span');
                            descEl.className = 'ws-err-desc';
                            descEl.style.cssText = 'display: block !important; font-size: 13px !important; font-weight: normal !important; color: {warningText} !important; line-height: 1.4 !important;';
                            banner.appendChild(descEl);
                        }}
                        if (descEl.textContent !== descText) {{
                            descEl.textContent = descText;
                        }}
                    }} else if (descEl) {{
                        descEl.remove();
                    }}
                }}

                if (banner.nextElementSibling !== formContainer || banner.parentElement !== host) {{
                    host.insertBefore(banner, formContainer);
                }}
            }}

            function trackErrorLifecycle() {{
                var hasError = detectNativeError();
                if (!hasError) {{
                    window._wsErrorMetadataLogged = false;
                }}
            }}

            function captureAndHideErrorMetadata() {{
                if (!detectNativeError()) return;

                var allText = document.body ? document.body.innerText : '';
                var requestIdMatch = allText.match(/Request ID:\s*([a-f0-9-]+)/i);
                var timeMatch = allText.match(/Time:\s*([^\n]+)/i);

                if ((requestIdMatch || timeMatch) && !window._wsErrorMetadataLogged) {{
                    var metadata = {{
                        requestId: requestIdMatch ? requestIdMatch[1].trim() : null,
                        time: timeMatch ? timeMatch[1].trim() : null
                    }};

                    try {{
                        window.chrome.webview.postMessage(JSON.stringify({{
                            action: '{WebViewScriptInjector.InjectDiagAction}',
                            data: JSON.stringify({{
                                id: '__error_metadata__',
                                stage: 'captured',
                                extra: JSON.stringify(metadata)
                            }})
                        }}));
                    }} catch (e) {{}}

                    window._wsErrorMetadataLogged = true;
                }}

                function hideIfMetadata(el) {{
                    if (!el || el.tagName === 'SCRIPT' || el.tagName === 'STYLE' || el.tagName === 'HTML' || el.tagName === 'BODY') return;
                    if (el.id === 'ws-client-error-banner' || el.closest('#ws-client-error-banner')) return;
                    
                    var text = el.textContent || '';
                    if (text.indexOf('Request ID:') >= 0 || text.match(/^\s*Time:/)) {{
                        var childElements = el.querySelectorAll('*').length;
                        if (childElements < 5) {{
                            el.setAttribute('data-ws-hide', 'true');
                            el.style.setProperty('display', 'none', 'important');
                        }}
                    }}
                }}

                var allElements = document.querySelectorAll('body *');
                for (var i = 0; i < allElements.length; i++) {{
                    var el = allElements[i];
                    if (el.closest('#ws-client-error-banner')) continue;
                    var text = el.textContent || '';
                    var childCount = el.querySelectorAll('*').length;
                    
                    if (childCount < 3) {{
                        if (text.indexOf('Request ID:') >= 0 || (text.indexOf('Time:') >= 0 && text.length < 100)) {{
                            el.setAttribute('data-ws-hide', 'true');
                            el.style.setProperty('display', 'none', 'important');
                        }}
                    }}
                }}

                var walker = document.createTreeWalker(
                    document.body,
                    NodeFilter.SHOW_TEXT,
                    null,
                    false
                );
                var node;
                while (node = walker.nextNode()) {{
                    var txt = node.textContent || '';
                    if (txt.indexOf('Request ID:') >= 0 || txt.match(/^\s*Time:/)) {{
                        var parent = node.parentElement;
                        if (parent && !parent.closest('#ws-client-error-banner')) {{
                            parent.setAttribute('data-ws-hide', 'true');
                            parent.style.setProperty('display', 'none', 'important');
                            if (parent.parentElement && parent.childNodes.length === 1) {{
                                var gp = parent.parentElement;
                                var gpText = gp.textContent || '';
                                if (gpText.indexOf('Request ID:') >= 0 || gpText.match(/^\s*Time:/)) {{
                                    if (gp.querySelectorAll('*').length < 5) {{
                                        gp.setAttribute('data-ws-hide', 'true');
                                        gp.style.setProperty('display', 'none', 'important');
                                    }}
                                }}
                            }}
                        }}
                    }}
                }}
            }}

            trackErrorLifecycle();
            syncErrorBanner();
            captureAndHideErrorMetadata();

            function styleUsernameLabel() {{
                if (window._wsUsernameLabelStyled) return;
                var walker = document.createTreeWalker(
                    document.body,
                    NodeFilter.SHOW_TEXT,
                    null,
                    false
                );
                var node;
                while (node = walker.nextNode()) {{
                    var txt = node.textContent || '';
                    if (txt.trim() === 'Username:') {{
                        var span = document.createElement('span');
                        span.textContent = 'Username';
                        span.style.setProperty('font-weight', '700', 'important');
                        node.parentNode.replaceChild(span, node);
                        window._wsUsernameLabelStyled = true;
                        return;
                    }}
                }}
            }}
            styleUsernameLabel();

            if (!window._wsObserver) {{
                window._wsObserver = new MutationObserver(function() {{
                    clearBackgrounds();
                    trackErrorLifecycle();
                    syncErrorBanner();
                    captureAndHideErrorMetadata();
                    styleUsernameLabel();
                }});
                window._wsObserver.observe(document.body || document.documentElement, {{
                    childList: true, subtree: true
                }});
            }}
        }})();
        ";
    }
}
