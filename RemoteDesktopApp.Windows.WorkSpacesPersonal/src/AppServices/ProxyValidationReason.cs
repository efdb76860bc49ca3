namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// Reasons a proxy configuration can pass or fail validation.
    /// </summary>
    public enum ProxyValidationReason
    {
        /// <summary>
        /// Valid is the only passing value; the others name the failing address or port rule.
        /// </summary>
        Valid,
        Empty,
        AddressFormat,
        AddressLeadingZero,
        AddressOctetRange,
        AddressReserved,
        AddressHostnameTooLong,
        PortNotNumeric,
        PortLeadingZero,
        PortOutOfRange,
    }
}
