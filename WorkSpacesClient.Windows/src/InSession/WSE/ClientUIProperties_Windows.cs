/*
 * Builds the property structs for the native library. App identity comes from IDevice. Window
 * handles are copied into an unmanaged array of 32-bit integers whose pointer and count go into
 * the UI struct.
 */
using System;
using WorkSpacesClient.Windows.InSession;
using System.Runtime.InteropServices;
namespace InSession.WSE {
	
	public struct WSEClientUIProperties {
		public IntPtr WindowHandles;    // list of handles, contigueously arranged in left-to-right then top-to-bottom order
		[MarshalAs(UnmanagedType.U4)]
		public int WindowHandlesCount;  // count of handles in the WindowHandles array
		public override string ToString() {
			return $"WindowHandlesCount: {WindowHandlesCount}";
		}
	}
} // namespace InSession.WSE

namespace InSession.WSE {
	
	public class WSEClientPropertiesFactory : IWSEClientPropertiesFactory {
		private readonly WorkSpacesClient.Common.Infrastructure.IDevice _device;
		public WSEClientPropertiesFactory(WorkSpacesClient.Common.Infrastructure.IDevice device) {
			_device = device;
		}
		public WSEClientProperties CreateProperties(IntPtr[] windowHandles) => new WSEClientProperties() {
			AppProperties = new WSEClientAppProperties {
						DeviceId = _device.GetDeviceUUID(),
						ProductVersion = _device.ProductVersion,
						Platform = _device.Platform,
						PlatformVersion = _device.HostOSVersion
					},
			UIProperties = CreateUIProperties(windowHandles)
		};
		public WSEClientUIProperties CreateUIProperties(IntPtr[] windowHandles) {
			// A null array gives a count of 0, an empty array and a zero-byte allocation.
			int windowHandlesCount = windowHandles?.Length ?? 0;
			int[] handles = new int[windowHandlesCount];
			for (int i = 0; i < handles.Length; ++i) {
				handles[i] = (int) windowHandles[i];
			}
			// For example, three handles need 12 bytes. The unmanaged memory outlives this call,
			// and the returned struct holds the only pointer to it.
			IntPtr buffer = Marshal.AllocHGlobal(sizeof(int) * windowHandlesCount);
			Marshal.Copy(handles, 0, buffer, windowHandlesCount);
			return new WSEClientUIProperties() {
				WindowHandlesCount = windowHandlesCount,
				WindowHandles = buffer
			};
		}
	}
} // namespace InSession.WSE
