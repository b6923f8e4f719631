using System;

namespace CalmeTor.Forms.Attributes
{
    /// <summary>
    /// WARNING - prevent using this attribut in other ViewModels besides
    /// child ViewModels created manually (not subnavigation); if used
    /// in other ViewModels it can cause breaking error because of
    /// wrong child View creation
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PresentedAsChildAttribute : Attribute
    {
    }
}
