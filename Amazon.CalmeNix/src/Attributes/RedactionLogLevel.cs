namespace Amazon.CalmeNix.Attributes
{
    /// <summary>How much personal data log lines may carry; stored as an int in the registration settings.</summary>
    public enum RedactionLogLevel
    {
        WithPii
    }
}
