/*
 * Stored record that also keeps when it was last refreshed.
 */
using System;

namespace Sydenor.Backend.Storage
{
    public class RefreshableData: BaseData
    {
        public DateTime LastRefreshed;
    }
}
