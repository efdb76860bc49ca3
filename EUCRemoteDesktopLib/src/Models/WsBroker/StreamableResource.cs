using System;
using System.Collections.Generic;
using System.Linq;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Models.WsBroker
{
    /// <summary>
    /// Represents the resource available for as target of streaming session
    /// </summary>
    public class StreamableResource
    {
        /// <summary>
        /// resourceId must not be blank. resourceDetails and actionsAuthorized are dereferenced, so
        /// passing null for either throws.
        /// </summary>
        public StreamableResource(string resourceId, ResourceDetails resourceDetails, DcvResourceType resourceType, WorkspaceState workspaceState, List<ActionsAuthorized> actionsAuthorized, int pollingInterval)
        {
            ThrowIf.Argument.IsNullOrWhitespace(resourceId, nameof(resourceId));

            ResourceId = resourceId;
            ResourceDetails = resourceDetails;
            // The display name comes from the details, not from resourceId.
            ResourceName = resourceDetails.WorkSpaceName;
            ResourceType = resourceType;
            WorkspaceState = workspaceState;
            // The value is split on commas only, with no trimming. For example, "REBOOT, STOP"
            // becomes ["REBOOT", " STOP"].
            PendingActions = string.IsNullOrWhiteSpace(resourceDetails.PendingActions) 
                ? Enumerable.Empty<string>()
                : resourceDetails.PendingActions.Split(',').ToList();

            ActionsAuthorized = actionsAuthorized;
            PollingIntervalInSeconds = pollingInterval;

            // Set the protocol as part of the constructor to avoid using pattern matching on the
            // property when setting/checking which protocol the resource allows.
            // highlander is preferred over pcoip
            IEnumerable<ActionsAuthorized> actionsWithProtocols = actionsAuthorized.Where(p => p.ActionUserInput?.Protocols != null);
            
            // Check if Highlander is supported
            if (actionsWithProtocols.Any(p => 
                p.ActionUserInput.Protocols.Values != null && 
                p.ActionUserInput.Protocols.Values.Any(t => t == Protocols.Highlander.ToString())))
            {
                Protocol = Protocols.Highlander;
                return;
            }
            
            // Check if PCoIP is present (not supported in this client)
            if (actionsWithProtocols.Any(p => 
                p.ActionUserInput.Protocols.Values != null && 
                p.ActionUserInput.Protocols.Values.Any(t => 
                    string.Equals(t, "PCoIP", StringComparison.OrdinalIgnoreCase))))
            {
                throw new WorkspacesClientException(
                    ErrorCode.PCoIPNotSupported,
                    "PCoIP is not supported on this client. Only WSP (DCV/Highlander) WorkSpaces are supported.");
            }
        }

        /// <summary>
        /// Constructor for dummy resource
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="resourceType"></param>
        public StreamableResource(string domain, DcvResourceType resourceType)
        {
            // Blank or null domain is rejected before any field is set.
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentNullException();
            }
            ResourceId = domain;
            ResourceDetails = new ResourceDetails();
            ResourceName = domain;
            ResourceType = resourceType;
            WorkspaceState = WorkspaceState.WORKSPACE_STATE_UNKNOWN;
            // A placeholder resource has unknown state, no pending actions, only a CONNECT action,
            // a 60-second poll interval and Highlander.
            PendingActions = [];
            ActionsAuthorized = [new() { ActionType = "CONNECT" }];
            PollingIntervalInSeconds = 60;
            Protocol = Protocols.Highlander;
        }

        /// <summary>
        /// The identifier for the resource
        /// </summary>
        public string ResourceId { get; private set; }

        /// <summary>
        /// The FriendlyName for the resource
        /// </summary>
        public string ResourceName { get; private set; }

        /// <summary>
        /// Describes the type of resource, which is found in the DescribeWorkspaces response
        /// </summary>
        public DcvResourceType ResourceType { get; private set; }

        public WorkspaceState WorkspaceState { get; private set; }
        public IEnumerable<string> PendingActions { get; private set;  }
        public List<ActionsAuthorized> ActionsAuthorized { get; private set; }
        /// <summary>
        /// Has a public setter, unlike the other properties, so callers can change the poll rate
        /// later.
        /// </summary>
        public int PollingIntervalInSeconds { get; set; }

        public Protocols Protocol { get; private set; }
        public ResourceDetails ResourceDetails { get; private set; }
    }
}
