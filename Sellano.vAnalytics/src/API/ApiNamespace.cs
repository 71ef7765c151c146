// Config/SystemListControl.cs imports this namespace but takes nothing from it; declaring it lets
// that using directive compile.
namespace Sellano.vAnalytics.API
{
}
