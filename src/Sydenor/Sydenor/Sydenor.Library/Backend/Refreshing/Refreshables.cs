using PeldaRia.Logging;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Refreshing
{
    // Coordinates multiple objects that can refresh their data
    public class Refreshables
    {
        // Logger for this class
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        // Objects that can refresh their data
        private List<IRefreshable> refreshables = new List<IRefreshable>();

        // Register an object that can refresh its data
        public void Register(IRefreshable obj)
        {
            this.refreshables.Add(obj);
        }

        // Refresh all objects
        public async System.Threading.Tasks.Task Run()
        {
            // Run refreshes one by one so that there aren't too many simultaneous
            // requests sent to the server
            for (int i = 0; i < this.refreshables.Count; i++)
            {
                // Count is re-read on each pass, so objects registered during a run are refreshed
                // in that same run.
                IRefreshable refreshable = this.refreshables[i];

                try
                {
                    await refreshable.RefreshAsync();
                }
                catch (Exception ex)
                {
                    // In case of error, stop the failing refreshable
                    // As the number of refreshables isn't really big,
                    // better remove a troubling one instead of disabling everything
                    log.Error(ex, $"Refresh error, disabling {this.refreshables[i]}");
                    // Removal is permanent; the object is not refreshed again unless it is
                    // registered anew.
                    this.refreshables.RemoveAt(i);
                    // Step back so the element that shifted into slot i is not skipped.
                    i--;
                }
            }
        }
    }
}
