/*
 * Internal contract that uploads an exception under an error-domain string and returns nothing to
 * await.
 */
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

internal interface ICrashReportUploader
{
    void Upload(Exception exception, string errorDomain);
}
