using System;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    /// <summary>
    /// Green Icon/Badge
    /// </summary>
    public sealed class SuccessAttribute : Attribute
    {
    }
}
