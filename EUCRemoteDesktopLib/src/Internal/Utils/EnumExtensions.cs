/*
 * Maps enum values to and from the Description text of their DisplayAttribute by reflecting over
 * the enum's declared members and fields.
 */
namespace EUCRemoteDesktopLib.Internal.Utils
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;

    internal static class EnumExtensions
    {
        public static string GetDescriptionFromEnumValue(this Enum enumVal)
        {
            var attribute = GetAttributeOfType<DisplayAttribute>(enumVal);

            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Description;
        }

        private static T GetAttributeOfType<T>(this Enum enumVal)
           where T : Attribute
        {
            // Matches the member by name, so a value with no declared member, such as an undefined
            // number, makes First throw InvalidOperationException.
            return enumVal.GetType().GetTypeInfo().DeclaredMembers
                .First(x => x.Name == enumVal.ToString())
                .GetCustomAttribute<T>();
        }

        public static T GetValueFromDescriptionWithDefault<T>(string description)
        {
            Type type = typeof(T);
            foreach (var field in type.GetTypeInfo().DeclaredFields)
            {
                // Skips the compiler-generated value__ field, whose type is the underlying
                // integer, leaving only the enum members.
                if (field.FieldType != type)
                {
                    continue;
                }

                if (Attribute.GetCustomAttribute(field, typeof(DisplayAttribute)) is not DisplayAttribute attribute)
                {
                    // A member lacking the attribute throws even when a later member would match
                    // the description.
                    throw new InvalidOperationException($"enum does not have display attributes, type = {type}, value = {field.Name}");
                }

                if (attribute.Description == description)
                {
                    return (T)Enum.Parse(type, field.Name);
                }
            }

            // No match returns default(T), which for an enum is the value 0.
            return default(T);
        }
    }
}
