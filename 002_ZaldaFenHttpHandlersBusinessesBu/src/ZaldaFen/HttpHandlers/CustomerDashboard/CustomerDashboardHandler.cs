using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    /// <summary>A page of a customer dashboard: which dashboard (a CustomerDashboard record) of which business.</summary>
    abstract class CustomerDashboardHandler : HttpHandler
    {
        [InheritedProtoMember(110)] public Guid CustomerDashboard;
        [InheritedProtoMember(111)] public string Business;
    }
}
