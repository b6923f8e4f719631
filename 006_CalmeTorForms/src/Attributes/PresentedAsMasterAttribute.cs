/*
 * Empty marker attribute that can be applied only to classes.
 */
using System;

namespace CalmeTor.Forms.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PresentedAsMasterAttribute : Attribute
    {
    }
}
