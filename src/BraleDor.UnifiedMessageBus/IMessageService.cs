/*
 * Empty contract under which message services are exported for composition.
 */
namespace BraleDor.UnifiedMessageBus
{
    public interface IMessageService
    {
    }
}
