/*
 * Marker attribute, allowed only on properties, that carries no data.
 */
using System;
using System.Linq.Expressions;
using Evrerel.MathLib;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }
}
