/*
 * Contract pairing a list of provider ids with a generic conversion from a wrapper to T.
 */
using BraleDor.UnifiedMessageBus.Models;
using System;
using System.Collections.Generic;

namespace BraleDor.UnifiedMessageBus
{
    public interface IMessageWrapperMapper
    {
        List<Guid> ProviderIds { get; }
        T Map<T>(MessageWrapper wrapper);
    }
}
