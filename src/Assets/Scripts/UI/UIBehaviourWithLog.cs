/*
 * UIBehaviour base that creates its logger on first use of log and then reuses it.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine.EventSystems;

namespace PeldaRia.UI.Controller
{
    public class UIBehaviourWithLog : UIBehaviour
    {

        private NLogger _log;

        protected NLogger log => _log ?? (_log = SydenorLogger.GetLogger(this));
    }
}
