using System;
using System.Runtime.InteropServices;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using InSession.WSE;
using InSession.Pcoip;
namespace InSession.Pcoip {
	
	/// <summary>
	/// Wrapper for the WSE core library. Underlying library: wse_core.dll
	/// </summary>
	public static class PcoipCoreWseWrapper {
		/// <summary>
		/// string constants
		/// </summary>
		private const string WSE_CORE_DLL_NAME = "wse_core.dll";
		/// <summary>
		/// GetModuleHandle only looks up a module already loaded in this process. It never loads
		/// the library itself.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern IntPtr GetModuleHandle(string lpModuleName);
		/// <summary>
		/// Check if the WSE core dll has been loaded.
		/// </summary>
		/// <returns>True or False</returns>
		public static bool wse_core_found() {
			// A zero handle means wse_core.dll is not loaded, so no native entry point is called
			// and the wrappers return false.
			if (GetModuleHandle(WSE_CORE_DLL_NAME) == IntPtr.Zero) {
				Log.Debug("WSE core dll with name: wse_core.dll not found/loaded.");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Pass client properties to WSE
		/// </summary>
		/// <param name="clientProperties">Client properties(ref WSEClientProperties)</param>
		/// <returns>true or false</returns>
		[DllImport(dllName : WSE_CORE_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		private static extern int pcoip_wse_set_client_properties(ref WSEClientProperties clientProperties);
		/// <summary>
		/// WSE client properties wrapper function
		/// </summary>
		/// <param name="clientProperties"></param>
		/// <returns></returns>
		public static bool pcoip_wse_set_client_properties(WSEClientProperties clientProperties) {
			try {
				if (!wse_core_found()) {
					return false;
				}
				// Any positive native return counts as success, and zero or negative counts as
				// failure. The struct is passed by reference to the native function.
				var result = pcoip_wse_set_client_properties(ref clientProperties) > 0;
				Log.Debug($"Setting WSE Client Properties ({clientProperties}) {(result ? "Succeeded" : "Failed")}");
				return result;
			} catch (Exception ex) {
				Log.Error($"Setting WSE Client Properties ({clientProperties}) Failed", ex);
				return false;
			}
		}
		/// <summary>
		/// Pass client UI properties to WSE
		/// </summary>
		/// <param name="uiProperties">Client UI properties(ref WSEClientUIProperties)</param>
		/// <returns> true or false</returns>
		[DllImport(dllName : WSE_CORE_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		private static extern int pcoip_wse_client_ui_changed(ref WSEClientUIProperties uiProperties);
		/// <summary>
		/// WSE client UI properties wrapper function
		/// </summary>
		/// <param name="uiProperties"></param>
		/// <returns></returns>
		public static bool pcoip_wse_client_topology_changed(WSEClientUIProperties uiProperties) {
			try {
				if (!wse_core_found()) {
					return false;
				}
				// Only the UI block with the handle pointer and count goes to native code here.
				// App properties are not resent.
				var result = pcoip_wse_client_ui_changed(ref uiProperties) > 0;
				Log.Debug($"Setting WSE Client UI Properties ({uiProperties}) {(result ? "Succeeded" : "Failed")}");
				return result;
			} catch (Exception ex) {
				Log.Error($"Setting WSE Client UI Properties ({uiProperties}) Failed", ex);
				return false;
			}
		}
	}
} // namespace InSession.Pcoip
