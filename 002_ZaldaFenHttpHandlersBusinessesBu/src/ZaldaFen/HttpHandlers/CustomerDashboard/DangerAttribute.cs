using System;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    /// <summary>
    /// Red Icon/Badge
    /// </summary>
    public sealed class DangerAttribute : Attribute
    {
    }
}
