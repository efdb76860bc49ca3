/*
 * Builds WSE client property objects from a set of native window handles.
 */
using System;
using InSession.WSE;

namespace WorkSpacesClient.Windows.InSession
{
    public interface IWSEClientPropertiesFactory
    {
        WSEClientProperties CreateProperties(IntPtr[] windowHandles);
        WSEClientUIProperties CreateUIProperties(IntPtr[] windowHandles);
    }
}
