/*
 * Data-free marker attribute, allowed only on properties.
 */
using System;

namespace SQLite {
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }
}
