/*
 * Base for data-access classes: holds an IStorageManager, resolved from the IoC container when
 * none is passed, and verifies the Ids of loaded records.
 */
using PeldaRia.Logging;
using Caliburn.Micro;

namespace Sydenor.Backend.Storage
{
    public class BaseDao
    {
        protected readonly IStorageManager storage;

        public BaseDao(IStorageManager storage = null)
        {
            this.storage = storage ?? IoC.Get<IStorageManager>();
        }

        /// <summary>
        /// Null data passes. A mismatch logs an error, moves the stored entry aside and returns
        /// false.
        /// </summary>
        protected bool CheckId(BaseData data, int id, string key)
        {
            if (data == null || data.Id == id)
                return true;
            log.Error("Wrong Id, key: " + key);
            storage.MoveError(key);
            return false;
        }

        #region Logging

        static AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        #endregion
    }
}
