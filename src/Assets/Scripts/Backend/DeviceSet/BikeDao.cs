/*
 * Persists one user's bike settings as JSON in the storage inherited from BaseDao. The key is
 * built from the user id and the fixed name "bike", and LoadBike and SaveBike use the same key, so
 * a later load returns what was last saved.
 */
using Sydenor.Backend.Storage;
using System;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Store and load user bike
    /// </summary>
    public class BikeDao : BaseDao, IBikeDao
    {
        private readonly int userId;

        public BikeDao(int userId) : base(null)
        {
            this.userId = userId;
        }

        public BikeData LoadBike()
        {
            return this.storage.LoadJson<BikeData>(GetBikeKey());
        }

        public void SaveBike(BikeData bike)
        {
            if (bike == null)
            {
                throw new ArgumentNullException("bike");
            }
            this.storage.SaveJson(GetBikeKey(), bike);
        }

        private string GetBikeKey()
        {
            return StorageManager.CreateUserKey(this.userId, "bike");
        }
    }
}
