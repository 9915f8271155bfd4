/*
 * Upload state of one activity: the server import id, the current state (starting as Importing)
 * and the failure text.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityImportData
    {
        public string Id;
        public ActivityImportState State = ActivityImportState.Importing;
        public string Error;
    }
}
