using System;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    /// <summary>
    /// Amber Icon/Badge
    /// </summary>
    public sealed class WarningAttribute : Attribute
    {
    }
}
