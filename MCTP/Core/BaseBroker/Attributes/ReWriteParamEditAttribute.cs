/*
 * Tags a class with one boolean flag, set when the attribute is applied and only readable
 * afterwards.
 */
using System;

namespace Core.BaseBroker.Attributes
{
    /// <summary>
    /// Inherited = false means subclasses do not pick up this tag, so each class must apply it
    /// itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ReWriteParamEditAttribute : Attribute
    {
        public bool Open { get; }
        
        public ReWriteParamEditAttribute(bool open)
        {
            Open = open;
        }
        
    }
}
