/*
 * Keyed cache contract: get, insert, update with a success flag, remove returning the value,
 * clear, list all, maximum key, upsert and conditional remove.
 */
using System.Collections.Generic;
namespace Util
{
    public interface ICache<K,V>
    {
        V Get(K k);

        void Insert(K k, V v);

        bool Update(K k, V v);

        V Remove(K k);

        void DeleteAll();

        IList<V> GetAll();

        K MaxKey();

        void InsertOrReplace(K k, V v);

        void RemoveIfExist(K k);
    }
}
