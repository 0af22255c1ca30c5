/// <summary>
/// Opened by the battle menus; none of its members are used.
/// </summary>
namespace TriggerExtensions
{
}
