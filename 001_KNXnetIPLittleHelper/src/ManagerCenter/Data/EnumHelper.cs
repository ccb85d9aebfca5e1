/*
 * Reads the Description texts of an enum's members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ManagerCenter.Data
{
    public static class EnumHelper<TAttribute> where TAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Each member's int value and its Description text (its name when it has none).
        /// </summary>
        public static Dictionary<int, string> GetDescriptionDictionary<TEnum>() where TEnum : struct
        {
            Dictionary<int, string> dic = new Dictionary<int, string>();
            foreach (FieldInfo field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                TAttribute attribute = field.GetCustomAttribute<TAttribute>();
                dic[Convert.ToInt32(field.GetValue(null))] = attribute == null ? field.Name : attribute.Description;
            }
            return dic;
        }
    }
}
