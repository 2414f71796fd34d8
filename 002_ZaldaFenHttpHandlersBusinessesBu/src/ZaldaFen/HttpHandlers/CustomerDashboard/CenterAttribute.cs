/*
 * Empty sealed marker attribute; it carries no data or behavior itself.
 */
using System;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    public sealed class CenterAttribute : Attribute
    {
    }
}
