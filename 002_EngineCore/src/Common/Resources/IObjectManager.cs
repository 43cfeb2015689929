/*
 * Declares a store that loads objects from content items, keeps them under string IDs for lookup
 * and listing, and can validate them.
 */
using System.Collections.Generic;

namespace EngineCore.Common.Resources {
    public interface IObjectManager {
        object LoadObject(ContentItem item);
        object GetObject(string id);
        List<string> GetIDs();
        List<object> GetObjects();

        void AddObject(string id, object obj);

        void Clear();
        bool Validate(object obj);
    }
}
