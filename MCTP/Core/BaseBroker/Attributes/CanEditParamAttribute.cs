/*
 * Defines a marker attribute for classes that carries no data.
 */
using System;

namespace Core.BaseBroker.Attributes
{
    /// <summary>
    /// Derived classes do not inherit it and must apply it themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class CanEditParamAttribute : Attribute
    {
        public CanEditParamAttribute() { }
    }
}
