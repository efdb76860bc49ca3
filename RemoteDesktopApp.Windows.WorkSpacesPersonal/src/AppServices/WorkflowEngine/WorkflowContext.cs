/*
 * Holds a workflow's shared values in a string-keyed dictionary. Typed reads check the stored
 * object's runtime type, and each instance gets its own ExecutionId. Every accessor rejects null,
 * empty or whitespace keys before touching the dictionary.
 */
using System;
using System.Collections.Generic;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

internal class WorkflowContext : IWorkflowContext
{
    private readonly Dictionary<string, object> _data = new();

    /// <summary>
    /// Generated once per context as 32 hex digits without hyphens, because of the "N" format.
    /// </summary>
    public string ExecutionId { get; } = Guid.NewGuid().ToString("N");

    public T Get<T>(string key)
    {
        ValidateKey(key);

        if (!_data.TryGetValue(key, out var value))
            throw new KeyNotFoundException($"Key '{key}' was not found in the workflow context.");

        if (value is T typed)
            return typed;

        // A stored null counts as a match for reference types and Nullable<T>, so Get<string> or
        // Get<int?> returns null. Get<int> on a null falls through to the cast error.
        if (value is null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null))
            return default!;

        throw new InvalidCastException($"Value for key '{key}' is of type '{value?.GetType().FullName ?? "null"}' and cannot be cast to '{typeof(T).FullName}'.");
    }

    public bool TryGet<T>(string key, out T value)
    {
        ValidateKey(key);

        if (_data.TryGetValue(key, out var raw))
        {
            if (raw is T typed)
            {
                value = typed;
                return true;
            }

            if (raw is null && (!typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null))
            {
                value = default!;
                return true;
            }
        }

        value = default!;
        return false;
    }

    public void Set<T>(string key, T value)
    {
        ValidateKey(key);
        // Overwrites any existing entry, and a null value is stored as null rather than removing
        // the key.
        _data[key] = value!;
    }

    public void Remove(string key)
    {
        ValidateKey(key);
        _data.Remove(key);
    }

    private static void ValidateKey(string key)
    {
        ThrowIf.Argument.IsNull(key, nameof(key));
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Key must not be empty or whitespace.", nameof(key));
    }
}
