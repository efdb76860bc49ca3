// Stand-in for the streaming SDK's WPF library (DcvWpf): the command-line arguments the host
// passes through to the session, "--Name=value" for a SessionConfiguration property of that name.
using System.Globalization;
using System.Reflection;

namespace DcvWpf;

public static class DcvArgumentValidator
{
    /// <summary>Throws <see cref="ArgumentException"/> for an argument that is malformed, unknown or of the wrong value.</summary>
    public static void Validate(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        foreach (var arg in args)
        {
            DcvArguments.Parse(arg);
        }
    }
}

public static class DcvArgumentMapper
{
    /// <summary>Sets each argument's property on the parameters' configuration; throws as the validator does.</summary>
    public static void Apply(IReadOnlyList<string> args, SessionParameters parameters)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentNullException.ThrowIfNull(parameters);
        var parsed = args.Select(DcvArguments.Parse).ToList();
        foreach (var (property, value) in parsed)
        {
            property.SetValue(parameters.Configuration, value);
        }
    }
}

internal static class DcvArguments
{
    /// <summary>Returns the property the argument names (ignoring case) and its value converted to the property's type.</summary>
    internal static (PropertyInfo Property, object? Value) Parse(string arg)
    {
        var separator = arg.IndexOf('=');
        if (!arg.StartsWith("--", StringComparison.Ordinal) || separator < 3)
        {
            throw new ArgumentException($"Malformed argument '{arg}', expected --name=value.", nameof(arg));
        }

        var name = arg[2..separator];
        var text = arg[(separator + 1)..];
        var property = typeof(SessionConfiguration).GetProperty(
            name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (property is null || !property.CanWrite)
        {
            throw new ArgumentException($"Unknown argument '--{name}'.", nameof(arg));
        }

        var type = property.PropertyType;
        if (type == typeof(string))
        {
            return (property, text);
        }
        if (type == typeof(bool) && bool.TryParse(text, out var flag))
        {
            return (property, flag);
        }
        if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        {
            return (property, number);
        }
        throw new ArgumentException($"Invalid value '{text}' for argument '--{name}'.", nameof(arg));
    }
}
