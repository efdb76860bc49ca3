using System;
using WorkSpacesClient.Windows.InSession;

/// <summary>
/// Wraps a <see cref="SessionWindow"/> together with whether it is the primary window.
/// </summary>
public class PcoipSessionWindow {
	
	public PcoipSessionWindow(SessionWindow window) {
		// Rejecting null here means Window is never null after construction.
		Window = window ?? throw new InvalidOperationException("window");
	}
	
	public SessionWindow Window { get; }
	
	public bool IsPrimary { get; set; }
}
