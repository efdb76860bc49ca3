#region

using System.Linq;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

#endregion

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     Aperture-backed implementation of <see cref="IFeedbackService" />.
///     Stamps client-side metadata (ClientVersion / Platform / Service / Region / SessionId) onto
///     the outgoing form, then submits it via <see cref="IApertureClient" />.
/// </summary>
internal sealed class ApertureFeedbackService : IFeedbackService
{
    /// <summary>
    ///     Metadata keys this service stamps onto every outgoing form. The caller supplies the
    ///     underlying values via the <see cref="FeedbackContext" />; any existing entry with a
    ///     matching Key is replaced.
    /// </summary>
    private static readonly string[] s_managedMetadataKeys = { "ClientVersion", "Platform", "Service", "Region", "SessionId" };

    /// <summary>
    /// Two service-specific members follow: the immutable config record's values are read per
    /// request by ApertureClient.
    /// </summary>
    private readonly ILogger _logger;
    private readonly IApertureClient _apertureClient;

    /// <summary>
    ///     Default DI constructor.
    /// </summary>
    /// <param name="logger">Telemetry logger.</param>
    /// <param name="apertureClient">Transport layer.</param>
    public ApertureFeedbackService(ILogger logger, IApertureClient apertureClient)
    {
        ThrowIf.Argument.IsNull(logger);
        ThrowIf.Argument.IsNull(apertureClient);
        _logger = logger;
        _apertureClient = apertureClient;
    }

    /// <summary>
    ///     Stamp metadata on the form and forward to <see cref="IApertureClient" />.
    ///     Returns whether the submission was accepted.
    /// </summary>
    public async Task<bool> SubmitFeedbackAsync(Form form, FeedbackContext context)
    {
        ThrowIf.Argument.IsNull(form);
        ThrowIf.Argument.IsNull(context);
        var stamped = StampMetadata(form, context);
        _logger.Info("[ApertureFeedbackService] Submit — Origin: {Origin}, Category: {Category}, Name: {Name}, ResponseCount: {Count}",
            context.Service, stamped.Category, stamped.Name, stamped.CustomerResponses.Count);
        var result = await _apertureClient.SubmitAsync(stamped).ConfigureAwait(false);
        if (!result)
        {
            _logger.Warning("[ApertureFeedbackService] Submission rejected by ApertureClient");
        }
        return result;
    }

    /// <summary>
    ///     Returns a copy of <paramref name="form" /> with the service-level metadata injected.
    ///     Preserves any caller-provided metadata not in the managed-key set.
    /// </summary>
    private static Form StampMetadata(Form form, FeedbackContext context)
    {
        // A null metadata list is treated as empty.
        var existing = form.MetadataList ?? System.Array.Empty<Metadata>();
        // Capacity is sized for the worst case: all existing entries kept plus all five managed
        // keys.
        var merged = new System.Collections.Generic.List<Metadata>(existing.Count + s_managedMetadataKeys.Length);
        // Drops every caller entry whose key is managed, including duplicates, so each managed key
        // appears at most once, e.g. a caller "Region" is removed even when context.Region is
        // empty.
        merged.AddRange(existing.Where(m => !s_managedMetadataKeys.Contains(m.Key)));
        merged.Add(new Metadata { Key = "ClientVersion", Value = context.ClientVersion });
        merged.Add(new Metadata { Key = "Platform", Value = context.Platform });
        merged.Add(new Metadata { Key = "Service", Value = context.Service });
        // Region and SessionId are omitted when empty, whereas ClientVersion, Platform and Service
        // are always added even if null.
        if (!string.IsNullOrEmpty(context.Region))
        {
            merged.Add(new Metadata { Key = "Region", Value = context.Region });
        }
        if (!string.IsNullOrEmpty(context.SessionId))
        {
            merged.Add(new Metadata { Key = "SessionId", Value = context.SessionId });
        }
        // The with-expression leaves the caller's form untouched and returns a new record carrying
        // the merged list.
        return form with { MetadataList = merged };
    }
}
