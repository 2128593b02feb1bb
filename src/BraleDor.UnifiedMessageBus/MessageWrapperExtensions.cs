/*
 * Type filter comparing a wrapper's stored type name exactly with T's full name, so a base type or
 * interface used as T never matches.
 */
using BraleDor.UnifiedMessageBus.Models;

namespace BraleDor.UnifiedMessageBus
{
    public static class MessageWrapperExtensions
    {
        public static bool Where<T>(this MessageWrapper wrapper)
        {
            return wrapper.TypeFullName == typeof(T).FullName;
        }
    }
}
