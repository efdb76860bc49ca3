/*
 * Builds the identity ThrottleTracker uses to decide that two points are duplicates: the metric
 * name and formatted value, the operation and nine chosen dimensions. Equals and GetHashCode cover
 * the same twelve fields, which the dictionary lookup depends on. Any other dimension, such as
 * Program or DedupeCount, does not affect the key.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System;

    internal readonly struct UniqueMetricKey : IEquatable<UniqueMetricKey>
    {
        public string Name { get; }
        public string Value { get; }
        public string Operation { get; }
        public string ErrorCode { get; }
        public string ExceptionMessage { get; }
        public string Reason { get; }
        public string ResourceType { get; }
        public string ResourceId { get; }
        public string DirectoryId { get; }
        public string AuthProvider { get; }
        public string ProtocolName { get; }
        public string SessionId { get; }

        public UniqueMetricKey(MetricPoint point)
        {
            // Use first metric entry — each MetricPoint has exactly one metric
            var enumerator = point.Metrics.GetEnumerator();
            enumerator.MoveNext();
            Name = enumerator.Current.Key;
            // The value is part of the key, so an Error point of "1" and one of "0" are tracked
            // separately.
            Value = enumerator.Current.Value;

            Operation = point.Op;
            ErrorCode = GetDim(point, "ErrorCode");
            ExceptionMessage = GetDim(point, "ExceptionMessage");
            Reason = GetDim(point, "Reason");
            ResourceType = GetDim(point, "ResourceType");
            ResourceId = GetDim(point, "ResourceId");
            DirectoryId = GetDim(point, "DirectoryId");
            AuthProvider = GetDim(point, "AuthProvider");
            ProtocolName = GetDim(point, "ProtocolName");
            SessionId = GetDim(point, "SessionId");
        }

        private static string GetDim(MetricPoint point, string key)
            => point.Dimensions.TryGetValue(key, out var val) ? val : string.Empty;

        public override int GetHashCode()
        {
            // Adding a field to Equals without also adding it here, or the reverse, would break
            // dictionary lookups.
            var hash = new HashCode();
            hash.Add(Name);
            hash.Add(Value);
            hash.Add(Operation);
            hash.Add(ErrorCode);
            hash.Add(ExceptionMessage);
            hash.Add(Reason);
            hash.Add(ResourceType);
            hash.Add(ResourceId);
            hash.Add(DirectoryId);
            hash.Add(AuthProvider);
            hash.Add(ProtocolName);
            hash.Add(SessionId);
            return hash.ToHashCode();
        }

        /// <summary>
        /// String == is ordinal, so keys that differ only in case are distinct.
        /// </summary>
        public bool Equals(UniqueMetricKey other)
            => Name == other.Name
            && Value == other.Value
            && Operation == other.Operation
            && ErrorCode == other.ErrorCode
            && ExceptionMessage == other.ExceptionMessage
            && Reason == other.Reason
            && ResourceType == other.ResourceType
            && ResourceId == other.ResourceId
            && DirectoryId == other.DirectoryId
            && AuthProvider == other.AuthProvider
            && ProtocolName == other.ProtocolName
            && SessionId == other.SessionId;

        public override bool Equals(object? obj)
            => obj is UniqueMetricKey other && Equals(other);
    }
}
