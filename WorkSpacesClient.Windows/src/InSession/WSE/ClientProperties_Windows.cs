/*
 * Structs passed to the native WSE library: the app identity strings, marshalled as ANSI C
 * strings, nested with the window-handle block in field order.
 */
using System.Runtime.InteropServices;
namespace InSession.WSE {
	
	public struct WSEClientAppProperties {
		[MarshalAs(UnmanagedType.LPStr)]
		public string DeviceId;
		[MarshalAs(UnmanagedType.LPStr)]
		public string ProductVersion;
		[MarshalAs(UnmanagedType.LPStr)]
		public string Platform;
		[MarshalAs(UnmanagedType.LPStr)]
		public string PlatformVersion;
		public override string ToString() {
			return $"DeviceId: {this.DeviceId}, ProductVersion: {ProductVersion}, Platform: {Platform}, PlatformVersion: {PlatformVersion}";
		}
	}
	/// <summary>
	/// Nests the app identity ahead of the UI block, so both are sent in one call.
	/// </summary>
	public struct WSEClientProperties {
		public WSEClientAppProperties AppProperties;
		public WSEClientUIProperties UIProperties;
		public override string ToString() {
			return $"{AppProperties}, {UIProperties}";
		}
	}
} // namespace InSession.WSE
