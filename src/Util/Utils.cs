/*
 * Static helpers that use reflection to map enum values to and from the text of their Description
 * attributes, falling back to member names, plus a field copy from
 * WeChangeEmployeeStatusUpdateView to ChangeEmployeeStatusUpdateView.
 */
using WebApiViewModels.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using WebApiViewModels.WageEasyViewModels;


namespace EasyPayClientService.Util
{
    public static class Utils
    {
        /// <summary>
        /// Returns the Description text when the member has one, or else its name. For example a
        /// member Active marked Description("Is active") yields Is active, and a member without the
        /// attribute yields Active.
        /// </summary>
        public static string GetNameFromEnumValue(Enum value)
        {
            return (value.GetType().GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute)?.Description ?? value.ToString();
        }


        /// <summary>
        /// Scans the enum's fields for the first whose Description equals the text exactly, case
        /// included, and returns its value as int. Members without a Description are never matched
        /// by name, and no match gives -1.
        /// </summary>
        public static int GetEnumValueFromDescription(string description, Type enumType)
        {

            foreach (FieldInfo field in enumType.GetFields())
            {
                if (Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (int)field.GetValue(null);
                }
            }

            return -1;
        }

        /// <summary>
        /// Unlike the int version, this falls back to the member name for fields without a
        /// Description, while a field that has one is matched only by that text. It throws
        /// InvalidOperationException when T is not an enum and returns default(T), the zero value,
        /// when nothing matches.
        /// </summary>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum) throw new InvalidOperationException();
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field,
                    typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            return default(T);
        }

        /// <summary>
        /// EmployeeNo is carried over as EmpCode; the other fields keep their names.
        /// </summary>
        public static ChangeEmployeeStatusUpdateView ConvertWeStatusToStatus(WeChangeEmployeeStatusUpdateView weStatusUpdate)
        {
            return new ChangeEmployeeStatusUpdateView
            {
                ChangeEmployeeId = weStatusUpdate.ChangeEmployeeId,
                ChangeStatus = weStatusUpdate.ChangeStatus,
                ChangeStatusDateTime = weStatusUpdate.ChangeStatusDateTime,
                ChangeStatusDate = weStatusUpdate.ChangeStatusDate,
                EmpCode = weStatusUpdate.EmployeeNo,
                ErrorMessage = weStatusUpdate.ErrorMessage
            };

        }

        // Returns the human-readable description of an enum class value
        public static string GetEnumDescription(Enum value)
        {
            // Takes the first Description when there is one, or else the member name, so for a
            // member with at most one Description it gives the same text as GetNameFromEnumValue.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value
                .GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes.Length > 0
                ? attributes[0].Description
                : value.ToString();
        }
    }
}
