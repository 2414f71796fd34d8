using System;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    /// <summary>
    /// Blue Icon/Badge
    /// </summary>
    public sealed class PrimaryAttribute : Attribute
    {
    }
}
