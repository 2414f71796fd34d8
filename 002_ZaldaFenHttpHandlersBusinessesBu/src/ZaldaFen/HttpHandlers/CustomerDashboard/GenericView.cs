/*
 * Abstract subclass of Template that adds no members of its own.
 */
namespace ZaldaFen.HttpHandlers.CustomerDashboard
{
    abstract class GenericView : Template
    {
    }
}
