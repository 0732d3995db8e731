/*
 * Marker attribute for methods that carries no data and may be applied repeatedly.
 */
using System;

namespace Belvivik.Remote.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class OnActionMethodAttribute : Attribute
    {

        public OnActionMethodAttribute() { }
    }
}
