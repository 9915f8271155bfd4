/*
 * MonoBehaviour base that creates its logger on first use of log and then reuses it.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    public class MonoBehaviourWithLog : MonoBehaviour
    {
        private NLogger _log;

        protected NLogger log => _log ?? (_log = SydenorLogger.GetLogger(this));
    }
}
