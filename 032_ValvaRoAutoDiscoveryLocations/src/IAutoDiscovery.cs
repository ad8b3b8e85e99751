/*
 * Declares the contract a discovery source exposes (its protocol, its collection update rule, and
 * calls to list, count, store and disable collections and locations) together with two enums of
 * numbered update rules. The enums hold only names and fixed values, and nothing here decides how
 * a rule is applied.
 */
using System.Collections.Generic;

namespace ValvaRo.AutoDiscoveryLocations
{
    public enum LocationsUpdateRule
    {
        AddUpdateAndRemoveIfMoreThan0Discovered = 1,
        AddUpdateAndRemove = 2,
        AddAndUpdate = 3,
        AddUpdateAndRemoveIfMax100Missing = 4,
        AddUpdateAndRemoveIfMax50Missing = 5,
        AddUpdateAndRemoveIfMax15Missing = 6,
        AddUpdateAndRemoveIfMax3Missing = 7,
    }

    public interface IAutoDiscovery
    {
        Protocol Protocol { get; }
        CollectionsUpdateRule CollectionsUpdateRule { get; }
        bool IsDiscoveryEnabled();
        void LogResolvedUpdateRules();
        IEnumerable<Collection> GetCollections();
        int UpdateCollectionInStoresDb(Collection collection);
        int GetCollectionId(Collection collection);
        int GetCollectionCount();
        void DisableLocations();
        void DisableExtraCollectionsForProtocol(List<int> collectionIdList);
    }

    public enum CollectionsUpdateRule
    {
        AddUpdateAndRemoveIfMoreThan0Discovered = 1,
        AddUpdateAndRemove = 2,
        AddAndUpdate = 3,
        AddUpdateAndRemoveIfMax3Missing = 4,
        AddUpdateAndRemoveIfMax1Missing = 5,
    }
}
